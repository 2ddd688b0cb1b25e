/*
 * Tests how DataCollector flattens an exception chain into CustomData keys and Tags, and how
 * Prefix scopes shape key names.
 */
using System;
using SytaRen;
using Xunit;

namespace SytaRen.Tests.Web
{
    public class DataCollectorTests
    {
        [Fact]
        public void ExceptionChainIsFlattenedWithNestedPrefixesAndTags()
        {
            Exception chain;
            try
            {
                // Throwing inside a nested try builds a real chain, with InnerException and stack
                // traces set.
                try
                {
                    throw new ArgumentException("bad argument");
                }
                catch (Exception inner)
                {
                    throw new InvalidOperationException("outer failure", inner);
                }
            }
            catch (Exception e)
            {
                chain = e;
            }

            var dc = new DataCollector();
            dc.Exception = chain;

            Assert.Same(chain, dc.Exception);
            // Keys start with "Exception_", and each inner level adds "Inner_Exception_" until an
            // exception has no inner one. Tags list the types outermost first.
            Assert.Equal("outer failure", dc.CustomData["Exception_Message"]);
            Assert.Equal("InvalidOperationException", dc.CustomData["Exception_Type"]);
            Assert.Equal("bad argument", dc.CustomData["Exception_Inner_Exception_Message"]);
            Assert.Equal("ArgumentException", dc.CustomData["Exception_Inner_Exception_Type"]);
            Assert.True(dc.CustomData.ContainsKey("Exception_Inner_Exception_StackTrace"));
            Assert.False(dc.CustomData.ContainsKey("Exception_Inner_Exception_Inner_Exception_Message"));
            Assert.Equal(new[] { "InvalidOperationException", "ArgumentException" }, dc.Tags);
        }

        [Fact]
        public void BlankValuesAreDroppedAndPrefixesPopOnDispose()
        {
            var dc = new DataCollector();
            // While the scope lasts, keys get "Task_2_" in front; disposing it removes the prefix,
            // so "After" has none. Blank and null values are not stored. Keys come back sorted,
            // since "After" precedes "Task_2_Id" though it was added later.
            using (dc.Prefix("Task", 2))
            {
                dc["Id"] = "Login";
                dc["Empty"] = " ";
                dc["Null"] = null;
            }
            dc["After"] = 1;

            Assert.Equal(new[] { "After", "Task_2_Id" }, dc.CustomData.Keys);
        }
    }
}
