/*
 * Keeps a list of observers and delivers values to them. Add and Remove never touch the live list:
 * they queue changes in pooled pending arrays under a lock. UpdateContent applies those changes at
 * the start of each OnNext or OnCompleted. Values are then sent to the live array outside the
 * lock, so subscription changes made during delivery take effect from the next notification. When
 * a logger with error level is set, an exception from one observer is logged and delivery goes on
 * to the rest.
 */
using System;
using System.Buffers;
using JetBrains.Annotations;
using log4net;
using UniRx;

namespace com.syrorel.toolkit {
    public class CatchedMicroObservable<Arg> : IObservable<Arg>, IDisposable {
        public bool IsDisposed { get; private set; }
        
        /// <summary>
        /// Observers added since the last UpdateContent, waiting to be merged into ContentBuff. The
        /// array is rented from the shared pool, so only the first AddingCount slots are
        /// meaningful.
        /// </summary>
        private IObserver<Arg>[] AddingBuff;
        private int AddingCount;
        /// <summary>
        /// Observers removed since the last UpdateContent, waiting to be taken out of ContentBuff.
        /// Only the first RemovingCount slots are meaningful.
        /// </summary>
        private IObserver<Arg>[] RemovingBuff;
        private int RemovingCount;
        /// <summary>
        /// The live observer array that OnNext walks. Only the first ContentCount entries are
        /// valid, and its length may exceed the count because the pool can hand out larger arrays.
        /// </summary>
        private IObserver<Arg>[] ContentBuff;
        private int ContentCount;

        /// <summary>
        /// When set with error logging enabled, observer exceptions are logged and delivery
        /// continues. Otherwise the first exception escapes OnNext and the remaining observers are
        /// skipped.
        /// </summary>
        [CanBeNull] public ILog Log;

        public void Add(IObserver<Arg> item) {
            lock (this.gate) {
                if (this.IsDisposed) throw new ObjectDisposedException(this.ToString());

                if (this.AddingBuff == null) {
                    // Rent(1) may return a longer array. Later appends reuse that spare space
                    // before growing.
                    this.AddingBuff = ArrayPool<IObserver<Arg>>.Shared.Rent(1);
                    this.AddingBuff[0] = item;
                    this.AddingCount = 1;
                    return;
                }

                // 1. 检查这个是否在移除缓冲中，如果在移除缓冲中，只需要正向移动RemovingBuff中相应元素到去掉这个元素为止即可。
                if (this.RemovingBuff != null) {
                    // Only the first match is cancelled, and shifting left keeps order. Example:
                    // pending removals [a,b,c], Add(b) gives [a,c] with count 2, and b stays in
                    // content untouched.
                    var idx = Array.IndexOf(this.RemovingBuff, item, 0, this.RemovingCount);
                    if (0 <= idx) {
                        for (int i1 = idx; i1 < this.RemovingCount - 1; i1++) {
                            this.RemovingBuff[i1] = this.RemovingBuff[i1 + 1];
                        }

                        this.RemovingCount--;
                        return;
                    }
                }

                // 2. 如果添加缓冲需要扩展，请重新分配一个数组。
                if (this.AddingBuff.Length <= this.AddingCount) {
                    // The pool returns at least AddingCount+1 slots. The old array goes back with
                    // clearArray false, so its stale references are left in the pooled array.
                    var temp = ArrayPool<IObserver<Arg>>.Shared.Rent(this.AddingCount + 1);
                    this.AddingBuff.CopyTo(temp.AsSpan(0, this.AddingCount));
                    temp[this.AddingCount] = item;
                    this.AddingCount++;
                    ArrayPool<IObserver<Arg>>.Shared.Return(this.AddingBuff, false);
                    this.AddingBuff = temp;
                }
                // 3. 否则，向添加缓冲中追加这个元素即可。
                else {
                    this.AddingBuff[this.AddingCount] = item;
                    this.AddingCount++;
                }
            }
        }

