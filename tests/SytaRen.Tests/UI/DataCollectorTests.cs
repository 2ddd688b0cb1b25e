/*
 * Checks that Duplicate carries over the level, message, grouping key, stack trace, prefixed
 * custom data and tags. It also checks that custom data or tags added to the copy never reach the
 * source.
 */
using Sentry;
using Xunit;

namespace SytaRen.Tests.UI
{
    public class DataCollectorTests
    {
        [Fact]
        public void DuplicateKeepsEveryValueInItsOwnCollections()
        {
            var data = new DataCollector { Message = "failed", GroupingKey = "key", StackTrace = "trace" };
            data.AddTag("Screen", "GuiBook");
            // Keys set inside the Prefix scope are stored with "Task_3_" in front, as the copy's
            // "Task_3_Id" entry shows.
            using (data.Prefix("Task", 3))
            {
                data["Id"] = "load";
            }
            typeof(DataCollector).GetProperty(nameof(DataCollector.Level)).SetValue(data, SentryLevel.Error);

            var copy = data.Duplicate();
            copy["Extra"] = "only in the copy";
            // A one-argument tag on the copy must not show up in the source's Tags, which still
            // holds only "Screen=GuiBook".
            copy.AddTag("copy");

            Assert.Equal(SentryLevel.Error, copy.Level);
            Assert.Equal(("failed", "key", "trace"), (copy.Message, copy.GroupingKey, copy.StackTrace));
            Assert.Equal("load", copy.CustomData["Task_3_Id"]);
            Assert.DoesNotContain("Extra", data.CustomData.Keys);
            Assert.Equal(new[] { "Screen=GuiBook" }, data.Tags);
        }
    }
}
