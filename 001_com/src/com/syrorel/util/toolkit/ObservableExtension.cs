/*
 * Adds a Subscribe overload that places a logging observer between an IObservable<T> and the
 * caller's observer. Each OnNext, OnError or OnCompleted is written to the Unity console with the
 * given prefix and then forwarded. The returned IDisposable is the wrapper itself, and disposing
 * it ends the underlying subscription.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;


namespace com.syrorel.util.toolkit
{
    public static class ObservableExtension
    {
        /// <summary>
        /// 提供更好的debug方式
        /// </summary>
        /// <param name="DEBUGPrefix">提供debug时候的前缀</param>
        public static IDisposable Subscribe<T>(this IObservable<T> observable, IObserver<T> observer, string DEBUGPrefix)
        {
            // Subscription happens inside the wrapper's constructor, so notifications can start
            // before this method returns.
            return new LocalUnityDebugObserver<T>(observable, observer, DEBUGPrefix);
        }

        private class LocalUnityDebugObserver<T> : IObserver<T>,IDisposable
        {
            private string Prefix;
            private IObservable<T> Observable;
            private IObserver<T> Observer;
            private IDisposable Unsubscribe;

            public LocalUnityDebugObserver([NotNull]IObservable<T> observable, [NotNull] IObserver<T> observer, [NotNull]string prefix)
            {
                Prefix = prefix??throw new ArgumentNullException("prefix");
                Observable = observable ?? throw new ArgumentNullException("observable");
                Observer = observer ?? throw new ArgumentNullException("observer");
                // Subscribing last ensures a source that calls back synchronously during Subscribe
                // already finds Prefix and Observer set.
                Unsubscribe = Observable.Subscribe(this);
            }

            public void OnCompleted()
            {
                // Logging happens before forwarding, so the entry appears even if the inner
                // observer then throws.
                Debug.Log("[notice][LocalUnityDebugObserver][" + Prefix + "]Completed");
                Observer.OnCompleted();
            }

            public void OnError(Exception error)
            {
                Debug.Log(string.Format("[notice][LocalUnityDebugObserver][{0}]{1}:{2}", Prefix,error,error.Message));
                Observer.OnError(error);
            }

            public void OnNext(T value)
            {
                Debug.Log(string.Format("[notice][LocalUnityDebugObserver][{0}]OnNext:{1}", Prefix, value));
                Observer.OnNext(value);
            }

            public void Dispose()
            {
                // Ends the subscription through the handle stored at construction, then drops all
                // references.
                Unsubscribe.Dispose();
                Unsubscribe = null;
                Prefix = null;
                Observable = null;
                Observer = null;
            }
        }
    }
}