        public void Remove(IObserver<Arg> item) {
            lock (this.gate) {
                if (this.IsDisposed) throw new ObjectDisposedException(this.ToString());

                // 1. 检查这个是否在添加缓冲中，如果在添加缓冲中，只需要正向移动AddingBuff中相应元素到去掉这个元素为止即可。
                if (this.AddingBuff != null) {
                    // Adding then removing an observer before the next notification cancels out
                    // here, so the observer never reaches ContentBuff.
                    var idx = Array.IndexOf(this.AddingBuff, item, 0, this.AddingCount);
                    if (0 <= idx) {
                        for (int i1 = idx; i1 < this.AddingCount - 1; i1++) {
                            this.AddingBuff[i1] = this.AddingBuff[i1 + 1];
                        }

                        this.AddingCount--;
                        return;
                    }
                }

                // An item not found among pending additions is queued for removal. UpdateContent
                // ignores it if it is not in ContentBuff.
                if (this.RemovingBuff == null) {
                    this.RemovingBuff = ArrayPool<IObserver<Arg>>.Shared.Rent(1);
                    this.RemovingBuff[0] = item;
                    this.RemovingCount = 1;
                    return;
                }

                // 2. 如果移除缓冲需要扩展，请重新分配一个数组。
                if (this.RemovingBuff.Length <= this.RemovingCount) {
                    var temp = ArrayPool<IObserver<Arg>>.Shared.Rent(this.RemovingCount + 1);
                    this.RemovingBuff.CopyTo(temp.AsSpan(0, this.RemovingCount));
                    temp[this.RemovingCount] = item;
                    this.RemovingCount++;
                    ArrayPool<IObserver<Arg>>.Shared.Return(this.RemovingBuff, false);
                    this.RemovingBuff = temp;
                }
                // 3. 否则，向移除缓冲中追加这个元素即可。
                else {
                    this.RemovingBuff[this.RemovingCount] = item;
                    this.RemovingCount++;
                }
            }
        }

        /// <summary>
        /// Removals are applied before additions, so a removal can only affect observers that were
        /// already live. Example: content [a,b,c], removing [b] and adding [d] gives [a,c,d] with
        /// count 3.
        /// </summary>
        private void UpdateContent() {
            lock (this.gate) {
                if (this.ContentBuff != null && this.RemovingBuff != null) {
                    for (int i = 0; i < this.RemovingCount; i++) {
                        // Each queued entry removes only the first equal observer in content,
                        // shifting the later ones left.
                        var idx = Array.IndexOf(this.ContentBuff, this.RemovingBuff[i], 0, this.ContentCount);
                        // ReSharper disable once InvertIf
                        if (0 <= idx) {
                            for (int i1 = idx; i1 < this.ContentCount - 1; i1++) {
                                this.ContentBuff[i1] = this.ContentBuff[i1 + 1];
                            }

                            this.ContentCount--;
                        }
                    }

                    ArrayPool<IObserver<Arg>>.Shared.Return(this.RemovingBuff, false);
                    this.RemovingBuff = null;
                    this.RemovingCount = 0;
                }

                if (this.AddingBuff != null) {
                    if (this.ContentBuff == null) {
                        // With no content yet, the pending array is adopted as content without
                        // copying.
                        this.ContentBuff = this.AddingBuff;
                        this.ContentCount = this.AddingCount;
                        this.AddingBuff = null;
                        this.AddingCount = 0;
                    }
                    else {
                        int newContentCount = this.ContentCount + this.AddingCount;
                        // Example: 3 live observers in a length-4 array plus 2 pending gives
                        // newContentCount 5, which exceeds 4. A larger array is rented and the
                        // whole old array copied in; this fits because the new length is at least
                        // 5.
                        if (this.ContentBuff.Length < newContentCount) {
                            var newBuff = ArrayPool<IObserver<Arg>>.Shared.Rent(newContentCount);
                            this.ContentBuff.CopyTo(newBuff.AsSpan());
                            ArrayPool<IObserver<Arg>>.Shared.Return(this.ContentBuff, false);
                            this.ContentBuff = newBuff;
                        }

                        this.AddingBuff.AsSpan(0, this.AddingCount).CopyTo(this.ContentBuff.AsSpan(this.ContentCount, this.AddingCount));
                        this.ContentCount = newContentCount;
                        ArrayPool<IObserver<Arg>>.Shared.Return(this.AddingBuff, false);
                        this.AddingBuff = null;
                        this.AddingCount = 0;
                    }
                }
            }
        }

