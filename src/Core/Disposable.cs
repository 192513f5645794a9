using System;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// Base for objects that release what they own once, on Dispose.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        #region Properties

        public bool IsDisposed { get; private set; }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        #endregion
    }
}
