using System;
using Sentry;
using Xunit;

namespace SytaRen.Tests.UI
{
    public class DataCollectorTests
    {
        private static Exception Thrown()
        {
            try
            {
                try
                {
                    throw new ArgumentException("inner");
                }
                catch (Exception inner)
                {
                    throw new InvalidOperationException("outer", inner);
                }
            }
            catch (Exception e)
            {
                return e;
            }
        }

        [Fact]
        public void ExceptionChainIsFlattenedUnderNestedPrefixes()
        {
            var data = new DataCollector();
            data.Exception = Thrown();
            data["Blank"] = " ";
            data["Nothing"] = null;

            Assert.Equal("outer", data.CustomData["Exception_Message"]);
            Assert.Equal("InvalidOperationException", data.CustomData["Exception_Type"]);
            // Each inner exception opens its own "Exception" prefix under the outer "Inner" one.
            Assert.Equal("inner", data.CustomData["Exception_Inner_Exception_Message"]);
            Assert.Equal("ArgumentException", data.CustomData["Exception_Inner_Exception_Type"]);
            Assert.Contains("Exception_StackTrace", data.CustomData.Keys);
            Assert.DoesNotContain(data.CustomData.Keys, k => k.StartsWith("Exception_Inner_Exception_Inner_"));
            Assert.DoesNotContain("Blank", data.CustomData.Keys);
            Assert.DoesNotContain("Nothing", data.CustomData.Keys);
            Assert.Equal(new[] { "InvalidOperationException", "ArgumentException" }, data.Tags);
        }

        [Fact]
        public void DuplicateKeepsEveryValueInItsOwnCollections()
        {
            var data = new DataCollector { Message = "failed", GroupingKey = "key", StackTrace = "trace" };
            data.AddTag("Screen", "GuiBook");
            using (data.Prefix("Task", 3))
            {
                data["Id"] = "load";
            }
            typeof(DataCollector).GetProperty(nameof(DataCollector.Level)).SetValue(data, SentryLevel.Error);

            var copy = data.Duplicate();
            copy["Extra"] = "only in the copy";
            copy.AddTag("copy");

            Assert.Equal(SentryLevel.Error, copy.Level);
            Assert.Equal(("failed", "key", "trace"), (copy.Message, copy.GroupingKey, copy.StackTrace));
            Assert.Equal("load", copy.CustomData["Task_3_Id"]);
            Assert.DoesNotContain("Extra", data.CustomData.Keys);
            Assert.Equal(new[] { "Screen=GuiBook" }, data.Tags);
        }
    }
}