        private void CatchOnNext(Arg argument) {
            CatchOnNext(0, argument);
        }
        /// <summary>
        /// Pending changes are applied under the lock, but delivery runs without it on the array as
        /// it stands after that update.
        /// </summary>
        public void OnNext(Arg argument) {
            if (this.IsDisposed) throw new ObjectDisposedException(this.ToString());

            UpdateContent();

            if (this.ContentBuff != null) {
                CatchOnNext(argument);
            }
        }

        /// <summary>
        /// When an observer throws at index i, the error is logged and this method recurses from
        /// i+1, so each failing observer adds one call level. Example: with 5 observers where index
        /// 1 throws, indexes 0 and 1 run, the error is logged, then 2 to 4 run.
        /// </summary>
        private void CatchOnNext(int startIdx, Arg argument) {
            var i = startIdx;
            if (this.Log != null && this.Log.IsErrorEnabled) {
                try {
                    for (; i < this.ContentCount; i++) {
                        this.ContentBuff[i].OnNext(argument);
                    }
                }
                catch (Exception e) {
                    this.Log.Error(e);
                    CatchOnNext(i + 1, argument);
                }
            }
            else {
                for (; i < this.ContentCount; i++) {
                    this.ContentBuff[i].OnNext(argument);
                }
            }
        }

        private object gate = new object();

        /// <summary>
        /// The returned token holds only weak references, so it keeps neither subject nor observer
        /// alive. Disposing it does nothing if either was collected or the subject is disposed.
        /// </summary>
        public IDisposable Subscribe(IObserver<Arg> observer) {
            this.Add(observer);

            var subjectWeak = new WeakReference<CatchedMicroObservable<Arg>>(this);
            var observerWeak = new WeakReference<IObserver<Arg>>(observer);

            return Disposable.Create(() => {
                if (subjectWeak.TryGetTarget(out var s) && !s.IsDisposed && observerWeak.TryGetTarget(out var o)) {
                    s.Remove(o);
                }
            });
        }

        /// <summary>
        /// The array and count are captured under the lock and the count is set to 0. Completion
        /// calls then run outside the lock, and later OnNext calls find no observers until new ones
        /// are added.
        /// </summary>
        public void OnCompleted() {
            UpdateContent();
            if (this.ContentBuff == null) return;

            IObserver<Arg>[] clone;
            int count;
            lock (this.gate) {
                clone = this.ContentBuff;
                count = this.ContentCount;
                this.ContentCount = 0;
            }

            for (var i = 0; i < count; i++) {
                clone[i].OnCompleted();
            }
        }

        /// <summary>
        /// Every pooled array goes back to the pool. After this, Add, Remove and OnNext throw
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose() {
            if (this.IsDisposed) return;
            
            this.IsDisposed = true;

            if (this.AddingBuff != null) {
                ArrayPool<IObserver<Arg>>.Shared.Return(this.AddingBuff, false);
                this.AddingBuff = null;
            }

            if (this.RemovingBuff != null) {
                ArrayPool<IObserver<Arg>>.Shared.Return(this.RemovingBuff, false);
                this.RemovingBuff = null;
            }

            if (this.ContentBuff != null) {
                ArrayPool<IObserver<Arg>>.Shared.Return(this.ContentBuff, false);
                this.ContentBuff = null;
            }
        }
    }
}
