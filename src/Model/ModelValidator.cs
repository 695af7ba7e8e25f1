using System.Text.RegularExpressions;

namespace SolsaVels.Profiler.Client.Model
{
	/// <summary>
	/// Field checks for the trial registration form. Each *Validator returns true when the value
	/// fails, and the matching *Fail gives the message shown next to the field.
	/// </summary>
	public static class ModelValidator
	{
		private static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		public static bool EmptyOrNullValidator(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static string EmptyOrNullFail(string fieldName)
		{
			return fieldName + " is required.";
		}

		public static bool EmailValidator(string value)
		{
			return Email.IsMatch(value) == false;
		}

		public static string EmailFail(string fieldName)
		{
			return fieldName + " is not a valid e-mail address.";
		}
	}
}
