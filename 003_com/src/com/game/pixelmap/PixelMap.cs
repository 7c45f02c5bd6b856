/*
 * Holds the client-side copy of one map's pixel grid. It keeps a colour and an optional owner id
 * per cell in two coordinate maps of the same shape, plus a list of capital cells.
 * RequestRefreshMapAsync must run first: it builds or resizes the grids from the room's map
 * summary and applies point runs fetched from the server. RequestUserrOccupyPixelAsync checks an
 * occupy action locally, sends it, and writes the cell straight into the grids. Both methods,
 * SetDirty and the debug generator push PixelChangedEv events through one subject. Dispose cancels
 * a shared token, which stops any running request and completes that subject.
 */
using System;
using System.Buffers;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading;
using Collections.Pooled;
using Cysharp.Threading.Tasks;
using DefaultNamespace;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using com.game.config;
using com.game.i18n;
using com.syrorel.util;
using com.syrorel.util.math;
using CoordinateMapSpace;
using log4net;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Threading.Tasks;

namespace com.game.pixelmap
{
    public sealed class PixelMap : INotifyPropertyChanged, IDisposable, IEnumerable<PixelMap.PixelInfoEntry>
    {
        /// <summary>
        /// Cells that a refresh marked as a capital. Refresh keeps each cell in the list at most
        /// once by removing it before it may be added again. IsCapital searches this list linearly.
        /// </summary>
        public readonly PooledList<(int x, int y)> CapitalsIndexes = new PooledList<(int x, int y)>();

        #region Property

        /// <summary>
        /// Version sent with getMap. An occupy resets Version to this value when
        /// RefreshAllAfterOccupy is set.
        /// </summary>
        public const int INITVERSON = 0;
        private int _MapID;
        private int _Version;
        private string _NickName;

        private MapSummary _Summary;
        /// <summary>
        /// Stays true until a refresh finishes, whichever of its three completing paths it takes.
        /// </summary>
        private bool _dataHaveNotFirstUpdated = true;
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The setters below raise this on every assignment, even when the value is unchanged,
            // so callers check first to avoid extra notifications.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public bool AllowOccupyEnclave => AppConst.AllowOccupyEnclave;
        public bool RefreshAllAfterOccupy => AppConst.RefreshAllWhenOccupy;

        public const float RecheckTimeAfterOccupy = 1f;

        public DateTimeOffset? LastUpdateTime { get; private set; }

