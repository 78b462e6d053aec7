namespace Eco.Model
{
    using System;

    /// <summary>
    /// Marks a property with where its value is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataUsageAttribute : Attribute
    {
        public DataUsageAttribute(DataUsage usage)
        {
            Usage = usage;
        }

        public DataUsage Usage { get; private set; }
    }
}
