/*
 * Runs each piece of work on its own new thread and reports completion through a shared JsonTuple
 * carry, with First as the done flag and Second as the result. The two-type-parameter overload
 * starts the carry's WaitForAsyncThread coroutine with mainCallback on the MonoBehaviour before it
 * starts the thread. The simpler overloads adapt their delegates and forward to it.
 */
using System;
using System.Threading;
using SytaRen.TransferModel.Basic;
using SytaRen.Extensions;
using UnityEngine;

namespace Extensions.Threading {
    public class ThreadRunner: IAsyncRunner
    {
        public void RunAsync(MonoBehaviour mono, Action runInThread, Action<Exception> exceptionHandler = null)
        {
            RunAsync(mono, runInThread, null, exceptionHandler);
        }

        public void RunAsync(MonoBehaviour mono, Action runInThread, Action mainAfter, Action<Exception> exceptionHandler = null)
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
            RunAsync<object, TResult>(mono, _ => runInThread(), null, mainCallback, exceptionHandler);
        }

        public void RunAsync<TArgument, TResult>(MonoBehaviour mono, Func<TArgument, TResult> runInThread, TArgument argument,
            Action<TResult> mainCallback, Action<Exception> exceptionHandler = null)
        {
            var carry = new JsonTuple<bool, TResult>();
            carry.First = false;
            mono.StartCoroutine(carry.WaitForAsyncThread(mainCallback));
            // Thread.Start passes the argument as object, so InvokeInThread casts it back to
            // TArgument.
            var thread = new Thread(o => InvokeInThread(carry, runInThread, o, exceptionHandler));
            // ReSharper disable twice AssignNullToNotNullAttribute
            thread.Start(argument);
        }

        private static void InvokeInThread<TArgument, TResult>(JsonTuple<bool, TResult> carry, Func<TArgument, TResult> toRun,
            object arg, Action<Exception> exceptionHandler)
        {
            try
            {
                TResult result = toRun((TArgument) arg);
                carry.Second = result;
                // Second is written before First, so a reader that sees First as true finds the
                // result in place. When the work fails, First stays false.
                carry.First = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (exceptionHandler != null)
                {
                    exceptionHandler(e);
                    // With a handler, the exception stops here on the worker thread. Without one,
                    // it is rethrown on that thread, not on the caller's.
                    return;
                }
                throw;
            }
        }
    }
}