        /// <summary>
        /// Stays null until the first RequestRefreshMapAsync. Until then Col, Row, the indexer and
        /// enumeration all throw NullReferenceException.
        /// </summary>
        public CoordinateMap<Color> Colors { get; private set; }
        /// <summary>
        /// Owner id per cell, with the same bounds as Colors. A null entry means the last refresh
        /// gave the cell the None flag.
        /// </summary>
        public CoordinateMap<int?> UIDs { get; private set; }
        public bool DataHaveNotFirstUpdated
        {
            get => _dataHaveNotFirstUpdated;
            set
            {
                _dataHaveNotFirstUpdated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Width and height of the grid. Xmin and Ymin can be non-zero, so these are counts, not
        /// maximum coordinates.
        /// </summary>
        public int Col => Colors.Width;
        public int Row => Colors.Height;

        public int MapID
        {
            get => _MapID;
            set
            {
                _MapID = value;
                OnPropertyChanged();
            }
        }

        public int Version
        {
            get => _Version;
            set
            {
                _Version = value;
                OnPropertyChanged();
            }
        }

        public string NickName
        {
            get => _NickName;
            set
            {
                _NickName = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Fill colour for cells that no point run has set since the grid was created or redefined.
        /// </summary>
        public static readonly Color DefaultColor = Color.white;

        private static ILog Log = LogManager.GetLogger(nameof(PixelMap));

        [NotNull] private readonly Subject<PixelChangedEv> _onPixelChangedObservable = new Subject<PixelChangedEv>();

        public MapSummary Summary
        {
            get => _Summary;
            private set
            {
                _Summary = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// DisposalTokenSource is declared lower down, but field initializers run before this body,
        /// so its token already exists here. Disposal will complete and then dispose the pixel
        /// subject.
        /// </summary>
        public PixelMap()
        {
            DisposalTokenSource.Token.Register(() =>
            {
                _onPixelChangedObservable.OnCompleted();
                _onPixelChangedObservable.Dispose();
            });
            onDisposingObservable = DisposalTokenSource.Token.AsTokenWeakObservable();
        }


        public PixelInfoEntry this[int x, int y] => GetPixelInfo(x, y);

        /// <summary>
        /// Ranges are half-open, so a 10-wide map with Xmin = -5 accepts x from -5 to 4. The entry
        /// holds no copied data; it reads the grids each time it is accessed.
        /// </summary>
        public PixelInfoEntry GetPixelInfo(int x, int y)
        {
            if (IsOutOfRange(x, y))
                throw new ArgumentOutOfRangeException(string.Format(
                    "xy({0},{1}),it should be  x∈[{2},{3}) y∈[{4},{5})", x, y,
                    this.Colors.Xmin, this.Colors.Xmin + this.Colors.Width,
                    this.Colors.Ymin, this.Colors.Ymin + this.Colors.Height));
            return new PixelInfoEntry(this, x, y);
        }

        public bool IsOutOfRange(int x, int y)
        {
            return this.Colors.IsOutOfRange(x, y);
        }

        /// <summary>
        /// North is +y and South is -y. The shifted coordinate is always returned, even off the
        /// map, together with a flag that tells whether it is in range.
        /// </summary>
        public (bool isOutOfRange, int x, int y) GetNeighbour(Direction direction, int x, int y)
        {
            switch (direction)
            {
                case Direction.North:
                    ++y;
                    break;
                case Direction.East:
                    ++x;
                    break;
                case Direction.South:
                    --y;
                    break;
                case Direction.West:
                    --x;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }

            return (this.IsOutOfRange(x, y), x, y);
        }

        /// <summary>
        /// Emits a whole-map event with IsResize true. The index sequence is lazy, so subscribers
        /// enumerate the bounds as they are at that moment. The event is disposed (marked out of
        /// date) right after OnNext returns.
        /// </summary>
        public void SetDirty()
        {
            using (PixelChangedEv e = new PixelChangedEv(true, this, this.GetIndexs()))
                this._onPixelChangedObservable.OnNext(e);
        }

        /// <summary>
        /// Column-major order: every y for the first x, then the next x. GetEnumerator uses the
        /// same order.
        /// </summary>
        public IEnumerable<(int x, int y)> GetIndexs()
        {
            for (int x = Colors.Xmin; x < Colors.Xmin + Colors.Width; x++)
            for (int y = Colors.Ymin; y < Colors.Ymin + Colors.Height; y++)
                yield return (x, y);
        }

        /// <summary>
        /// Progress stages, in the order RequestRefreshMapAsync reports them. The float that goes
        /// with each runs from 0 to 1.
        /// </summary>
        public enum RefreshMapProgress
        {
            UpdatingBaseInfo,
            UpdatingMap,
            UpdatingMapObservable,
        }

        /// <summary>
        /// The caller-info parameters only feed the debug log line. When updateRoomFirst is set,
        /// room data is fetched first so MapLst is current.
        /// </summary>
        public async UniTask RequestRefreshMapAsync(GameRoom gameRoom, CancellationToken token = default(CancellationToken)
            , bool updateRoomFirst = false, IObserver<(RefreshMapProgress progress, float percent)> progressob = null
            , [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0
        )
        {
            Log.Debug(nameof(RequestRefreshMapAsync) +
                      $"({memberName} {sourceFilePath}:{sourceLineNumber})");
            // Later steps read UnityEngine Time and raise events for UI listeners, so execution
            // moves to the main thread before any of it.
            await UniTask.SwitchToMainThread(token);
            token.ThrowIfCancellationRequested();
            DisposalTokenSource.Token.ThrowIfCancellationRequested();
            using CancellationTokenSource cts =
                CancellationTokenSource.CreateLinkedTokenSource(this.DisposalTokenSource.Token, token);
            {
                // From here the token cancels either when the caller cancels or when this map is
                // disposed. The empty observer lets the code below report progress without null
                // checks.
                token = cts.Token;
                if (progressob == null)
                    progressob = UniRx.InternalUtil.EmptyObserver<(RefreshMapProgress progress, float percent)>.Instance;
                progressob.OnNext((RefreshMapProgress.UpdatingBaseInfo, 0f));
                // Set before any network call, so it records when the attempt started even if the
                // attempt later throws.
                this.LastUpdateTime = DateTimeOffset.UtcNow;
                if (updateRoomFirst)
                    await gameRoom.RequestDataAsync(token);
                progressob.OnNext((RefreshMapProgress.UpdatingBaseInfo, 1f));
                float progress = 0f;
                progressob.OnNext((RefreshMapProgress.UpdatingMap, progress));
                // First throws InvalidOperationException when the room lists no summary with this
                // MapID.
                MapSummary mapSummary = gameRoom.MapLst.First(v => v.ID == this.MapID);
                if (mapSummary.Height < 1 || mapSummary.Width < 1)
                {
                    Log.Error("MapSummary from gameRoom not in design;Summary=" +
                              mapSummary.ToDebugString());
                    throw new Exception("MapSummary from gameRoom not in design;");
                }

                Log.Debug(mapSummary.ToDebugString());
                // Colors == null is tested first, so Summary is not read on the first call. Any
                // change to the origin (GX, GY) or the size counts as a resize.
                bool mapResize = Colors == null || mapSummary.Width != Summary.Width ||
                                 mapSummary.Height != Summary.Height || mapSummary.GX != Summary.GX ||
                                 mapSummary.GY != Summary.GY;
                if (mapResize)
                {
                    // On first use both grids are created. Afterwards they are redefined in place,
                    // so existing subscribers and entries keep the same map objects.
                    if (Colors == null)
                    {
                        Colors = new CoordinateMap<Color>();
                        Colors.Init(mapSummary.GX, mapSummary.GY, mapSummary.Width, mapSummary.Height, 0, 0,
                            DefaultColor);
                        UIDs = new CoordinateMap<int?>();
                        UIDs.Init(mapSummary.GX, mapSummary.GY, mapSummary.Width, mapSummary.Height, 0, 0, null);
                    }
                    else
                    {
                        Colors.ReDefine(mapSummary.GX, mapSummary.GY, mapSummary.Width, mapSummary.Height, 0, 0,
                            DefaultColor);
                        UIDs.ReDefine(mapSummary.GX, mapSummary.GY, mapSummary.Width, mapSummary.Height, 0, 0, null);
                    }
                }

                progress += 0.1f;
                progressob.OnNext((RefreshMapProgress.UpdatingMap, progress));
                // Yields one frame so the 0.1 progress report can be drawn before the request goes
                // out.
                await UniTask.Yield(token);


                var getMapRet = await gameRoom.CurrentPlayer.LordClient.RequestAsync<getMap, getMapRet>(
                    new getMap() { Mid = MapID, Ver = Version }, token);
                // A server version lower than the local one is treated as meaning there is nothing
                // newer. Summary, Version and NickName stay as they were on this path.
                if (getMapRet.Ver < Version)
                {
                    Log.Debug($"[Version:{Version}]it is already newest version.");
                    progressob.OnNext((RefreshMapProgress.UpdatingMap, 1f));
                    progressob.OnCompleted();
                    if (DataHaveNotFirstUpdated)
                        DataHaveNotFirstUpdated = false;
                    return;
                }


                // Parsing progress fills the band from 0.1 (after the resize step) to 0.98. For
                // example, 50 of 200 processed colours gives proc 0.25, which is mapped into that
                // band.
                float beforeProgress = progress;
                float afterProgress = 0.98f;
                int pointCounts = 0;
                foreach (points points in getMapRet.Point)
                    pointCounts += points.Color.Count;
                int processed = 0;
                var indexes = new List<(int x, int y)>();
                if (getMapRet.Point != null && getMapRet.Point.Count > 0)
                {
                    // Only logs a mismatch; it does not stop the refresh. Cells outside the
                    // summary's area are skipped below, so the summary decides the map size.
                    // Offsets are one-based, hence the -1.
                    if (AppConst.CheckIfMapDataIsOutofRange)
                    {
                        (int x, int y)[] array = getMapRet.Point
                            .Select(v => Enumerable.Range(v.Offset - 1, v.Color.Count)
                                .Select(index => MapSummary.GIndexToXY(index)))
                            .SelectMany().ToArray();
                        int minx = array.Min(tuple => tuple.x);
                        int miny = array.Min(tuple => tuple.y);
                        int maxx = array.Max(tuple => tuple.x);
                        int maxy = array.Max(tuple => tuple.y);
                        if (minx < mapSummary.GX || miny < mapSummary.GY || maxx > mapSummary.GX + mapSummary.Width - 1 ||
                            maxy > mapSummary.GY + mapSummary.Height - 1)
                        {
                            Log.Error(
                                $"mapSummary与getMapRet数据不同步。地图尺寸按mapSummary为准.getMapRet点落在范围({minx},{miny})~({maxx},{maxy}),而Summary是{mapSummary.ToDebugString()}");
                        }
                    }

                    Log.Debug(Colors.ToDebugString());

                    // startTime drives frame yields and lastTime throttles progress reports. They
                    // are reset separately because the two intervals come from different settings.
                    float startTime = Time.realtimeSinceStartup;
                    float yieldTimespan = AppConst.ParserMapYieldTimespan;
                    float lastTime = Time.realtimeSinceStartup;
                    // Each run covers consecutive global indexes starting at Offset - 1, one per
                    // colour. Once more than ParserMapYieldTimespan seconds of real time pass, the
                    // loop yields a frame so a large map does not freeze rendering.
                    foreach (points point in getMapRet.Point)
                    for (int i = 0; i < point.Color.Count; i++)
                    {
                        if ((Time.realtimeSinceStartup - startTime) > yieldTimespan)
                        {
                            await UniTask.Yield(token);
                            startTime = Time.realtimeSinceStartup;
                        }

                        var color = AppConst.ColorNumberToColor(point.Color[i]);
                        int? uid = null;
                        bool isTookAsCapital = false;
                        // None leaves the cell unowned. Normal and Capital assign the current
                        // player. Capital marks only the first colour of the run (i == 0) as the
                        // capital. Any other flag value throws.
                        switch (point.Flag_EnumFormat)
                        {
                            case points.FlagEnum.None:
                                break;
                            case points.FlagEnum.Normal:
                                uid = gameRoom.CurrentPlayer.UserID;
                                break;
                            case points.FlagEnum.Capital:
                                uid = gameRoom.CurrentPlayer.UserID;
                                isTookAsCapital = i == 0;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        (int x, int y) xy = MapSummary.GIndexToXY(point.Offset - 1 + i);
                        // gameRoom.Capital is set even when the cell turns out to be off the grid.
                        if (isTookAsCapital)
                            gameRoom.Capital = xy;

                        // Cells outside the grid are dropped and left out of indexes, but they
                        // still count toward processed, so progress still reaches the full ratio.
                        if (!Colors.IsOutOfRange(xy.x, xy.y))
                        {
                            Colors[xy.x, xy.y] = color;
                            UIDs[xy.x, xy.y] = uid;
                            // Removing first means a cell rewritten without the capital flag loses
                            // capital status, and a capital cell is never listed twice.
                            CapitalsIndexes.Remove(xy);
                            if (isTookAsCapital)
                                CapitalsIndexes.Add(xy);
                            indexes.Add(xy);
                        }

                        processed++;
                        // Progress is reported at most once per ParserMapObTimespan, so observers
                        // are not flooded with one call per point.
                        if ((Time.realtimeSinceStartup - lastTime) > AppConst.ParserMapObTimespan)
                        {
                            float proc = (processed * 1f / pointCounts);
                            progress = MathLibrary.Remap(proc, 0f, 1f, beforeProgress, afterProgress);
                            progressob.OnNext((RefreshMapProgress.UpdatingMap, progress));
                            lastTime = Time.realtimeSinceStartup;
                        }
                    }
                }
                else
                {
                    // An empty point list still brings in the new summary, version and name, but
                    // no pixel event is raised and the grids keep their current contents.
                    Log.Debug("it is no points different or this map is empty.");
                    (Summary, Version, NickName) = (mapSummary, getMapRet.Ver, mapSummary.Name);
                    if (DataHaveNotFirstUpdated)
                        DataHaveNotFirstUpdated = false;
                    progressob.OnNext((RefreshMapProgress.UpdatingMap, 1f));
                    progressob.OnCompleted();
                    return;
                }

                // Summary is replaced only on resize, so NickName is taken from the summary stored
                // here. Each property is assigned only when it changed, to avoid redundant
                // PropertyChanged events.
                if (mapResize)
                    Summary = mapSummary;
                if (Version != getMapRet.Ver)
                    Version = getMapRet.Ver;
                if (NickName != Summary.Name)
                    NickName = Summary.Name;
                if (DataHaveNotFirstUpdated)
                    DataHaveNotFirstUpdated = false;
                progressob.OnNext((RefreshMapProgress.UpdatingMap, 1f));
                progressob.OnNext((RefreshMapProgress.UpdatingMapObservable, 0));
                if (indexes.Count != 0)
                {
                    using PixelChangedEv e = new PixelChangedEv(mapResize, this, indexes);
                    // IsResize tells subscribers whether to rebuild for new bounds or just repaint
                    // the listed cells. The event is disposed once OnNext returns, so subscribers
                    // must read it during the callback.
                    _onPixelChangedObservable.OnNext(e);
                }

                progressob.OnNext((RefreshMapProgress.UpdatingMapObservable, 1));
                progressob.OnCompleted();
            }
        }

        /// <summary>
        /// Without a connection the method only asks the reconnect UI to show progress and returns
        /// without throwing. Every other refusal throws an Exception.
        /// </summary>
        public async UniTask RequestUserrOccupyPixelAsync(GameRoom gameRoom, int x, int y, int colornum,
            CancellationToken token = new CancellationToken(), bool recheckGameroom = false)

        {
            Log.Debug("RequestUserrOccupyPixelAsync");
            await UniTask.SwitchToMainThread(token);
            if (!gameRoom.CurrentPlayer.LordClient.IsConnected)
            {
                gameRoom.ReconnectModel.UserRequestUItoShowProgress();
                return;
            }

            using CancellationTokenSource cts =
                CancellationTokenSource.CreateLinkedTokenSource(this.DisposalTokenSource.Token, token);
            {
                // Linked the same way as in the refresh, so disposing the map cancels the recheck
                // await and the delayed refresh below.
                token = cts.Token;
                token.ThrowIfCancellationRequested();

                if (IsOutOfRange(x, y))
                {
                    throw new Exception("you can't occupy pixel out side the map.");
                }

                var pixel = this[x, y];
                // Choosing the colour the cell already has is refused.
                if (pixel.Color == AppConst.ColorNumberToColor(colornum))
                {
                    throw new Exception("SameColor will ignore");
                }

                // Snapshot taken before any recheck, so the error messages report the pre-refresh
                // value.
                var ep = gameRoom.ExpandPonintUI;

                bool NotEnoughPointForCapital() => false;
                bool NotEnoughExpandPoint() => gameRoom.ExpandPonintUI <= 0;

                //不能占领不与自己飞地相连的地
                if (!AllowOccupyEnclave &&
                    this.UIDs.Any(v => v.Value == gameRoom.CurrentPlayer.UserID) &&
                    !pixel.GetNeighbours().Any(kvp => kvp.Value.HasValue &&
                                                      kvp.Value.Value.UserID == (gameRoom.CurrentPlayer.UserID)))
                {
                    // The rule applies only when enclaves are disallowed and the player already
                    // owns at least one cell. A player's first cell can go anywhere. After that,
                    // one of the four neighbours must be owned by the player. The ownership check
                    // scans the whole UIDs grid.
                    throw new Exception("you can't occupy a pixel not connect your territory.");
                }

                var isTookAsCapital = false;
                if (isTookAsCapital && this.CapitalsIndexes.Contains((x, y)))
                {
                    throw new Exception("you can't occupy a pix as capital on other capital pix.");
                }

                if (NotEnoughPointForCapital())
                {
                    // With recheckGameroom set, room data is refreshed once and the condition
                    // tested again before failing. Without it, the first failed test is final.
                    if (recheckGameroom)
                        await gameRoom.RequestDataAsync(token);
                    if (!recheckGameroom || NotEnoughPointForCapital())
                    {
                        FlowText.Show(I18N.Instance["扩张点不足"]);
                        throw new Exception($"not enough ExpandPoint,need {10},but own {ep}");
                    }
                }

                if (NotEnoughExpandPoint())
                {
                    if (recheckGameroom)
                        await gameRoom.RequestDataAsync(token);
                    if (!recheckGameroom || NotEnoughExpandPoint())
                    {
                        FlowText.Show(I18N.Instance["扩张点不足"]);
                        throw new Exception($"not enough ExpandPoint,need {1},but own {ep}");
                    }
                }

                // Offset is the one-based global index, the inverse of the Offset - 1 used when
                // parsing runs during a refresh.
                tookPoint tookPoint = new tookPoint
                {
                    Capital_EnumFormat = isTookAsCapital ? tookPoint.CapitalEnum.IsCapital : tookPoint.CapitalEnum.Normal,
                    Mid = this.MapID,
                    Point = new points()
                    {
                        Color = { colornum },
                        Flag_EnumFormat = isTookAsCapital ? points.FlagEnum.Capital : points.FlagEnum.Normal,
                        Offset = MapSummary.XYToGIndex(x, y) + 1
                    }
                };
                Log.Info("tookPoint=" + tookPoint);
                // The request is sent without awaiting a reply. The room's counters are then
                // advanced from a locally built tookPointRet: one more expansion, one fewer expand
                // point, and the version unchanged.
                gameRoom.CurrentPlayer.LordClient.Request(tookPoint);
                tookPointRet tookPointRet = new tookPointRet
                {
                    Civilization = (int)gameRoom.Civilization,
                    Expandtimes = gameRoom.ExpandTimes + 1
                };
                tookPointRet.Transtime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                tookPointRet.Ver = this.Version;
                tookPointRet.ExpandPoint = gameRoom.ExpandPoint - 1;
                Log.Info("simulation tookPointRet=" + tookPointRet);
                gameRoom.ExpandTimes = tookPointRet.Expandtimes;
                gameRoom.ExpandPointPlusUI = 0;
                // Recalc gets the incremented expansion count and derives the timestamp,
                // civilization and expand points the room stores.
                Log.Debug(tookPointRet.ExpandPoint);
                (gameRoom.LastTime2CIVStamp, gameRoom.Civilization, gameRoom.ExpandPoint) = GameRoom.Recalc(
                    tookPointRet.LastTime2CIVStamp,
                    tookPointRet.Civilization,
                    tookPointRet.ExpandPoint,
                    gameRoom.ExpandTimes
                );
                this.Version = tookPointRet.Ver;
                Colors[x, y] = AppConst.ColorNumberToColor(colornum);
                UIDs[x, y] = gameRoom.CurrentPlayer.UserID;
                // The cell is written straight away and reported as a one-cell, non-resize change,
                // before any server refresh.
                using (PixelChangedEv e = new PixelChangedEv(false, this, new (int x, int y)[] { (x, y) }))
                    this._onPixelChangedObservable.OnNext(e);

                if (this.RefreshAllAfterOccupy)
                {
                    // With Version reset to INITVERSON, the next getMap is sent with version 0.
                    // After a 3000 ms delay the map is refreshed, then SetDirty tells subscribers
                    // to repaint every cell.
                    this.Version = INITVERSON;
                    await UniTask.Delay(3000, false, PlayerLoopTiming.Update, token);
                    await this.RequestRefreshMapAsync(gameRoom, token);
                    this.SetDirty();
                    Log.Debug("refresh done");
                }
            }
        }

        #region 辅助

        /// <summary>
        /// Conditional: calls to this are compiled out unless DEBUG is defined. Builds a map with
        /// its origin at (0,0), random opaque colours and no owners, then raises a whole-map event.
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugGenerateOnlyPixel(int col, int row)
        {
            this.Summary = new MapSummary()
            {
                Height = row,
                Width = col,
                U = -2,
                V = -3
            };
            this.Colors = new CoordinateMap<Color>();
            this.Colors.Init(0, 0, col, row, 0, 0, PixelMap.DefaultColor);
            this.UIDs = new CoordinateMap<int?>();
            this.UIDs.Init(0, 0, col, row, 0, 0, default);
            // Entries are set in parallel, one per cell, through the entry's Value setter.
            Parallel.ForEach(this.Colors,
                entry => entry.Value = SynchronizeRandomUtil.ColorHSV(0, 1, 0, 1, 0, 1, 1, 1));
            DataHaveNotFirstUpdated = false;
            SetDirty();
        }

        [Conditional("DEBUG")]
        public void Print()
        {
            if (this.Colors == null)
            {
                Log.Info("null");
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            // Logs at most the first 100 cells, in column-major enumeration order.
            foreach (PixelInfoEntry Entry in this.Take(100))
            {
                var x = Entry.X;
                var y = Entry.Y;
                var color = Entry.Color;
                var uid = Entry.UserID;
                sb.Append(string.Format("※({0},{1}){2}{3}", x, y, uid?.ToString() ?? "null",
                    color.ToColor32().ToHexColorString(true, false)));
            }

            Log.Info(sb.ToString());
        }

        #endregion


        /// <summary>
        /// Lightweight view of one cell, holding only the map and its coordinates. Every property
        /// reads the live grids, so a stored entry reflects later changes. The coordinates are not
        /// rechecked after construction.
        /// </summary>
        public readonly struct PixelInfoEntry
        {
            [JsonIgnore] [NotNull] public readonly PixelMap PixelMap;
            public readonly int X;
            public readonly int Y;

            public PixelInfoEntry([NotNull] PixelMap pixelMap, int x, int y)
            {
                this.PixelMap = pixelMap;
                this.X = x;
                this.Y = y;
            }

            public int? UserID => this.PixelMap.UIDs[X, Y];

            public Color Color => this.PixelMap.Colors[X, Y];
            public bool IsCapital => this.PixelMap.CapitalsIndexes.IndexOf((this.X, this.Y)) >= 0;

            /// <summary>
            /// Returns null when the neighbour falls off the map, so edge cells have fewer than
            /// four real neighbours.
            /// </summary>
            public PixelInfoEntry? GetNeighbour(Direction direction)
            {
                var (isOutOfRange, x, y) = this.PixelMap.GetNeighbour(direction, this.X, this.Y);
                return isOutOfRange ? null : new PixelInfoEntry(PixelMap, x, y);
            }

            public ImmutableDictionary<Direction, PixelInfoEntry?> GetNeighbours()
            {
                var buf = new ArraySegment<KeyValuePair<Direction, PixelInfoEntry?>>(
                    ArrayPool<KeyValuePair<Direction, PixelInfoEntry?>>.Shared.Rent(4), 0, 4);
                // Rent may hand back a longer array, so the segment limits it to the four entries.
                // CreateRange copies them, which is why the array can go back to the pool before
                // the dictionary is returned. All four directions are always keys, with null for
                // off-map sides.
                Span<KeyValuePair<Direction, PixelInfoEntry?>> span = buf.AsSpan();
                span[0] = new KeyValuePair<Direction, PixelInfoEntry?>(Direction.North, GetNeighbour(Direction.North));
                span[1] = new KeyValuePair<Direction, PixelInfoEntry?>(Direction.East, GetNeighbour(Direction.East));
                span[2] = new KeyValuePair<Direction, PixelInfoEntry?>(Direction.South, GetNeighbour(Direction.South));
                span[3] = new KeyValuePair<Direction, PixelInfoEntry?>(Direction.West, GetNeighbour(Direction.West));
                var collection = ImmutableDictionary.CreateRange(buf);
                ArrayPool<KeyValuePair<Direction, PixelInfoEntry?>>.Shared.Return(buf.Array);
                return collection;
            }

            public PixelInfoEntry? this[Direction direction] => GetNeighbour(direction);


            public string ToSingleLineDebugString(bool includeUserID = false, bool includeIsCaptial = false)
            {
                // Colour is written as hex. User id and capital status are appended only when
                // requested.
                string s = "※XY:" + $"({this.X},{this.Y})" + "※Color:" +
                           this.Color.ToColor32().ToHexColorString(true, true);
                if (includeUserID)
                    s += "※UserID:" + this.UserID.ToString();
                if (includeIsCaptial)
                    s += "※IsCapital:" + (this.IsCapital ? "√" : "×");
                return s;
            }
        }

        /// <summary>
        /// Payload of onPixelChangedObservable. Map and ChangedIndex hold references, not copies,
        /// so the cells must be read while handling the event.
        /// </summary>
        public class PixelChangedEv : IDisposable
        {
            public readonly bool IsResize;

            [JsonIgnore] public readonly PixelMap Map;

            [JsonIgnore] public readonly IEnumerable<(int, int)> ChangedIndex;


            public bool IsOutOfDate { get; private set; } = false;

            public PixelChangedEv(bool isResize, PixelMap map, IEnumerable<(int, int)> changedIndex)
            {
                this.IsResize = isResize;
                this.Map = map;
                this.ChangedIndex = changedIndex;
            }

            /// <summary>
            /// Built lazily, so the entries read the grids as they are when enumerated.
            /// </summary>
            public IEnumerable<PixelMap.PixelInfoEntry> PixelChanged =>
                this.ChangedIndex.Select(v => new PixelInfoEntry(Map, v.Item1, v.Item2));

            /// <summary>
            /// Only sets the IsOutOfDate flag, so code that kept the event can tell it has expired.
            /// Nothing is released.
            /// </summary>
            public void Dispose()
            {
                IsOutOfDate = true;
            }
        }

        public IEnumerator<PixelInfoEntry> GetEnumerator()
        {
            for (int x = this.Colors.Xmin; x < this.Colors.Xmin + this.Colors.Width; ++x)
            for (int y = this.Colors.Ymin; y < this.Colors.Ymin + this.Colors.Height; ++y)
                yield return new PixelInfoEntry(this, x, y);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// A cancelled token marks that disposal already happened, which turns repeat calls into
        /// no-ops. Cancelling runs the callback registered in the constructor, which completes the
        /// subject before it is disposed.
        /// </summary>
        public void Dispose()
        {
            if (this.DisposalTokenSource.IsCancellationRequested)
                return;
            this.DisposalTokenSource.Cancel();
            this.DisposalTokenSource.Dispose();
            this.Colors?.Dispose();
            this.UIDs?.Dispose();
            this.CapitalsIndexes?.Dispose();
            this._onPixelChangedObservable.Dispose();
        }


        /// <summary>
        /// Shared by both request methods through linked tokens. It also serves as the disposed
        /// flag.
        /// </summary>
        [NotNull] [HideInInspector]
        private readonly CancellationTokenSource DisposalTokenSource = new CancellationTokenSource();
        [HideInInspector]
        public readonly IObservable<Unit> onDisposingObservable;
        [HideInInspector]
        public IObservable<PixelChangedEv> onPixelChangedObservable {
            get {
                return this._onPixelChangedObservable;
            }
        }
        /// <summary>
        /// Converts world coordinates to zero-based grid offsets. With Xmin = -5 and Ymin = 3, (x,
        /// y) = (-2, 4) becomes (3, 1). UV2XY below reverses this.
        /// </summary>
        public (int u, int v) XY2UV(int x, int y)
        {
            return (x - this.Colors.Xmin, y - this.Colors.Ymin);
        }

        public (int x, int y) UV2XY(int u, int v)
        {
            return (u + this.Colors.Xmin, v + this.Colors.Ymin);
        }

        /// <summary>
        /// Col and Row throw before the first refresh creates Colors, so each is caught and shown
        /// as "null" to keep the debug string usable.
        /// </summary>
        public string ToSummaryDebugString()
        {
            string col;
            try
            {
                col = this.Col.ToString();
            }
            catch
            {
                col = "null";
            }

            string row;
            try
            {
                row = this.Row.ToString();
            }
            catch
            {
                row = "null";
            }

            return "[Col]" + col + "\n[Row]" + row + "\n" +
                   $"[{nameof(MapID)}]{this.MapID}" + "\n" +
                   $"[{nameof(Version)}]{this.Version}"
                   + "\n[NickName]" + this.NickName + "\n[Summary]" + this.Summary.ToDebugString();
        }
    }
}
