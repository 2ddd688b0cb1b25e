/*
 * Runs work on Unity's main thread inside a coroutine started on the given MonoBehaviour, after a
 * short delay, then passes the result to a callback. The three simpler overloads wrap their
 * delegates and forward to the two-type-parameter overload, which starts the coroutine. Void work
 * is adapted to return null, and a missing mainAfter becomes a callback that does nothing.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Extensions.Threading {
    public class CoroutineRunner: IAsyncRunner
    {
        public void RunAsync(MonoBehaviour mono, Action runInCoroutine, Action<Exception> exceptionHandler = null)
        {
            RunAsync(mono, runInCoroutine, null, exceptionHandler);
        }

        public void RunAsync(MonoBehaviour mono, Action runInCoroutine, Action mainAfter, Action<Exception> exceptionHandler = null)
        {
            RunAsync<object>(mono,
                () =>
                {
                    runInCoroutine();
                    return null;
                },
                o =>
                {
                    if (mainAfter != null)
                    {
                        mainAfter();
                    }
                },
                exceptionHandler);
        }

        public void RunAsync<TResult>(MonoBehaviour mono, Func<TResult> runInCoroutine, Action<TResult> mainCallback, Action<Exception> exceptionHandler = null)
        {
            RunAsync<object, TResult>(mono, _ => runInCoroutine(), null, mainCallback, exceptionHandler);
        }

        public void RunAsync<TArgument, TResult>(MonoBehaviour mono, Func<TArgument, TResult> runInCoroutine, TArgument argument,
            Action<TResult> mainCallback, Action<Exception> exceptionHandler = null)
        {
            // Returns as soon as the coroutine is started, so the caller carries on before the
            // work has run.
            mono.StartCoroutine(ExecuteInCoroutine(runInCoroutine, argument, mainCallback, exceptionHandler));
        }

        private static IEnumerator ExecuteInCoroutine<TArgument, TResult>(
            Func<TArgument, TResult> runInCoroutine, TArgument argument, Action<TResult> mainCallback, Action<Exception> exceptionHandler)
        {
            
            // Defers the work by 0.1 seconds of scaled game time, then runs it synchronously
            // within that one frame.
            yield return new WaitForSeconds(0.1f);
            TResult result;
            try
            {
                Debug.Log("ExecuteInCoroutine 2");
                result = runInCoroutine(argument);
                Debug.Log("ExecuteInCoroutine 2");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (exceptionHandler != null)
                {
                    exceptionHandler(e);
                }
                // The rethrow ends the coroutine, so mainCallback is not called when the work
                // fails.
                throw;
            }

            if (mainCallback != null)
            {
                mainCallback(result);
            }
        }
    }
}
