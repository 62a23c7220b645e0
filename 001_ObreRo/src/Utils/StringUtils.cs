/*
 * Checks driver ID and PIN input. Each check first runs IsStringValid, which rejects null and a
 * fixed set of punctuation characters, then rejects an empty string. One helper builds every
 * ValidationResult, placing its message in either SuccessMsg or ErrorMsg.
 */
using System.Collections.Generic;
using ObreRo.Utils;

namespace ObreRo.Utils
{
	public class StringUtils
	{
        /// <summary>
        /// Characters are checked in list order, so for "a-b#" the character reported is # rather
        /// than -.
        /// </summary>
        private static readonly List<string> invalidChars = new List<string>
        {
            "!", "@", "#", "$", "%", "^", "&", "*", "(", ")", "-"
        };

        public ValidationResult IsDriverIdValid(string driverId)
        {
            var results = IsStringValid(driverId);

            if (!results.IsValid) return results;



            // An empty string passes IsStringValid, so this check is where it gets rejected.
            if (driverId.Length < 1)
            {
                Log.Print("Invalid Driver ID");
                return BuildValidationStruc(false, "Invalid Driver ID");
            }

            return BuildValidationStruc(success: true, "success");
        }

        public ValidationResult IsPasswordValid(string password)
        {
            var results = IsStringValid(password);

            if (!results.IsValid) return results;

            // The same empty-string check as for driver IDs, reported as an invalid PIN.
            if (password.Length < 1)
            {
                Log.Print("Invalid Driver Pin");
                return BuildValidationStruc(false, "Invalid Driver Pin");
            }

            return BuildValidationStruc(success: true, "success");
        }

		public ValidationResult IsStringValid(string string1)
		{   
			if (string1 != null)
			{
				
				foreach (var c in invalidChars)
				{
					if (string1.Contains(c))
					{
						Log.Print($"Invalid character: {c}");
						return BuildValidationStruc(false, $"Invalid character: {c}");
					}
				}
               
				Log.Print("All tests succesful");
				return BuildValidationStruc(success: true, "Valid String");
			}
			else
			{
				Log.Print("Empty Field");
				return BuildValidationStruc(false, "Field Required");
			}
		}

        public class ValidationResult
        {
            public bool IsValid { get; set; }
            public string SuccessMsg { get; set; } = "";
            public string ErrorMsg { get; set; } = "";
        }

        private ValidationResult BuildValidationStruc(bool success, string message)
        {
            ValidationResult validationResult = new ValidationResult
            {
                IsValid = success,
            };
            // The message goes to SuccessMsg or ErrorMsg depending on the outcome, and the other
            // stays an empty string.
            if (success) validationResult.SuccessMsg = message;
            else
                validationResult.ErrorMsg = message;
            return validationResult;
        }
	}
}
