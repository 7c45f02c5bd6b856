using System;

namespace syrorel.util.Runtime.rx
{
    /// <summary>
    /// Each Subscribe calls func directly; the returned disposable and any exception pass through
    /// unchanged.
    /// </summary>
    public sealed class DelegateObservable<T> : IObservable<T>
	{
		 readonly Func<IObserver<T>, IDisposable> func;

        public DelegateObservable(Func<IObserver<T>, IDisposable> func)
        {
            this.func = func;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return func(observer);
        }
	}
}
