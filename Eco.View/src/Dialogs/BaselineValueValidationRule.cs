/*
 * Checks that a threshold entry parses as a float between 0 and 1 inclusive, with a null value
 * counting as valid.
 */
namespace Eco.View.Dialogs
{
	using System.Globalization;
	using System.Windows.Controls;

	/// <summary>
	/// Validation for threshold values between 0 and 1
	/// </summary>
	public class BaselineValueValidationRule : ValidationRule
	{
		public enum Rules { Less, LessEqual, Equal, GreaterEqual, Greater }

		public Rules Rule { get; set; }
		public string RelativeProperty { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// This valid result is returned for null and for any number in range.
			ValidationResult result = new ValidationResult(true, null);
			string str = (value ?? string.Empty).ToString() ?? string.Empty;

			if (value != null)
			{
				float floatValue;
				// Parsing uses the current culture's number format, so whether "0,5" or "0.5" is
				// accepted depends on that culture.
				if (!float.TryParse(value.ToString(), out floatValue))
				{
					return new ValidationResult(false, "'" + value.ToString() + "'" + "is not a valid number.");
				}
				// Both ends are allowed: 0 and 1 pass, while -0.1 or 1.5 are rejected.
				if (floatValue < 0.0f || floatValue > 1.0f)
				{
					return new ValidationResult(false, "Threshold value must be between 0 and 1.");
				}
				switch (this.Rule)
				{
					case Rules.Less:
					{
					}
					break;
					case Rules.LessEqual:
					{
					}
					break;

					case Rules.Equal:
					{
					}
					break;

					case Rules.GreaterEqual:
					{
					}
					break;

					case Rules.Greater:
					{
					}
					break;
				}
			}

			return result;
		}
	}
}
