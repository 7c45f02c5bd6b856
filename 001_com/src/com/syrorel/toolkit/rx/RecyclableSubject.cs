/*
 * A reusable subject: after it completes or fails, Reset clears the terminal state and the
 * observers so it can be used again. Each subscription token remembers the Version current when it
 * was made, so a token from before a Reset cannot remove an observer subscribed afterwards.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using JetBrains.Annotations;
using UniRx;

namespace com.syrorel.toolkit.rx {
    public class RecyclableSubject<T> : ISubject<T> {
        private readonly List<IObserver<T>> Observers;
        /// <summary>
        /// A new Guid is assigned on every Reset. Subscription tokens compare against it to detect
        /// that the subject has been recycled.
        /// </summary>
        private Guid Version;

        public RecyclableSubject(int? capacity = null) {
            // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
            // ReSharper disable once RedundantArgumentDefaultValue
            this.Observers = new List<IObserver<T>>(capacity ?? 1);
            this.Version = Guid.NewGuid();
        }

        /// <summary>
        /// Completion happens only once. Observers are copied first so callbacks may change the
        /// list, and the list is emptied afterwards.
        /// </summary>
        public void OnCompleted() {
            lock (this.asyncObj) {
                if (this.IsCompeted || this.Exception != null) return;

                this.IsCompeted = true;

                foreach (var observer in this.Observers.ToArray()) {
                    observer.OnCompleted();
                }

                this.Observers.Clear();
            }
        }

        public void OnError(Exception error) {
            lock (this.asyncObj) {
                if (this.IsCompeted || this.Exception != null) return;

                this.Exception = error;

                foreach (var observer in this.Observers.ToArray()) {
                    observer.OnError(error);
                }

                this.Observers.Clear();
            }
        }

        /// <summary>
        /// Delivery runs while holding the lock, on a pooled copy holding at least count observers.
        /// </summary>
        public void OnNext(T value) {
            lock (this.asyncObj) {
                if (this.IsCompeted || this.Exception != null) return;
                var count = this.Observers.Count;
                var array = ArrayPool<IObserver<T>>.Shared.Rent(count);
                this.Observers.CopyTo(array);

                for (int i = 0; i < count; i++) {
                    array[i].OnNext(value);
                }

                ArrayPool<IObserver<T>>.Shared.Return(array, false);
            }
        }

        /// <summary>
        /// A late subscriber immediately receives the stored completion or error and gets an empty
        /// token, without being added to the list.
        /// </summary>
        public IDisposable Subscribe(IObserver<T> observer) {
            lock (this.asyncObj) {
                if (this.IsCompeted) {
                    observer.OnCompleted();
                    return Disposable.Empty;
                }

                if (this.Exception != null) {
                    observer.OnError(this.Exception);
                    return Disposable.Empty;
                }

                this.Observers.Add(observer);
            }

            var weak1 = new WeakReference<RecyclableSubject<T>>(this);
            var weak2 = new WeakReference<IObserver<T>>(observer);
            // Example: subscribe o, Reset, subscribe o again. Disposing the first token then does
            // nothing because its version no longer matches.
            var version = this.Version;
            return Disposable.Create(() => {
                if (weak1.TryGetTarget(out var s) && weak2.TryGetTarget(out var o)) {
                    // Checked once to skip locking for stale tokens, then again inside the lock in
                    // case Reset runs in between.
                    if (s.Version != version) return;
                    lock (s.asyncObj) {
                        if (s.Version != version) return;
                        // List.Remove drops only the first equal entry, so an observer added twice
                        // needs two disposals.
                        s.Observers.Remove(o);
                    }
                }
            });
        }

        private readonly object asyncObj = new object();

        private bool IsCompeted = false;
        private Exception Exception = null;

        public event Action onReseted;

        /// <summary>
        /// Live observers are completed first, which does nothing if the subject already
        /// terminated. Then the flags are cleared and a new Version invalidates every outstanding
        /// token.
        /// </summary>
        public void Reset() {
            this.OnCompleted();

            lock (this.asyncObj) {
                this.Observers.Clear();
                this.IsCompeted = false;
                this.Exception = null;
                this.Version = Guid.NewGuid();
                this.onReseted?.Invoke();
            }
        }
    }
}
