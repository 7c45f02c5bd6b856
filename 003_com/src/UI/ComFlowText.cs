/*
 * Plays one floating text through its whole lifetime: it sets the rich text and places it below
 * the start line, then tweens it up to TargetPosY. It holds it there and finally tweens it out
 * above the parent's top edge and hides it. Each stage is pushed to Observer as Showing, Shown,
 * Hiding and Hided, then completion is signalled. While holding, any change to TargetPosY
 * retargets the motion. Cancelling HideToken shortens the hold without skipping the exit.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.InternalUtil;
using UnityEngine;

namespace UI
{
    public class ComFlowText : MonoBehaviour
    {
        [HideInInspector] public CancellationToken HideToken;

        public float EnterTimeSpan;
        public float StayTimeSpan;
        public float ExitTimeSpan;
        public UIState State { get; private set; }
        public IObserver<UIState> Observer;
        public float SetUpTime;

        [SerializeField] private TextMeshProUGUI TxtMessage;
        [SerializeField] private RectTransform RectTransform;

        /// <summary>
        /// Negative half the height, so a text 40 units tall starts at y = -20.
        /// </summary>
        public float StartPosY => -RectTransform.sizeDelta.y / 2;

        /// <summary>
        /// Parent's top offset plus half this height; with offsetMax.y 0 and height 40 the exit
        /// target is 20.
        /// </summary>
        public float EndPosY => RectTransform.parent.GetComponent<RectTransform>().offsetMax.y + RectTransform.sizeDelta.y / 2;
        public string RichMessage;
        public float MoveFactory = 1;
        public float TargetPosY;

        private DG.Tweening.Tweener Tweener;

        private void Awake() 
        {
            RectTransform = GetComponent<RectTransform>();
            TxtMessage.richText = true; //设置是否解析富文本
        }

        /// <summary>
        /// 一条飘字的生命周期
        /// </summary>
        public async UniTask Performance()
        {
            await UniTask.SwitchToMainThread();
            // If the object was destroyed or disabled before the main-thread switch, nothing plays
            // and Observer gets no events.
            if (this != null && enabled)
            {
                // A missing observer is swapped for a no-op one, so the OnNext calls below need no
                // null checks.
                if (Observer == null)
                {
                    Observer = EmptyObserver<UIState>.Instance;
                }
                TxtMessage.text = RichMessage;
                var worldPos = RectTransform.position;
                worldPos.y = StartPosY;
                RectTransform.position = worldPos;
                gameObject.SetActive(true); //显示该飘字
                State = UIState.Showing;
                Observer.OnNext(State);
                Tweener = RectTransform.DOMoveY(TargetPosY, EnterTimeSpan).SetEase(Ease.Linear);
    
                await Tweener;
    
                Tweener = null;
                State = UIState.Shown;
                Observer.OnNext(State);
    
                worldPos = RectTransform.position;
                worldPos.y = TargetPosY;
                RectTransform.position = worldPos;
                var stream = RxUtil.WatchEveryUpdate(() => TargetPosY, 0.001f).Subscribe(v => 
                    {
                        Tweener?.Kill();
                        // The duration is the stay time still left, measured from SetUpTime plus
                        // the enter phase: with stay 2, enter 0.5, SetUpTime 10 and now 11, this
                        // gives 2 - (11 - 10 - 0.5) = 1.5 seconds.
                        Tweener = RectTransform.DOMoveY(v, StayTimeSpan - (Time.time - SetUpTime - EnterTimeSpan)).SetEase(Ease.Linear);
                });
                
                try
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(StayTimeSpan), cancellationToken: HideToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancelling HideToken ends the stay early; the text still leaves.
                }
                finally
                {
                    // The watcher is disposed before the exit tween starts, so a later TargetPosY
                    // change cannot kill that tween.
                    stream?.Dispose();
                }
    
                // Stops any retarget tween still running from the hold, so it cannot compete with
                // the exit move.
                Tweener?.Kill();
                Tweener = null;
                State = UIState.Hiding;
                Observer.OnNext(State);
                Tweener = RectTransform.DOMoveY(EndPosY, ExitTimeSpan).SetEase(Ease.Linear);

                await Tweener;
    
                Tweener = null;
                gameObject.SetActive(false); //隐藏显示该飘字
                State = UIState.Hided;
                Observer.OnNext(UIState.Hided);
                Observer.OnCompleted();
            }
        }

        private CancellationTokenSource DisposedTokenSource = new CancellationTokenSource();

        private void OnDestroy()
        {
            DisposedTokenSource.Cancel();
        }
    }
}
