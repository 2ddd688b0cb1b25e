/*
 * Tests how Configuration reads and writes config.cfg: sections in brackets, "key = value" lines,
 * enum and float-pair parsing, defaults for a missing file, and saving on change. Each new
 * Configuration reads the file when it is constructed. The constructor and Dispose both delete the
 * file, so every test starts and ends without one.
 */
using System;
using System.Globalization;
using System.IO;
using SytaRen.EyeTracking;
using SytaRen.Services;
using SytaRen.TransferModel.Customer;
using Xunit;

namespace SytaRen.Tests.Web
{
    /// <summary>
    /// Configuration's external settings, kept in config.cfg in the program's root folder. In the
    /// EngineLoop collection, as program code run by those tests reads the same file.
    /// </summary>
    [Collection("EngineLoop")]
    public class ConfigurationFileTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the file this construction may
        /// create is deleted again right after.
        /// </summary>
        private readonly string path = new Configuration().GetPath();

        public ConfigurationFileTests()
        {
            File.Delete(path);
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void SettingsAreReadFromTheFile()
        {
            File.WriteAllText(path,
                "[General]\nLanguage = en-GB\nLogin = UniLogin\nTracker = Tobii\nFocusWords = true\n" +
                "[Calibration]\nTrackerPosition = {0.25,0.75}\n");

            var configuration = new Configuration();

            Assert.Equal("en-GB", configuration.LANGUAGE);
            Assert.Equal(DataSource.UniLogin, configuration.LOGIN_METHOD);
            Assert.Equal(EyeTrackerType.Tobii, configuration.TRACKER);
            Assert.True(configuration.FOCUSWORDS);
            Assert.Equal(new[] { 0.25f, 0.75f }, configuration.TRACKER_POSITION);
        }

        [Fact]
        public void TrackerPositionWrittenWithDecimalCommasIsJoinedBack()
        {
            // The four comma-separated parts are joined back pairwise into 0.3 and 0.6.
            File.WriteAllText(path, "[Calibration]\nTrackerPosition = {0,3,0,6}\n");

            Assert.Equal(new[] { 0.3f, 0.6f }, new Configuration().TRACKER_POSITION);

            // The same file read on a Danish system, whose decimal separator is the comma.
            var culture = CultureInfo.CurrentCulture;
            // Switching to a culture with a decimal comma checks that parsing ignores the current
            // culture, and the finally block restores it for later tests.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("da-DK");
            try
            {
                Assert.Equal(new[] { 0.3f, 0.6f }, new Configuration().TRACKER_POSITION);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MissingFileIsCreatedWithDefaultsAndChangesAreSaved()
        {
            var configuration = new Configuration();

            // With no file, the language defaults to da-DK and the file is written.
            Assert.Equal("da-DK", configuration.LANGUAGE);
            Assert.True(File.Exists(path));

            // Setting a property saves it at once: a fresh read sees both changes without any save
            // call, and untouched values keep their defaults.
            configuration.LOGIN_METHOD = DataSource.UniLogin;
            configuration.TRACKER_POSITION = new[] { 0.4f, 0.5f };

            var reread = new Configuration();
            Assert.Equal(DataSource.UniLogin, reread.LOGIN_METHOD);
            Assert.Equal(new[] { 0.4f, 0.5f }, reread.TRACKER_POSITION);
            Assert.Equal("da-DK", reread.LANGUAGE);
        }

        [Fact]
        public void UnreadableLoginFallsBackToTheFirstDataSource()
        {
            // A value that names no DataSource falls back to Local.
            File.WriteAllText(path, "[General]\nLogin = Carrier pigeon\n");

            Assert.Equal(DataSource.Local, new Configuration().LOGIN_METHOD);
        }
    }
}
