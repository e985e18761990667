/*
 * Runs a cleanup action when disposed, typically at the end of a using block, and runs it at most
 * once even if Dispose is called again.
 */
using System;

namespace ELLERA.Common.Helpers
{
    public class ScopeExit : IDisposable
    {
        private Action Proc;
        private bool Disposed = false;

        public ScopeExit(Action proc)
        {
            Proc = proc;
        }

        public ScopeExit(Action before, Action after)
        {
            Proc = after;
            // The before action runs immediately, during construction.
            before();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.Disposed)
                {
                    Proc();
                    this.Disposed = true;
                }
            }
        }
    }
}
