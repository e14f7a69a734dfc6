using System;
using System.Threading;

namespace BrisaFen.Threading
{
    /// <summary>
    /// Enters the monitor of an object and exits it when disposed: use as using (new Lock(obj)).
    /// </summary>
    public struct Lock : IDisposable
    {
        private readonly object _lockObject;

        public Lock(object lockObject)
        {
            _lockObject = lockObject;
            Monitor.Enter(_lockObject);
        }

        public void Dispose()
        {
            Monitor.Exit(_lockObject);
        }
    }
}
