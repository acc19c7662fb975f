using System;

namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// Base class for objects that release managed resources once, on the first Dispose call.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        private bool _isDisposed;

        /// <summary>
        /// Releases the object's resources. Later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                DisposeManagedResources();
            }
        }

        /// <summary>
        /// Releases the managed resources that the derived class holds.
        /// </summary>
        protected abstract void DisposeManagedResources();
    }
}
