/*
 * Watches the current player's link to the lord server and, once it drops, retries connecting and
 * reloading room data up to AppConst.RECONNECTTIMES times, with a one-second real-time pause
 * between tries. BeginWatch checks on every frame. UserRequestUItoShowProgress starts a try at
 * once, or only reports progress if a try is already running. The _isReconnecting flag keeps both
 * paths from running two retry loops at the same time. The _showProgress flag decides whether
 * messages go to FlowText as well as to the log.
 */
using System;
using com.game.config;
using com.game.i18n;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using log4net;
using UniRx;

namespace DefaultNamespace
{
    /// <summary>
    /// 断线重连：BeginWatch 之后发现主服断线就自动重连，连续 RECONNECTTIMES 次失败则标记为彻底断线；
    /// 用户要求时立即重连（同一时间只有一个重连），并用 FlowText 显示进度和结果。
    /// </summary>
    public sealed class ReconnectModel
    {
        private static ILog Log => LogManager.GetLogger(typeof(ReconnectModel));

        [NotNull] private readonly GameRoom GameRoom;
        /// <summary>
        /// Set by the first BeginWatch call only, so later calls add no second per-frame check; the
        /// subscription is tied to the room object through AddTo.
        /// </summary>
        private IDisposable _watching;
        /// <summary>
        /// Set before the first await of ReconnectAsync, so the next frame's check already sees it
        /// and starts no second loop.
        /// </summary>
        private bool _isReconnecting;
        private bool _showProgress;

        public ReconnectModel([NotNull] GameRoom gameRoom)
        {
            GameRoom = gameRoom;
        }

        public void BeginWatch()
        {
            if (_watching != null) return;
            // The check skips while a loop runs, once the room object is gone, when there is no
            // current player, or when the player is marked totally disconnected; after a full
            // failure, retrying waits for a user request.
            _watching = Observable.EveryUpdate()
                .Where(_ => !_isReconnecting && GameRoom && GameRoom.CurrentPlayer is { IsTotalDisconnect: false } player &&
                            !player.LordClient.IsConnected)
                .Subscribe(_ => ReconnectAsync())
                .AddTo(GameRoom);
        }

        public void UserRequestUItoShowProgress()
        {
            // Progress is shown only for a loop the user asked for, or one joined while running;
            // the finally of ReconnectAsync clears it again.
            _showProgress = true;
            if (_isReconnecting)
                Show("正在重新连接".T());
            else
                ReconnectAsync();
        }

        private async UniTaskVoid ReconnectAsync()
        {
            _isReconnecting = true;
            try
            {
                var player = GameRoom.CurrentPlayer;
                // Cleared so that a retry started by the user after a full failure is watched
                // again if it succeeds.
                player.IsTotalDisconnect = false;
                // Example: with RECONNECTTIMES 3, the tries show (1/3), (2/3), (3/3), with pauses
                // only after the first two.
                for (int i = 1; i <= AppConst.RECONNECTTIMES; i++)
                {
                    Show($"{"正在重新连接".T()}({i}/{AppConst.RECONNECTTIMES})");
                    try
                    {
                        await player.ConnectAndVerificationAsync();
                        await GameRoom.RequestDataAsync();
                        Show("重新连接成功".T());
                        return;
                    }
                    catch (Exception e)
                    {
                        Log.Warn($"reconnect {i}/{AppConst.RECONNECTTIMES} fail", e);
                    }

                    // If the room was destroyed during a try, the loop stops without marking a
                    // total disconnect.
                    if (!GameRoom) return;
                    if (i < AppConst.RECONNECTTIMES)
                        await UniTask.Delay(1000, DelayType.Realtime);
                }

                player.IsTotalDisconnect = true;
                Show("链接服务器失败！".T());
            }
            finally
            {
                // Both flags reset on every exit (success, full failure, room gone or exception),
                // so progress is shown again only after a new request.
                _isReconnecting = false;
                _showProgress = false;
            }
        }

        private void Show(string message)
        {
            Log.Info(message);
            if (_showProgress)
                FlowText.Show(message);
        }
    }
}
