/*
 * A Random whose overridden draw methods each run under a single private lock, so concurrent
 * callers on one instance do not interleave updates to its generator state.
 */
namespace com.syrorel.util {
    using System;

    public class SynchronizeRandom : Random {
        /// <summary>
        /// Each instance has its own lock, so separate instances never block one another.
        /// </summary>
        private object SyncObj = new object();

        public override int Next(int maxValue) {
            lock (SyncObj) {
                return base.Next(maxValue);
            }
        }

        public override int Next() {
            lock (SyncObj) {
                return base.Next();
            }
        }

        public override int Next(int minValue, int maxValue) {
            lock (SyncObj) {
                return base.Next(minValue, maxValue);
            }
        }

        public override void NextBytes(byte[] buffer) {
            lock (SyncObj) {
                base.NextBytes(buffer);
            }
        }

        public override double NextDouble() {
            lock (SyncObj) {
                return base.NextDouble();
            }
        }
    }
}
