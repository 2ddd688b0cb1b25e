/*
 * Runs the supplied action when disposed, so a using block can undo or close something on exit.
 */
using System;

namespace SytaRen.Utilities
{
    public struct DisposeAction : IDisposable
    {
        private readonly Action disposeAction;

        public DisposeAction(Action popAction)
        {
            disposeAction = popAction;
        }
        public void Dispose()
        {
            disposeAction();
        }
    }
}
