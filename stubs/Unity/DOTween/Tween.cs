// Stand-in for DOTween: tweens step on the frame loop's Update phase over their duration and end when done, killed, or
// when their target is destroyed. Awaiting one is UniTask's part, through AsTask().
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad }

    public abstract class Tween
    {
        readonly TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
        readonly float duration;
        readonly Func<float, bool> apply;
        IDisposable loop;
        float elapsed;
        internal Ease ease = Ease.OutQuad;

        /// <summary>apply sets the target at eased progress 0..1; it returns false when the target is gone.</summary>
        protected Tween(float duration, Func<float, bool> apply)
        {
            this.duration = duration;
            this.apply = apply;
            loop = FrameLoop.Update.Add(Step);
        }

        void Step()
        {
            elapsed += Time.deltaTime;
            var t = duration <= 0 ? 1f : Math.Min(1f, elapsed / duration);
            if (!apply(ease == Ease.Linear ? t : 1 - (1 - t) * (1 - t)) || t >= 1) Kill();
        }

        /// <summary>Stops the tween where it is; it counts as ended.</summary>
        public void Kill()
        {
            loop?.Dispose();
            loop = null;
            done.TrySetResult(true);
        }

        /// <summary>Completes when the tween ends (finished or killed).</summary>
        public Task AsTask() => done.Task;
    }

    public class Tweener : Tween
    {
        internal Tweener(float duration, Func<float, bool> apply) : base(duration, apply)
        {
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Moves the transform's world y from where it is now to endValue.</summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            var start = target.position.y;
            return new Tweener(duration, k =>
            {
                if (target == null) return false;
                var p = target.position;
                p.y = start + (endValue - start) * k;
                target.position = p;
                return true;
            });
        }
    }

    /// <summary>The editor-set tween component; nothing of it is called.</summary>
    public class DOTweenAnimation : MonoBehaviour
    {
    }
}
