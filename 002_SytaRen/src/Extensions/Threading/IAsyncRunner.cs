using System;
using UnityEngine;

namespace Extensions.Threading {
    /// <summary>
    /// Runs work away from the caller and hands the result back on the main thread. The work runs
    /// on behalf of mono, which also carries any coroutine the runner needs.
    /// </summary>
    public interface IAsyncRunner
    {
        void RunAsync(MonoBehaviour mono, Action toRun, Action<Exception> exceptionHandler = null);

        void RunAsync(MonoBehaviour mono, Action toRun, Action mainAfter, Action<Exception> exceptionHandler = null);

        void RunAsync<TResult>(MonoBehaviour mono, Func<TResult> toRun, Action<TResult> mainCallback, Action<Exception> exceptionHandler = null);

        void RunAsync<TArgument, TResult>(MonoBehaviour mono, Func<TArgument, TResult> toRun, TArgument argument,
            Action<TResult> mainCallback, Action<Exception> exceptionHandler = null);
    }
}
