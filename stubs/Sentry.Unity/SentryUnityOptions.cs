// Stand-in for Sentry.Unity (the Sentry SDK's Unity integration), on top of the served Sentry package:
// the options a ScriptableOptionsConfiguration fills. BeforeBreadcrumb hands the filter on to
// SentryOptions.SetBeforeBreadcrumb.
using System;

namespace Sentry.Unity
{
    public class SentryUnityOptions : SentryOptions
    {
        private Func<Breadcrumb, Breadcrumb> beforeBreadcrumb;

        public Func<Breadcrumb, Breadcrumb> BeforeBreadcrumb
        {
            get { return beforeBreadcrumb; }
            set
            {
                beforeBreadcrumb = value;
                SetBeforeBreadcrumb(value);
            }
        }
    }
}
