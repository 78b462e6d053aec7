/*
 * Carries a display label that is set once by the constructor and read back through the read-only
 * Name property, applicable to classes, enums, properties and fields.
 */
using System;

namespace PlateLayoutTemplate
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Field)]
    public class DisplayAttribute : Attribute
    {
        private readonly string _name;

        public DisplayAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
