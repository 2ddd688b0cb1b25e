/*
 * Runs a unit of work inside a coroutine on a MonoBehaviour and hands the result to a callback.
 * Every overload funnels into the generic two-parameter RunAsync, which starts ExecuteInCoroutine.
 * That coroutine waits 0.1 seconds, runs the work on Unity's main thread, and then invokes the
 * callback. A thrown exception is logged and passed to exceptionHandler, then rethrown, so the
 * callback is skipped.
 */
using System;
using UnityEngine;

namespace Extensions.Threading
{
    // IAsyncRunner implementation that runs the work in a coroutine
    // started on the given MonoBehaviour and then calls back with the result.
    public class UniTaskRunner : IAsyncRunner
    {
        public void RunAsync(
            MonoBehaviour      mono,
            Action              runInCoroutine ,
            Action<Exception>   exceptionHandler = null
        )
        {
            RunAsync(mono, runInCoroutine, null, exceptionHandler);
        }
        
        public void RunAsync(
            MonoBehaviour     mono,
            Action            runInCoroutine,
            Action            mainAfter,
            Action<Exception> exceptionHandler = null
        )
        {
            // The void work is wrapped as a Func that returns null so it can share the result
            // path; the result callback ignores that null and only calls mainAfter.
            RunAsync(mono, () =>
            {
                runInCoroutine();
                return null as object;
            }, (o) =>
            {
                mainAfter?.Invoke();
            }, exceptionHandler);
        }

        public void RunAsync<TResult>(
            MonoBehaviour     mono,
            Func<TResult>     runInCoroutine,
            Action<TResult>   mainCallback,
            Action<Exception> exceptionHandler = null)
        {
            // The argument slot is filled with null and ignored by the lambda.
            RunAsync<object, TResult>(mono, _ => runInCoroutine(), null, mainCallback, exceptionHandler);
        }

        public void RunAsync<TArgument, TResult>(
            MonoBehaviour          mono,
            Func<TArgument, TResult> runInCoroutine,
            TArgument                 argument,
            Action<TResult>           mainCallback,
            Action<Exception>         exceptionHandler = null)
        {
            // The coroutine is owned by mono, so Unity stops it, and the callback never runs, if
            // mono's GameObject is deactivated or destroyed first.
            mono.StartCoroutine(ExecuteInCoroutine(runInCoroutine, argument, mainCallback, exceptionHandler));
        }

        private static System.Collections.IEnumerator ExecuteInCoroutine<TArgument, TResult>(
            Func<TArgument, TResult> runInCoroutine,
            TArgument argument,
            Action<TResult> mainCallback,
            Action<Exception> exceptionHandler)
        {
            // The work starts at least 0.1 seconds of scaled time later, never in the frame where
            // RunAsync was called.
            yield return new WaitForSeconds(0.1f);
            TResult result = default;
            try
            {
                Debug.Log("RunAsync 1");
                result = runInCoroutine(argument);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                exceptionHandler?.Invoke(ex);
                // Rethrowing ends the coroutine at this point, so mainCallback is reached only
                // when the work succeeds.
                throw;
            }
            mainCallback?.Invoke(result);
        }
    }
}
