/*
 * Runs work at once on the calling thread, with the same overloads as the other runners but no
 * deferral. The simpler overloads wrap their delegates and forward to the two-type-parameter
 * overload, which calls the work and then the callback before it returns. The MonoBehaviour is
 * used only for its name in log lines.
 */
using System;
using UnityEngine;

namespace Extensions.Threading {
    public class SyncRunner: IAsyncRunner
    {
        public void RunAsync(MonoBehaviour mono, Action toRun, Action<Exception> exceptionHandler = null)
        {
            // Every overload reads mono.name for logging, so mono has to be a live object even
            // though no coroutine is started.
            Debug.Log("RunAsync1111 mono: " + mono.name);
            RunAsync(mono, toRun, null, exceptionHandler);
        }

        public void RunAsync(MonoBehaviour mono, Action toRun, Action mainAfter, Action<Exception> exceptionHandler = null)
        {
            Debug.Log("RunAsync2222 mono: " + mono.name);
            RunAsync<object>(mono,
                () =>
                {
                    toRun();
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

        public void RunAsync<TResult>(MonoBehaviour mono, Func<TResult> toRun, Action<TResult> mainCallback, Action<Exception> exceptionHandler = null)
        {
            Debug.Log("RunAsync3333 mono: " + mono.name);
            RunAsync<object, TResult>(mono, _ => toRun(), null, mainCallback, exceptionHandler);
        }

        public void RunAsync<TArgument, TResult>(MonoBehaviour mono, Func<TArgument, TResult> toRun, TArgument argument,
            Action<TResult> mainCallback, Action<Exception> exceptionHandler = null)
        {
            Debug.Log("RunAsync4444 1, mono: " + mono.name);
            TResult result;
            try
            {
                Debug.Log("RunAsync4444 2, mono: " + mono.name);
                result = toRun(argument);
                Debug.Log("RunAsync4444 3, mono: " + mono.name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                exceptionHandler?.Invoke(e);

                // After logging and the optional handler, the exception reaches the caller of
                // RunAsync and mainCallback is skipped.
                throw;
            }

            mainCallback?.Invoke(result);
            Debug.Log("RunAsync 2");
        }
    }
}
