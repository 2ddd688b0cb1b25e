/*
 * Gathers diagnostic data for a Sentry event: message text, flat string key/value data, tags,
 * level, grouping key and exception details. Keys written through the indexer get the prefix on
 * top of a stack. Prefix pushes onto that stack, and disposing the returned PrefixTracker pops it,
 * so nested using blocks build keys like "Exception_Inner_Exception_Message". AddException
 * flattens an exception chain by recursing into inner exceptions under ever deeper prefixes.
 * Duplicate copies the collected state into an independent collector.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Sentry;

namespace SytaRen
{
    public class DataCollector
    {
        /// <summary>
        /// Disposing the tracker runs the pop callback, which removes exactly the prefix that its
        /// Prefix call pushed.
        /// </summary>
        public struct PrefixTracker : IDisposable
        {
            private Action popAction;

            public PrefixTracker(Action popAction)
            {
                this.popAction = popAction;
            }

            public void Dispose() => popAction();
        }

        private StringBuilder message;

        private Exception exception;

        private IDictionary<string, string> data;

        private IList<string> tags;

        public SentryLevel Level { get; internal set; } = SentryLevel.Info;

        private Stack<string> prefixes = new Stack<string>(10);

        /// <summary>
        /// Caching PopPrefix once lets every tracker share one delegate instead of allocating a new
        /// one per Prefix call.
        /// </summary>
        private Action popPrefixAction;

        public StringBuilder MessageBuilder => message ?? (message = new StringBuilder());

        public IList<string> Tags => tags;

        public IDictionary<string, string> CustomData => data;

        public string GroupingKey { get; set; }

        public string Message
        {
            // Returns an empty string when no message has been built yet.
            get => message?.ToString() ?? "";
            set
            {
                MessageBuilder.Clear();
                MessageBuilder.Append(value);
            }
        }

        public Exception Exception
        {
            get { return exception; }
            set
            {
                exception = value;
                // Besides storing the exception, this also writes its details into data and tags,
                // so setting it twice adds entries twice.
                AddException(value);
            }
        }

        public bool DontLogNextError { get; set; } = false;

        /// <summary>
        /// Custom Stacktrace. Useful if the exception hash to be hidden or processed
        /// </summary> 
        public string StackTrace { get; set; }

        public DataCollector()
        {
            // A SortedDictionary keeps the keys in order. The other constructor falls back to an
            // unordered Dictionary.
            data = new SortedDictionary<string, string>();
            tags = new List<string>();
            this.popPrefixAction = PopPrefix;
        }

        public DataCollector(IDictionary<string, string> data, IList<string> tags = null)
        {
            this.data = data ?? new Dictionary<string, string>();
            this.tags = tags ?? new List<string>();
            this.popPrefixAction = PopPrefix;
        }

        public void SetMessage(string formatKey, params object[] args)
        {
            Message = string.Format(formatKey, args);
        }

        public object this[object key]
        {
            set
            {
                // Null values and values whose text is empty or whitespace are dropped, leaving
                // any existing entry under that key unchanged.
                if (value != null)
                {
                    var stringValue = value.ToString();
                    if (!string.IsNullOrWhiteSpace(stringValue))
                    {
                        // Inside Prefix("Thread"), the key "Name" is stored as "Thread_Name".
                        data[BuildPrefix(key.ToString())] = stringValue;
                    }
                }
            }
        }


        public void AddThreadData()
        {
            using (Prefix("Thread"))
            {
                var thread = Thread.CurrentThread;
                this["Name"] = thread.Name;
                this["Id"] = thread.ManagedThreadId;
                SetIfTrue("BackgroundThread", thread.IsBackground);
                SetIfTrue("PoolThread", thread.IsThreadPoolThread);
            }
        }

        /// <summary>
        /// False flags are skipped entirely. True ones are stored as the text "True".
        /// </summary>
        private void SetIfTrue(string key, bool value)
        {
            if (value)
            {
                this[key] = value;
            }
        }

        public PrefixTracker Prefix(object prefix)
        {
            // The new entry is built on the current top, so nested scopes accumulate, for example
            // "Exception_" then "Exception_Inner_".
            prefixes.Push(BuildPrefix(prefix.ToString()) + "_");
            return new PrefixTracker(popPrefixAction);
        }

        public PrefixTracker Prefix(object prefix1, object prefix2)
        {
            // The two parts are joined with "_" into a single stack entry, so one dispose pops
            // both.
            prefixes.Push(BuildPrefix(prefix1.ToString() + "_" + prefix2.ToString()) + "_");
            return new PrefixTracker(popPrefixAction);
        }

        public void AddTag(string tag)
        {
            Tags.Add(tag);
        }

        /// <summary>
        /// Stored as "key=value". A null value adds no tag.
        /// </summary>
        public void AddTag(string key, object value)
        {
            if (value != null)
            {
                tags.Add(key + "=" + value.ToString());
            }
        }

        private string BuildPrefix(string key)
        {
            // Only the top entry is needed, because each pushed entry already contains every outer
            // prefix.
            if (prefixes.Count > 0)
            {
                return prefixes.Peek() + key;
            }

            return key;
        }

        private void PopPrefix()
        {
            prefixes.Pop();
        }

        public void AddException(Exception e)
        {
            if (e == null)
            {
                return;
            }

            using (Prefix("Exception"))
            {
                AddTag(e.GetType().Name);
                this["Message"] = e.Message;
                this["Type"] = e.GetType().Name;
                this["StackTrace"] = e.StackTrace;
                this["Source"] = e.Source;
                this["Message"] = e.Message;
                using (Prefix("Inner"))
                {
                    // The recursion ends when an inner exception is null, so each nesting level
                    // adds one "Inner_Exception_" segment.
                    AddException(e.InnerException);
                }
            }
        }

        public DataCollector Duplicate()
        {
            // Data and tags are copied into new collections, so changes to the copy leave the
            // original untouched. The exception is assigned through its field so that AddException
            // does not add its details again. The prefix stack starts empty.
            var result =
                new DataCollector(new SortedDictionary<string, string>(CustomData), new List<string>(Tags))
                {
                    DontLogNextError = DontLogNextError,
                    exception = exception,
                    GroupingKey = GroupingKey,
                    Level = Level,
                    Message = Message,
                    StackTrace = StackTrace
                };

            return result;
        }
    }
}
