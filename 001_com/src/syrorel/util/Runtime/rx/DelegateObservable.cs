/*
 * Adapts a function to IObservable: each Subscribe hands the observer to onSubscribe and returns
 * its disposable, adding no behaviour of its own.
 */
using System;
using JetBrains.Annotations;

namespace syrorel.util.Runtime.rx
{
    public class DelegateObservable<T> : IObservable<T>
    {
        [NotNull] public Func<IObserver<T>, IDisposable> onSubscribe;
        public DelegateObservable([NotNull] Func<IObserver<T>,IDisposable> onSubscribe)
        {
            this.onSubscribe = onSubscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return onSubscribe.Invoke(observer);
        }
    }
}
