/*
 * Runs work on a thread-pool task and reports the result through a shared JsonTuple carry, whose
 * First flag marks completion and whose Second holds the result. The two-type-parameter overload
 * starts the carry's WaitForAsyncThread coroutine with mainCallback on the MonoBehaviour, then
 * awaits the task that fills the carry. The other overloads adapt their delegates and forward to
 * it.
 */
using System;
using System.Threading.Tasks;
using SytaRen.TransferModel.Basic;
using SytaRen.Extensions;
using UnityEngine;

namespace Extensions.Threading {
    public class TaskRunner : IAsyncRunner
    {
        public void RunAsync(MonoBehaviour mono, Action runInThread, Action<Exception> exceptionHandler = null)
        {
            RunAsync(mono, runInThread, null, exceptionHandler);
        }

        public void RunAsync(MonoBehaviour mono, Action runInThread, Action mainAfter,
            Action<Exception> exceptionHandler = null)
        {
            RunAsync<object>(mono,
                () =>
                {
                    runInThread();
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

        public void RunAsync<TResult>(MonoBehaviour mono, Func<TResult> runInThread, Action<TResult> mainCallback, Action<Exception> exceptionHandler = null)
        {
            RunAsync<object, TResult>(mono, 
                _ => runInThread(), 
                null,
                mainCallback, 
                exceptionHandler);
        }

        /// <summary>
        /// Because this method is async void, it returns to the caller at the first incomplete
        /// await, and the caller cannot await it or catch an exception it rethrows.
        /// </summary>
        public async void RunAsync<TArgument, TResult>(MonoBehaviour mono, Func<TArgument, TResult> runInTask, TArgument argument,
            Action<TResult> mainCallback, Action<Exception> exceptionHandler = null)
        {
            Debug.Log("RunInTask 1");
            var carry = new JsonTuple<bool, TResult>();
            Debug.Log("RunInTask 2");
            // First starts false and becomes true only after the work succeeds, so it never turns
            // true when the work fails.
            carry.First = false;
            Debug.Log("RunInTask 3");
            mono.StartCoroutine(carry.WaitForAsyncThread(mainCallback));
            Debug.Log("RunInTask 4");
            await InvokeInTask(carry, runInTask, argument, exceptionHandler);
            Debug.Log("RunInTask 5");
        }

        private static async Task InvokeInTask<TArgument, TResult>(JsonTuple<bool, TResult> carry, Func<TArgument, TResult> toRun, 
            TArgument arg, Action<Exception> exceptionHandler)
        {
            Debug.Log("InvokeInTask 1");

            try
            {
                TResult result = await Task.Run(() => toRun(arg));
                Debug.Log("InvokeInTask result: " + result);
                // The result is stored before First is set, so anything that sees First as true
                // finds Second already filled.
                carry.Second = result;
                carry.First = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                exceptionHandler?.Invoke(e);
                throw;
            }
        }
    }
}
