using System;
using System.IO;
using Xunit;

namespace SytaRen.Tests.Processing
{
    public class SharpConfigTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "sytaren-config-" + Guid.NewGuid() + ".cfg");

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void LoadChangeSaveRoundTrip()
        {
            File.WriteAllText(path,
                "# config.cfg\n" +
                "[General]\n" +
                "Language = da-DK # Only \"da-DK\" and \"en-GB\" is valid at the moment\n" +
                "Tracker = Tobii\n" +
                "FocusWords = True\n" +
                "\n" +
                "[Calibration]\n" +
                "TrackerPosition = {0.25,0.75}\n");

            var config = SharpConfig.Configuration.LoadFromFile(path);
            Assert.True(config.Contains("Calibration"));
            Assert.False(config.Contains("Other"));
            Assert.Equal("da-DK", config["General"]["Language"].StringValue);
            Assert.True(config["General"]["FocusWords"].GetValue<bool>());
            Assert.Equal(new[] { 0.25f, 0.75f }, config["Calibration"]["TrackerPosition"].GetValueArray<float>());

            config["General"]["Language"].SetValue("en-GB");
            config["Calibration"]["TrackerPosition"].SetValue(new[] { 0.3f, 0.6f });
            config["General"]["Login"].StringValue = "UniLogin";
            config["General"]["Login"].Comment = new SharpConfig.Comment("Only \"local\" and \"unilogin\" # is valid");
            config.SaveToFile(path);

            var reloaded = SharpConfig.Configuration.LoadFromFile(path);
            Assert.Equal("en-GB", reloaded["General"]["Language"].StringValue);
            Assert.Equal("Only \"da-DK\" and \"en-GB\" is valid at the moment", reloaded["General"]["Language"].Comment.Value.Value);
            Assert.Equal("Tobii", reloaded["General"]["Tracker"].GetValue<string>());
            Assert.Equal(new[] { 0.3f, 0.6f }, reloaded["Calibration"]["TrackerPosition"].GetValueArray<float>());
            Assert.Equal("UniLogin", reloaded["General"]["Login"].StringValue);
            Assert.Equal("Only \"local\" and \"unilogin\" # is valid", reloaded["General"]["Login"].Comment.Value.Value);
        }

        [Fact]
        public void MissingFileUnsetAndBadValues()
        {
            Assert.Throws<FileNotFoundException>(() => SharpConfig.Configuration.LoadFromFile(path));

            var config = new SharpConfig.Configuration();
            // Reading a setting that was never set adds it empty: no array and the default value.
            Assert.Null(config["Calibration"]["TrackerPosition"].GetValueArray<float>());
            Assert.False(config["General"]["FocusWords"].GetValue<bool>());
            Assert.True(config["General"].Contains("FocusWords"));

            config["General"]["FocusWords"].StringValue = "maybe";
            var error = Assert.ThrowsAny<Exception>(() => config["General"]["FocusWords"].GetValue<bool>());
            Assert.Equal("SettingValueCastException", error.GetType().Name);

            // A position written with a decimal comma splits into four numbers.
            config["Calibration"]["TrackerPosition"].StringValue = "{0,33,0,67}";
            Assert.Equal(new[] { "0", "33", "0", "67" }, config["Calibration"]["TrackerPosition"].GetValueArray<string>());
        }
    }
}
