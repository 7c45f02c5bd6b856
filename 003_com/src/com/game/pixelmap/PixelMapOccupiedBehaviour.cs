/*
 * Turns click gestures into pixel-occupy requests. A click that lands on the pixel map, and not on
 * UI, is mapped to a cell by the selector and sent through the game room's pixel map with the
 * wanted colour number. Only one request runs at a time, guarded by a flag that is cleared when
 * the request finishes or fails. The component switches itself off when the room has no map or no
 * current player, and clicks are ignored while it is disabled.
 */
using System;
using System.Diagnostics;
using com.game.config;
using Cysharp.Threading.Tasks;
using DefaultNamespace;
using log4net;
using UniRx;
using com.syrorel.util;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace com.game.pixelmap
{
    public class PixelMapOccupiedBehaviour : MonoBehaviour
    {
        private readonly ILog Log = LogManager.GetLogger(typeof(PixelMapOccupiedBehaviour));
        [SerializeField] private PixelMapSelector PixelMapSelector;
        [SerializeField] private GameRoom GameRoom;
        public PixelMap PixelMap => PixelMapSelector.PixelMap;
        private Color WantedColor => AppConst.ColorNumberToColor(WantedColorNumber);
        public int WantedColorNumber { get; set; }
        public float LongTouchTimeSecond => AppConst.LongTouchTimeoutSecond;
        /// <summary>
        /// Milliseconds; the request is cancelled if it has not finished within this time, 10 s by
        /// default.
        /// </summary>
        public int OccupiedRequestTimeoutMillSec = 10 * 1000;
        /// <summary>
        /// Set before a request starts and cleared in its finally hook, so clicks during a pending
        /// request are dropped.
        /// </summary>
        private bool IsWaitingOccupiedResult = false;
        public float LongTouchMaxOffset => AppConst.LongTouchMaxOffset;

        private void Awake()
        {
            com.syrorel.input.gesture.GestureManager.Instance.onGesturePerform
                .Where(v => v.GestureDataType ==
                    typeof(com.syrorel.input.gesture.ClickGestureObservable.ClickGestureData).FullName)
                .Subscribe(v =>
                {
                    // The subscription stays alive while the component is disabled, so this check
                    // is what mutes clicks.
                    if (!enabled) return;
                    ((IObservable<object>)v).Subscribe((gesData) =>
                    {
                        Occupy(((com.syrorel.input.gesture.ClickGestureObservable.ClickGestureData)gesData).position);
                    });
                }).AddTo(this);
        }

        private void OnEnable()
        {
            UpdateEnableState();
        }

        private async UniTask RequestOccupyAsync(int x, int y)
        {
            try
            {
                using var timeout = new System.Threading.CancellationTokenSource(OccupiedRequestTimeoutMillSec);
                await GameRoom.PixelMap.RequestUserrOccupyPixelAsync(GameRoom, x, y,
                    WantedColorNumber, timeout.Token);
                Log.Info("Occupied success.");
            }
            catch (Exception e)
            {
                // A failure whose message equals this code gets an extra log line before the
                // exception itself is logged.
                if (e.Message == "26606")
                {
                    Log.Error("没有开拓点了");
                }

                Log.Error(e);
            }
        }

        private void Occupy(Vector2 pos)
        {
            Log.Debug("Detect a touch.");
            if (com.syrorel.input.InputManager.IsPointerOverUIGameObject(pos)) return;
            if (PixelMapSelector && !IsWaitingOccupiedResult)
            {
                var xyUvOption = PixelMapSelector.GetPixelPointed(pos);
                if (xyUvOption.HasValue)
                {
                    IsWaitingOccupiedResult = true;
                    // DoOnFinally resets the flag on both success and failure, and it only runs
                    // because of the empty Subscribe at the end.
                    UniTask.Run(() => RequestOccupyAsync(xyUvOption.Value.x, xyUvOption.Value.y)).ToObservable().DoOnFinally(() =>
                    {
                        IsWaitingOccupiedResult = false;
                    }).Subscribe();
                }
            }
        }

        [ContextMenu("PrintPixMap")]
        [Conditional("DEBUG")]
        private void PrintPixMap()
        {
            var map = PixelMap;
            if (map == null) return;
            map.Print();
        }

        void UpdateEnableState()
        {
            // Called from OnEnable, so enabling the component without a map or a player turns it
            // straight back off.
            enabled = GameRoom.PixelMap != null && GameRoom.CurrentPlayer != null;
        }
    }
}
