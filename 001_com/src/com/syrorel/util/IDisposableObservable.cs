using System;
using UniRx;

namespace com.syrorel.util
{
    /// <summary>
    /// A disposable whose disposing is observable: onDisposingObservable signals while it is being disposed.
    /// </summary>
    public interface IDisposableObservable : IDisposable
    {
        bool IsDisposed { get; }
        IObservable<Unit> onDisposingObservable { get; }
    }
}
