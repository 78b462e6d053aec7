/*
 * Base of plate records; GetMessageHeader names a record in error messages.
 */
using System.Diagnostics.CodeAnalysis;

namespace PlateLayoutTemplate
{
    public abstract class PlateBase
    {
        public abstract string GetMessageHeader();
    }
}
