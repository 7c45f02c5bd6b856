/*
 * A subject that can be reused after it terminates, and whose per-observer delivery of values,
 * errors and completion can be replaced through delegates. Once it completes or fails, OnNext,
 * OnError and OnCompleted do nothing until Reset clears the terminal state and the observer list.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using JetBrains.Annotations;
using UniRx;

namespace com.syrorel.toolkit.rx {
    public partial class RecyclableDelegateSubject<T> : ISubject<T> {
        private readonly List<IObserver<T>> Observers;
        /// <summary>
        /// Replaced with a fresh Guid on every Reset.
        /// </summary>
        private Guid Version;
        [NotNull] public Action<T, IObserver<T>> OnNextAction;
        [CanBeNull] public Action<Exception, IObserver<T>> OnErrorAction;
        [CanBeNull] public Action<IObserver<T>> OnCompeteAction;

        /// <summary>
        /// Takes the observer and a subscribe callback. The default is a pass-through that invokes
        /// the callback with the observer.
        /// </summary>
        public Action<IObserver<T>, Action<IObserver<T>>> OnSubscribeAction;

        public RecyclableDelegateSubject(
            [CanBeNull] Action<T, IObserver<T>> onNextAction = null,
            Action<Exception, IObserver<T>> onErrorAction = null,
            Action<IObserver<T>> onCompeteAction = null,
            Action<IObserver<T>, Action<IObserver<T>>> onSubscribeAction = null,
            int? capacity = null) {
            // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
            // ReSharper disable once RedundantArgumentDefaultValue
            this.Observers = new List<IObserver<T>>(capacity ?? 1);
            this.Version = Guid.NewGuid();

            // Without a delegate, each value is forwarded straight to the observer.
            this.OnNextAction = onNextAction ?? ((args, observer) => { observer.OnNext(args); });
            this.OnErrorAction = onErrorAction;
            this.OnCompeteAction = onCompeteAction;
            this.OnSubscribeAction = onSubscribeAction ?? ((observer, subscribe) => subscribe(observer));
        }

        /// <summary>
        /// Completion happens only once. Observers are copied to an array first so callbacks can
        /// change the list, and the list is cleared afterwards.
        /// </summary>
        public void OnCompleted() {
            lock (this.asyncObj) {
                if (this.IsCompeted || this.Exception != null) return;

                this.IsCompeted = true;

                foreach (var observer in this.Observers.ToArray()) {
                    // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
                    if (this.OnCompeteAction != null) {
                        // When set, this delegate replaces the observer's own OnCompleted call for
                        // that observer.
                        this.OnCompeteAction(observer);
                    }
                    else observer.OnCompleted();
                }

                this.Observers.Clear();
            }
        }

        public void OnError(Exception error) {
            lock (this.asyncObj) {
                if (this.IsCompeted || this.Exception != null) return;

                // Storing the error is what blocks later notifications, just as IsCompeted does
                // for completion.
                this.Exception = error;

                foreach (var observer in this.Observers.ToArray()) {
                    // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
                    if (this.OnErrorAction != null) {
                        this.OnErrorAction(error, observer);
                    }
                    else observer.OnError(error);
                }

                this.Observers.Clear();
            }
        }

        /// <summary>
        /// Observers are copied into a pooled array that holds at least count slots. Delivery runs
        /// while holding the lock, and the array goes back without clearing.
        /// </summary>
        public void OnNext(T value) {
            lock (this.asyncObj) {
                if (this.IsCompeted || this.Exception != null) return;
                var count = this.Observers.Count;
                var array = ArrayPool<IObserver<T>>.Shared.Rent(count);
                this.Observers.CopyTo(array);

                for (int i = 0; i < count; i++) {
                    this.OnNextAction(value, array[i]);
                }

                ArrayPool<IObserver<T>>.Shared.Return(array, false);
            }
        }

        private readonly object asyncObj = new object();

        public event Action<RecyclableDelegateSubject<T>> onReseted;

        /// <summary>
        /// Live observers are completed first, which does nothing if the subject already
        /// terminated. Then the state is cleared, and onReseted fires inside the lock.
        /// </summary>
        public void Reset() {
            this.OnCompleted();

            lock (this.asyncObj) {
                this.Observers.Clear();
                this.IsCompeted = false;
                this.Exception = null;
                this.Version = Guid.NewGuid();
                this.onReseted?.Invoke(this);
            }
        }

        private bool IsCompeted = false;
        private Exception Exception = null;
    }
}
