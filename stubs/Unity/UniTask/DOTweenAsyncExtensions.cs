// Stand-in for UniTask's DOTween support: awaiting a tween resumes when it ends (finished or killed), on the main thread.
using DG.Tweening;

namespace Cysharp.Threading.Tasks
{
    public static class DOTweenAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this Tween tween) => new UniTask(tween.AsTask()).GetAwaiter();
    }
}
