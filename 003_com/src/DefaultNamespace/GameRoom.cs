/*
 * Runs one game session: it loads the map scene, fetches the player's base data and the map, and
 * then keeps the player's state up to date until it is disposed. EnterGameRoomAsync is the entry
 * point: it connects the loaded scene's GameRoom to a LocalPlayer, calls RequestDataAsync, chooses
 * and fetches a map, and waits for the first render. After that, per-frame streams set up in Awake
 * turn elapsed time into Civilization and Civilization into ExpandPoint through Recalc, and
 * PullMapRegularAsync refreshes the map on a timer. All loops, subscriptions and UI windows are
 * tied to DisposeTokenSource, so Dispose tears the session down, and every setter raises
 * PropertyChanged on the main thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using log4net;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using com.syrorel.util.math;
using com.game;
using DG.Tweening;
using com.game.network;
using com.game.pixelmap;
using com.game.ui;
using com.game.config;
using static com.game.pixelmap.PixelMap;
using com.ui;

namespace DefaultNamespace
{
    public sealed class GameRoom : MonoBehaviour, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Stages that EnterGameRoomAsync reports to its progress observer, in this order, each
        /// paired with a 0..1 fraction.
        /// </summary>
        public enum LoadingProgress
        {
            LoadingScene,
            UpdatingBaseInfo,
            UpdatingMap,
        }


        public const int EXPANDPOINT_COST_OCCUPY_ENERMY_CAPITAL = 10;

        private const string GameRoomSceneName = "PixelMap";

        /// <summary>
        /// The logger is looked up on every access rather than cached in a field.
        /// </summary>
        [NotNull] private static ILog Log => LogManager.GetLogger(typeof(GameRoom));
        [NotNull] public ReconnectModel ReconnectModel { get; private set; }
        private PixelMap _PixelMap;

        /// <summary>
        /// Like the other backed properties here, the setter raises PropertyChanged on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public PixelMap PixelMap
        {
            get { return _PixelMap; }
            set
            {
                _PixelMap = value;
                OnPropertyChanged();
            }
        }

        private LocalPlayer _CurrentPlayer;

        public LocalPlayer CurrentPlayer
        {
            get { return _CurrentPlayer; }
            set
            {
                _CurrentPlayer = value;
                OnPropertyChanged();
            }
        }

        private (int x, int y)? _Capital;

        public (int x, int y)? Capital
        {
            get { return _Capital; }
            set
            {
                _Capital = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 大概可以从本地计算的。
        /// </summary>
        private bool _IsLostCapital;

        public bool IsLostCapital
        {
            get { return _IsLostCapital; }
            set
            {
                _IsLostCapital = value;
                OnPropertyChanged();
            }
        }

        private double _Civilization;

        public double Civilization
        {
            get { return _Civilization; }
            set
            {
                _Civilization = value;
                OnPropertyChanged();
            }
        }

        private int _ExpandPoint;

        public int ExpandPoint
        {
            get => _ExpandPoint;
            set
            {
                _ExpandPoint = value;
                OnPropertyChanged();
            }
        }

        public int ExpandPointPlusUI { get; set; }

        /// <summary>
        /// 用于UI的 UI不应该使用<see cref="ExpandPoint"/>这个值，而是用<see cref="ExpandPonintUI"/>这个值。
        /// <remarks>大概应该用<see cref="ExpandPointPlusUI"/>+<see cref="ExpandPoint"/>
        /// </remarks>
        /// </summary>
        public int ExpandPonintUI
        {
            // Adds the UI-only adjustment to the real points and clamps at zero, e.g. ExpandPoint
            // 2 with ExpandPointPlusUI -5 gives -3, which is shown as 0.
            get
            {
                var r = ExpandPoint + ExpandPointPlusUI;

                if (r < 0)
                {
                    r = 0;
                }

                return r;
            }
        }

        private int _ExpandTimes;

        public int ExpandTimes
        {
            get => _ExpandTimes;
            set
            {
                _ExpandTimes = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Civilization needed for one expand point, which depends on how many expansions have been
        /// made; the Recalc loop and the second Awake stream both compare Civilization against this
        /// threshold.
        /// </summary>
        public double CIVPrize2EP => getBaseDataRet.CalcCivPrizePerExpandPoint(this.ExpandTimes);
        /// <summary>
        /// Time needed to earn one Civilization point.
        /// </summary>
        public TimeSpan TimePrize2CIV => getBaseDataRet.CalcTimePrizeForCIVReward(1);
        /// <summary>
        /// Backdates from now by the time it would take to earn the current Civilization, which
        /// gives an estimate of when accumulation toward the next expand point began.
        /// </summary>
        public DateTimeOffset LastCIV2EPStamp => DateTimeOffset.UtcNow - getBaseDataRet.CalcTimePrizeForCIVReward(Civilization);
        private DateTimeOffset _lastTime2CivStamp;

        public DateTimeOffset LastTime2CIVStamp
        {
            get { return _lastTime2CivStamp; }
            // Unlike most state here, this setter raises no change notification, so the countdowns
            // derived from it are only refreshed in the UI through SetDirty.
            set { _lastTime2CivStamp = value; }
        }

        public DateTimeOffset NextTime2CIVStamp => LastTime2CIVStamp + TimePrize2CIV;
        public DateTimeOffset NextCIV2EPStamp
        {
            get
            {
                // Time needed to earn the full Civilization cost of one expand point; adding it to
                // the backdated start gives the moment the next point is due.
                var timeUinitCiv = getBaseDataRet.CalcTimePrizeForCIVReward(getBaseDataRet.CalcCivPrizePerExpandPoint(this.ExpandTimes));
                return this.LastCIV2EPStamp.Add(timeUinitCiv);
            }
        }

        public TimeSpan NextCIV2EPCountDown => NextCIV2EPStamp - DateTimeOffset.UtcNow;
        public TimeSpan NextTime2CIVCountDown => NextTime2CIVStamp - DateTimeOffset.UtcNow;

        private int _Camp;

        public int Camp
        {
            get { return _Camp; }
            set
            {
                _Camp = value;
                OnPropertyChanged();
            }
        }


        private string _NickName;

        public string NickName
        {
            get { return _NickName; }
            set
            {
                _NickName = value;
                OnPropertyChanged();
            }
        }

        private MapSummary[] _MapLst;

        public MapSummary[] MapLst
        {
            get { return _MapLst; }
            set
            {
                _MapLst = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// PullMapRegularAsync raises the underlying setting to at least 3 seconds before it uses
        /// it.
        /// </summary>
        public float PixelMapAutoUpdatePerSec => AppConst.AutoPullMapInvertSecond;

        [NotNull]
        private CancellationTokenSource DisposeTokenSource = new CancellationTokenSource();

        public GameRoom()
        {
            DisposeTokenSource.Token.Register(() =>
            {
                // Unity's overloaded bool check is false once the component has been destroyed, so
                // Destroy is only called on a live component.
                if (this)
                {
                    Destroy(this);
                }

                CurrentPlayer?.Dispose();
                PixelMap?.Dispose();
                SceneManager.UnloadSceneAsync(GameRoomSceneName);
            });
            //这个注册必须保在UnloadSceneAsync之后，因为UnloadSceneAsync
            //要求必须先释放。
            DisposeTokenSource.Token.Register(() =>
            {
                PixelMap?.Dispose();
            });

            // Dropping all handlers keeps posted main-thread notifications from reaching UI after
            // teardown.
            DisposeTokenSource.Token.Register(() => { this.PropertyChanged = null; });

            // The reconnect model is built with this room but is only told to start watching at
            // the end of EnterGameRoomAsync.
            this.ReconnectModel = new ReconnectModel(this);
        }

        void Awake()
        {
            // Only one GameRoom may exist; a second instance removes its own component and skips
            // all setup, so none of the streams or loops below start for it.
            var gameRoom = FindObjectOfType<GameRoom>();
            if ((gameRoom != null) && gameRoom != this)
            {
                Destroy(this);
                Debug.LogError("already exist");
                return;
            }

            //时间逻辑
            //1s末->1s初的逻辑，先算
            Observable.EveryUpdate()
                .Where(_ => { return NextTime2CIVCountDown <= TimeSpan.Zero; })
                .Subscribe(_ =>
                {
                    // First stream: on any frame where the one-point interval has elapsed, adds
                    // exactly one Civilization and restarts the interval from now, so several
                    // elapsed intervals in one frame still yield one point.
                    Civilization += 1;
                    LastTime2CIVStamp = DateTimeOffset.UtcNow;
                })
                .AddTo(DisposeTokenSource.Token);

            //文明->置点的逻辑在Update后运行。
            Observable.EveryUpdate()
                .Where(_ =>
                {
                    // Second stream: as soon as Civilization reaches the cost of an expand point,
                    // Recalc turns whole multiples of that cost into points and also catches up
                    // any time-based Civilization still owed.
                    return Civilization >= CIVPrize2EP;
                })
                .Subscribe(_ =>
                {
                    Log.Debug("UpdateShotcut");
                    (LastTime2CIVStamp, Civilization, ExpandPoint) = Recalc(LastTime2CIVStamp, Civilization, ExpandPoint,
                        ExpandTimes);
                })
                .AddTo(DisposeTokenSource.Token);

            //拉取地图用的UPDATE

            UniTask.Run<UniTaskVoid>(PullMapRegularAsync, true, DisposeTokenSource.Token);

            //在这里加载ui
            var uilst = new string[]
                {UIConstants.WndMain, UIConstants.WndNotice, UIConstants.WndOption, UIConstants.WndAbout};
            // The main, notice, option and about windows are loaded for the session and unloaded
            // by the same list when the token is cancelled.
            UIManager.Instance.Load(uilst);
            DisposeTokenSource.Token.Register(() => { UIManager.Instance.Unload(uilst); });
        }

        async UniTaskVoid PullMapRegularAsync()
        {
            // The loop reads Unity objects and awaits player-loop delays, so it moves to the main
            // thread first.
            await UniTask.SwitchToMainThread();
            if (PixelMapAutoUpdatePerSec < 3)
            {
                Log.Debug("PixelMapAutoUpdatePerSec is too short(less than 3).Auto reset to 3s");
                AppConst.AutoPullMapInvertSecond = 3;
            }

            // Example: an interval of 5 seconds gives a 5000 ms delay; one full interval passes
            // before the first check.
            var delay = (int) (AppConst.AutoPullMapInvertSecond * 1000);
            await UniTask.Delay(delay, true, PlayerLoopTiming.Update, DisposeTokenSource.Token);
            while (!DisposeTokenSource.Token.IsCancellationRequested)
            {
                if (CurrentPlayer != null && PixelMap != null)
                {
                    // While the client is disconnected, the room asks the reconnect model to show
                    // progress and waits; the continue restarts the loop without a delay, so a
                    // refresh can follow right after reconnecting.
                    if (!CurrentPlayer.LordClient.IsConnected)
                    {
                        this.ReconnectModel.UserRequestUItoShowProgress();
                        await UniTask.WaitUntil(() => CurrentPlayer.LordClient.IsConnected, PlayerLoopTiming.Update, DisposeTokenSource.Token);
                        continue;
                    }

                    // A map never updated counts as infinitely stale and is always refreshed; a
                    // refresh made elsewhere within the interval postpones this one.
                    var lastTime = PixelMap.LastUpdateTime ?? DateTimeOffset.MinValue;
                    var durationMs = (DateTimeOffset.UtcNow - lastTime).TotalMilliseconds;
                    if (durationMs > delay)
                    {
                        try
                        {
                            await PixelMap.RequestRefreshMapAsync(this, DisposeTokenSource.Token, false);
                        }
                        catch (Exception e)
                        {
                            //不能让他退出循环。
                            Log.Error(e);
                        }
                    }
                }

                // Cancelling DisposeTokenSource ends the loop, either at the while check or by
                // making this delay throw.
                await UniTask.Delay(delay, true, PlayerLoopTiming.Update,
                    DisposeTokenSource.Token);
            }
        }


        /// <summary>
        /// Pure catch-up step that takes and returns state instead of touching fields, so it can be
        /// applied both to server data and to live state.
        /// </summary>
        public static (DateTimeOffset lastTime2CIVStamp, double civ, int expandPoint) Recalc(
            DateTimeOffset lastTime2CIVStamp, double civ, int ep, int expandTimes)
        {
            Log.Debug("UpdateStateReasonable");
            var timePerCivTimeStamp = getBaseDataRet.CalcTimePrizeForCIVReward(1);
            // Credits one Civilization per whole interval elapsed, moving the stamp by exact
            // intervals so partial time is kept. Example: interval 10 s, stamp 25 s ago: two
            // points are added and the stamp ends 5 s ago. A difference exactly equal to the
            // interval does not count.
            while (DateTimeOffset.UtcNow - lastTime2CIVStamp > timePerCivTimeStamp)
            {
                civ++;
                lastTime2CIVStamp += timePerCivTimeStamp;
            }

            var perPointMustCiv = getBaseDataRet.CalcCivPrizePerExpandPoint(expandTimes);
            // Converts Civilization into expand points. Example: cost 3, Civilization 7 gives 2
            // points with 1 Civilization left.
            while (civ >= perPointMustCiv)
            {
                civ -= perPointMustCiv;
                ep++;
            }

            Log.Debug((lastTime2CIVStamp, civ, ep, perPointMustCiv));
            return (lastTime2CIVStamp, civ, ep);
        }

        void PrintPixMap()
        {
            PixelMap?.Print();
        }

        private void OnDestroy()
        {
            // Destroying the component also tears down the session.
            Dispose();
        }

        public void Dispose()
        {
            // Makes repeat calls return early, so the Destroy inside a cancel callback and the
            // later OnDestroy do not tear down twice.
            if (DisposeTokenSource.IsCancellationRequested)
            {
                return;
            }

            DisposeTokenSource.Cancel();
            DisposeTokenSource.Dispose();
        }

        public static async UniTask EnterGameRoomAsync(LocalPlayer localPlayer,
            [CanBeNull] IObserver<(LoadingProgress loadingProgress, float prog)> progressObserver = null,
            CancellationToken token = new CancellationToken())
        {
            await UniTask.SwitchToMainThread(token);
            // A null observer is replaced by an empty one, so the reporting calls below need no
            // null checks.
            progressObserver ??= UniRx.InternalUtil.EmptyObserver<(LoadingProgress loadingProgress, float prog)>.Instance;

            // Fails before loading anything if the client is offline; the error goes to the
            // observer and is also thrown to the caller.
            if (!localPlayer.LordClient.IsConnected)
            {
                var exception = new LostConnectingException();
                progressObserver.OnError(exception);
                throw exception;
            }

            await UniTask.SwitchToMainThread(token);
            // The room scene is added alongside the current scenes, and its progress is reported
            // once per frame until loading finishes.
            var sceneAsy = SceneManager.LoadSceneAsync(GameRoomSceneName, LoadSceneMode.Additive);
            while (!sceneAsy.isDone)
            {
                progressObserver.OnNext((LoadingProgress.LoadingScene, sceneAsy.progress));
                Log.Debug($"正在加载……{sceneAsy.progress * 100}%");
                await UniTask.Yield(token);
            }

            progressObserver.OnNext((LoadingProgress.LoadingScene, 1));
            Log.Debug("加载完成,正在更新房间");
            progressObserver.OnNext((LoadingProgress.UpdatingBaseInfo, 0));
            //这个帧可能一片空白
            var gameRoom = FindObjectOfType<GameRoom>();
            gameRoom.CurrentPlayer = localPlayer;
            await gameRoom.RequestDataAsync(token);
            progressObserver.OnNext((LoadingProgress.UpdatingBaseInfo, 1));
            progressObserver.OnNext((LoadingProgress.UpdatingMap, 0));
            Log.Debug("正在拉取地图……");
            var pixelMap = new PixelMap {Version = PixelMap.INITVERSON};
            //Pick Map
            var localmid = GamePlayerPrefs.GetLocalLastPlayedMapID(gameRoom.CurrentPlayer.UserID);
            // Map choice: the locally saved map if the server list still has it, otherwise the
            // server's last played map if listed, otherwise one taken from MapLst by
            // MathLibrary.Draw.
            if (localmid.HasValue && gameRoom.MapLst.Any(v => v.ID == localmid.Value))
            {
                pixelMap.MapID = localmid.Value;
            }
            else if (gameRoom.MapLst.Any(v => v.ID == gameRoom.CurrentPlayer.LastPlayMapID))
            {
                pixelMap.MapID = gameRoom.CurrentPlayer.LastPlayMapID;
            }
            else
            {
                pixelMap.MapID = MathLibrary.Draw(gameRoom.MapLst).element.ID;
            }

            // The chosen map is stored locally per user, so the next entry prefers it.
            GamePlayerPrefs.SetLocalLastPlayedMapID(gameRoom.CurrentPlayer.UserID, pixelMap.MapID);

            // Maps refresh sub-stages onto one UpdatingMap bar: base info takes 0..0.2, map data
            // 0.2..0.8 and the observable stage 0.8..0.9; completion reports 0.9 and 1 comes only
            // after rendering. Example: map data at 0.25 is reported as 0.35.
            var progressObj = UniRx.Observer.Create<(RefreshMapProgress progress, float percentage)>(v =>
                {
                    switch (v.progress)
                    {
                        case RefreshMapProgress.UpdatingBaseInfo:
                            float prog01 = MathLibrary.Remap(v.percentage, 0, 1, 0, 0.2f);
                            progressObserver.OnNext((LoadingProgress.UpdatingMap, prog01));
                            break;
                        case RefreshMapProgress.UpdatingMap:
                            float prog02 = MathLibrary.Remap(v.percentage, 0, 1, 0.2f, 0.8f);
                            progressObserver.OnNext((LoadingProgress.UpdatingMap, prog02));
                            break;
                        case RefreshMapProgress.UpdatingMapObservable:
                            float prog03 = MathLibrary.Remap(v.percentage, 0, 1, 0.8f, 0.9f);
                            progressObserver.OnNext((LoadingProgress.UpdatingMap, prog03));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                },
                () => { progressObserver.OnNext((LoadingProgress.UpdatingMap, 0.9f)); }
            ).AsMainThreadObserver();
            // The new map is filled in completely before it is assigned to the room.
            await pixelMap.RequestRefreshMapAsync(gameRoom, token, false, progressObj);
            //wait for the first pixel map rendering done.

            var pixelMapRenderer = FindObjectOfType<PixelMapRenderer>();
            var isDrawed = false;
            if (pixelMapRenderer == null)
            {
                Log.Warn("pixelMapRenderer missing,will skip await the pixelMap drawing.");
                isDrawed = true;
            }
            else
            {
                // Only completion of onRedrawed sets the flag, so values it emits are ignored.
                pixelMapRenderer.onRedrawed.Subscribe((_) => { }, onCompleted: () => { isDrawed = true; });
            }

            gameRoom.PixelMap = pixelMap;
            var positionAutoRecoder = FindObjectOfType<ViewPointPositionAutoRecoder>();
            if (positionAutoRecoder)
            {
                positionAutoRecoder.UpdatePositionLastSavedOrSetMiddle();
            }

            // The first render is awaited for at most 3 seconds, and the caller's token is linked
            // in as well.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            using var cancelService = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token);

            try
            {
                Log.Debug("start wait");
                await UniTask.WaitUntil(() => isDrawed, PlayerLoopTiming.Update,
                    cancelService.Token);
            }
            catch (Exception e)
            {
                // A timeout is treated as recoverable: it logs a warning, forces a redraw and
                // carries on. A cancellation that came from the caller's token is rethrown.
                if (cts.IsCancellationRequested)
                {
                    Log.Warn(e);
                    pixelMapRenderer.Redraw();
                    isDrawed = true;
                }
                else
                {
                    Log.Error(e);
                    throw;
                }
            }

            Log.Debug("end wait");
            Log.Debug("拉取地图完成");
            // Reconnect monitoring starts only once the room is fully set up.
            gameRoom.ReconnectModel.BeginWatch();
            progressObserver.OnNext((LoadingProgress.UpdatingMap, 1));
            progressObserver.OnCompleted();
            // Requests a collection of generation 0 only.
            GC.Collect(0);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            //确保用户数据都在主线程更改
            if (MainThreadDispatcher.IsInMainThread)
            {
                // Subscribers always run on the main thread: off the main thread, the notification
                // is posted to the dispatcher instead of being raised directly.
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                MainThreadDispatcher.Post(_ => PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs(propertyName)), null);
            }
        }

        /// <summary>
        /// 用于刷新整个UI界面。
        /// </summary>
        public void SetDirty()
        {
            // Raises a change for every public property, including derived ones such as the
            // countdowns and ExpandPonintUI, which have no setter and so never notify on their
            // own.
            foreach (var propertyInfo in this.GetType()
                         .GetProperties(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public))
            {
                OnPropertyChanged(propertyInfo.Name);
            }
        }

        public void ShowUI()
        {
            UIManager.Instance.Show(UIConstants.WndMain);
            // The about window opens by itself only the first time, and the persisted flag stops
            // it from opening again.
            if (!GamePlayerPrefs.HasFirstReadAbout)
            {
                UIManager.Instance.Show(UIConstants.WndAbout);
                GamePlayerPrefs.HasFirstReadAbout = true;
            }
        }

        [ContextMenu("GenerateRandomPixelMap")]
        [Obsolete("debug only")]
        public void GenerateRandomPixelMap()
        {
            // Editor context-menu helper that creates a map if none exists and fills it with debug
            // pixels at the given size.
            this.PixelMap ??= new PixelMap();
            this.PixelMap.DebugGenerateOnlyPixel(500, 400);
        }

        public void BreakConnect()
        {
            // Closing the client makes PullMapRegularAsync see a disconnected state on its next
            // pass.
            CurrentPlayer.LordClient.Close();
        }

        public void Connect()
        {
            this.ReconnectModel.UserRequestUItoShowProgress();
        }

        /// <summary>
        /// One timeout budget, in seconds, covers both a possible reconnect and the request.
        /// Example: 10 s with a 4 s reconnect leaves 6 s for the request, and if that takes 6.5 s
        /// the budget goes negative and a TimeoutException is thrown after the response arrives.
        /// </summary>
        public async UniTask RequestDataAsync(CancellationToken token = new CancellationToken(), float timeoutS = 10)
        {
            await UniTask.SwitchToMainThread(token);
            // 发送数据 初始化主界面
            var player = this.CurrentPlayer;
            var lordClient = player.LordClient;
            if (!lordClient.IsConnected)
            {
                Log.Warn("lordClient has already disconnect.Reconnecting..");
                // Real time is measured so that time spent paused or scaled still counts against
                // the budget.
                float startTime = Time.realtimeSinceStartup;
                await lordClient.ConnectAsync(token, timeoutS);

                timeoutS -= Time.realtimeSinceStartup - startTime;
                if (timeoutS <= 0)
                    throw new TimeoutException($"time out in {timeoutS}s");
            }

            float requestStartTime = Time.realtimeSinceStartup;
            var response = await lordClient.RequestAsync<getBaseData, getBaseDataRet>(new getBaseData(), token,
                timeoutS);
            timeoutS -= Time.realtimeSinceStartup - requestStartTime;
            if (timeoutS <= 0)
            {
                throw new TimeoutException($"time out in {timeoutS}s");
            }

            // ExpandTimes must be assigned before the Recalc below, because Recalc reads it to get
            // the expand-point cost; Recalc then adds the Civilization earned since the server's
            // stamp and converts it into points.
            player.LastPlayMapID = response.LastMapid;
            this.MapLst = response.Maplist.Select(v => new MapSummary(v)).ToArray();
            this.Camp = response.Camp;
            this.NickName = response.Nickname;
            this.ExpandTimes = response.Expandtimes;
            //UI
            (LastTime2CIVStamp, Civilization, ExpandPoint) = Recalc(response.LastTime2CIVStamp, response.Civilization,
                response.ExpandPoint, ExpandTimes);
        }
    }
}
