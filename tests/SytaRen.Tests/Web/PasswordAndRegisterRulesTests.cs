/*
 * Pins down what PasswordValidator.Validate returns and when RegisterModel.IsValid holds. Validate
 * returns OK alone when every rule passes; otherwise it returns each failed rule. RequireMatch
 * comes first when a differing repeat password is given. The register cases start from one valid
 * model and change one field per row.
 */
using SytaRen.Web;
using Xunit;
using Result = SytaRen.Web.PasswordValidator.ValidationResult;

namespace SytaRen.Tests.Web
{
    public class PasswordAndRegisterRulesTests
    {
        [Fact]
        public void DefaultValidatorAcceptsSixCharactersAndRejectsShorter()
        {
            var validator = PasswordValidator.GetDefault();

            Assert.Equal(new[] { Result.OK }, validator.Validate("abcdef"));
            Assert.Equal(new[] { Result.MinimumLength }, validator.Validate("abcde"));
            // A null password counts as too short rather than throwing.
            Assert.Equal(new[] { Result.MinimumLength }, validator.Validate(null));
        }

        [Fact]
        public void StrictValidatorListsEveryMissingRule()
        {
            var validator = new PasswordValidator
            {
                MinimumLength = 4,
                MaximumLength = 8,
                RequireDigit = true,
                RequireLowercase = true,
                RequireUppercase = true,
                RequireNonAlphanumeric = true,
            };

            // "abcdefghij" is ten lowercase letters against a limit of 4 to 8. It is too long and
            // has no digit, no uppercase letter and no symbol. Lowercase is met, so that rule is
            // absent from the result.
            Assert.Equal(new[] { Result.MaximumLength, Result.RequireDigit, Result.RequireUppercase, Result.RequireNonAlphanumeric },
                validator.Validate("abcdefghij"));
            Assert.Equal(new[] { Result.OK }, validator.Validate("aB3!"));
        }

        [Fact]
        public void MismatchedRepeatComesFirstAndReplacesOk()
        {
            var validator = PasswordValidator.GetDefault();

            Assert.Equal(new[] { Result.RequireMatch }, validator.Validate("abcdef", "abcdeg"));
            // Length is still checked after a mismatch, so "abc" gives both results.
            Assert.Equal(new[] { Result.RequireMatch, Result.MinimumLength }, validator.Validate("abc", "abd"));
        }

        [Theory]
        [InlineData("ann", "12345", "A", 1, true)]
        [InlineData("an", "12345", "A", 1, false)]
        [InlineData("ann", "1234", "A", 1, false)]
        [InlineData("ann", "12345", "", 1, false)]
        [InlineData("ann", "12345", "A", 0, false)]
        public void RegisterModelNeedsUsernamePasswordNameAndInstitution(string username, string password, string fullName, long institutionId, bool valid)
        {
            var model = new RegisterModel { Username = username, Password = password, FullName = fullName, InstitutionId = institutionId };

            Assert.Equal(valid, model.IsValid());
        }
    }
}
