/*
 * Marks a property as belonging to one experiment type only, so GetFilteredProperties keeps it
 * only when exporting or importing for that type.
 */
using System;
using Eco.Common;

namespace PlateLayoutTemplate
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ApplyToAttribute : Attribute
    {
        private readonly ExperimentType _experimentType;

        public ApplyToAttribute(ExperimentType experimentType)
        {
            _experimentType = experimentType;
        }

        public ExperimentType ExperimentType
        {
            get { return _experimentType; }
        }
    }
}
