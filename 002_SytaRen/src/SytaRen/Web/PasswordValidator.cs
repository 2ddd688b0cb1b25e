using System.Collections.Generic;
using System.Linq;

namespace SytaRen.Web
{
    /// <summary>
    /// Validate returns every failed rule, or a single OK when none fail.
    /// </summary>
    public class PasswordValidator
    {
        public enum ValidationResult
        {
            OK,
            RequireDigit,
            MinimumLength,
            MaximumLength,
            RequireLowercase,
            RequireUppercase,
            RequireNonAlphanumeric,
            RequireMatch,
        }

        /// <summary>
        /// Indicates whether passwords must contain a digit.
        /// </summary>
        public bool RequireDigit { get; set; }

        /// <summary>
        /// Gets or sets a minimum password length.
        /// </summary>
        public int MinimumLength { get; set; }
        
        /// <summary>
        /// Gets or sets a maximum password length.
        /// </summary>
        public int MaximumLength { get; set; }

        /// <summary>
        /// Indicates whether passwords must contain lower case characters.
        /// </summary>
        public bool RequireLowercase { get; set; }

        /// <summary>
        /// Indicates whether passwords must contain upper case characters.
        /// </summary>
        public bool RequireUppercase { get; set; }

        /// <summary>
        /// Indicates whether passwords must contain a non-alphanumeric character.
        /// </summary>
        public bool RequireNonAlphanumeric { get; set; }

        /// <summary>
        /// Default policy: 6 to 100 characters with no character-class rules.
        /// </summary>
        public static PasswordValidator GetDefault()
        {
            return new PasswordValidator
            {
                RequireDigit = false,
                MinimumLength = 6,
                MaximumLength = 100,
                RequireLowercase = false,
                RequireUppercase = false,
                RequireNonAlphanumeric = false,
            };
        }

        /// <summary>
        /// Validates a password.
        /// </summary>
        public List<ValidationResult> Validate(string password, string repeatPassword)
        {
            var result = Validate(password);
            if (password != repeatPassword)
            {
                // The mismatch goes first and OK is removed, so the list never mixes OK with an
                // error. A valid "abcdef" against "abcdeg" gives [RequireMatch].
                result.Insert(0, ValidationResult.RequireMatch);
                result.Remove(ValidationResult.OK);
            }
            return result;
        }

        /// <summary>
        /// Validates a password.
        /// </summary>
        public List<ValidationResult> Validate(string password)
        {
            var errors = new List<ValidationResult>();
            if (password == null)
            {
                // A null password reports only MinimumLength, regardless of other rules.
                errors.Add(ValidationResult.MinimumLength);
                return errors;
            }
            // Length counts UTF-16 code units, so a character outside the BMP counts as 2.
            if (password.Length < MinimumLength) errors.Add(ValidationResult.MinimumLength);
            if (password.Length > MaximumLength) errors.Add(ValidationResult.MaximumLength);
            if (RequireDigit && !password.Any(char.IsDigit)) errors.Add(ValidationResult.RequireDigit);
            if (RequireLowercase && !password.Any(char.IsLower))
                errors.Add(ValidationResult.RequireLowercase);
            if (RequireUppercase && !password.Any(char.IsUpper))
                errors.Add(ValidationResult.RequireUppercase);
            // Fails when every character is a letter or digit. An empty password fails too, since
            // All is true on an empty string.
            if (RequireNonAlphanumeric && password.All(char.IsLetterOrDigit))
                errors.Add(ValidationResult.RequireNonAlphanumeric);
            if (errors.Count == 0) errors.Add(ValidationResult.OK);
            return errors;
        }
    }
}
