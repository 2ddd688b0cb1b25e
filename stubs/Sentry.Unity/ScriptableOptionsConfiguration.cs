// Stand-in for Sentry.Unity (the Sentry SDK's Unity integration), on top of the served Sentry package:
// the asset whose Configure fills the options before the SDK starts.
using UnityEngine;

namespace Sentry.Unity
{
    public abstract class ScriptableOptionsConfiguration : ScriptableObject
    {
        public abstract void Configure(SentryUnityOptions options);
    }
}
