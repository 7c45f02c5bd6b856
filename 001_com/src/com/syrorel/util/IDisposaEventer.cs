using System;

namespace com.syrorel.util
{
    /// <summary>
    /// A disposable that raises onDisposingTEvent with itself while it is being disposed.
    /// </summary>
    public interface IDisposaEventer<T> : IDisposable
    {
        event Action<T> onDisposingTEvent;
        bool IsDisposed { get; }
    }
}
