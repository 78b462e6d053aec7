/*
 * Rejects text containing any character that Path.GetInvalidFileNameChars reports, such as a path
 * separator, so "a/b" fails while "report" passes.
 */
namespace Eco.View.Dialogs
{
    using System;
    using System.IO;
    using System.Globalization;
	using System.Windows.Controls;

    /// <summary>
	/// Validation for file names
	/// </summary>
    public class ValidFilenameValidationRule : ValidationRule
    {
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null becomes an empty string, which has no invalid characters and so passes.
            string inputString = value == null ? string.Empty : value.ToString();

            if (inputString.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                return new ValidationResult(false, "The filename contains invalid characters.");
            }

            return new ValidationResult(true, null);
        }
    }
}
