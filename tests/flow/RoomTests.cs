/*
 * End-to-end room flow against the in-process game server. It covers which map the room opens and
 * draws, how a paint tap is accepted or refused, how paint made by another client is pulled, and
 * how the room reconnects or gives up when the connection is lost. Each test sets server state
 * under Server.Gate before, or while, booting the client, then waits with Until for the screen,
 * the server cells or the logs to match.
 */
using System;
using System.Linq;
using com.game;
using com.game.config;
using com.game.i18n;
using com.game.pixelmap;
using GameServer;
using UnityEngine;
using Xunit;
using static tests.flow.World;

namespace tests.flow
{
    public class RoomTests
    {
        /// <summary>
        /// Screen x of colour button 4; every paint tap here picks colour 4 by tapping at (ColorX,
        /// 40).
        /// </summary>
        static readonly float ColorX = example.Assets.ColorButtonX(4);
        const float MidX = 640, MidY = 360;

        [Theory]
        [InlineData(3, 2, 3)]
        [InlineData(0, 2, 2)]
        [InlineData(0, 9, 0)]
        public void EnteringTheRoomDrawsThePickedMap(int savedMap, int serverLastMap, int picked)
        {
            using var world = new World(boot: false);
            AppConst.ForceUser = "p";
            // For each map, the index of the cell at the centre of its U and V range; it is where
            // the test paints the map's marker.
            var cells = world.Server.Maps.ToDictionary(m => m.Id, m => MapSummary.UVToIndex((m.U0 + m.U1) / 2, (m.V0 + m.V1) / 2, false));
            lock (world.Server.Gate)
            {
                world.Server.Users["p"] = new User
                {
                    Name = "p", Uid = 1, Camp = 1, LastMapId = serverLastMap, LastTime2CIVStamp = DateTimeOffset.UtcNow
                };
                // Each map's centre cell gets colour 4 + its id at version 2, so the drawn colour
                // shows which map was loaded.
                foreach (var m in world.Server.Maps)
                    (m.Cells[cells[m.Id]], m.Version) = (new Cell { Color = 4 + m.Id, Owner = 2, Ver = 2 }, 2);
            }
            if (savedMap > 0)
            {
                // a first run plays on the server's last map; the next start keeps it whatever the server says
                lock (world.Server.Gate) world.Server.Users["p"].LastMapId = savedMap;
                Boot();
                // The first boot opens savedMap. The server value is then set back to
                // serverLastMap before the second boot, and that boot must still open savedMap.
                Assert.Equal(savedMap, world.EnterRoom().PixelMap.MapID);
                Reset();
                lock (world.Server.Gate) world.Server.Users["p"].LastMapId = serverLastMap;
            }
            Boot();
            var mid = world.EnterRoom().PixelMap.MapID;
            // For picked 0, the room only has to open some map the server has.
            if (picked == 0) Assert.Contains(world.Server.Maps, m => m.Id == mid);
            else Assert.Equal(picked, mid);
            Assert.Equal(AppConst.ColorNumberToColor(4 + mid), Pixel(cells[mid]));
            // The cell next to the marker is unpainted and shows white, so only the server's cell
            // was drawn.
            Assert.Equal((Color32)Color.white, Pixel(cells[mid] + 1));
            lock (Logs) Assert.Contains(Logs, l => l.text.EndsWith("(UpdatingMap, 1)"));
        }

        [Fact]
        public void TappingAColourThenTheMapPaintsThePixel()
        {
            using var world = new World();
            var room = world.EnterRoom();
            Tap(ColorX, 40);
            var index = PixelAt(MidX, MidY);
            Tap(MidX, MidY);
            // The paint must reach the server's cell first and then the room's drawn pixel; both
            // checks are polled.
            Assert.True(Until(() => world.Painted(index) == 4));
            Assert.True(Until(() => Pixel(index).Equals(AppConst.ColorNumberToColor(4))));
            // One paint costs one expand point from the server's initial amount.
            Assert.Equal(world.Server.InitialExpandPoints - 1, room.ExpandPoint);
        }

        [Theory]
        [InlineData("no colour")]
        [InlineData("no points")]
        [InlineData("window")]
        public void APaintingTapIsRefused(string why)
        {
            using var world = new World(boot: false);
            // Setting the points to zero has to happen before Boot, so that the login hands out
            // none.
            if (why == "no points") world.Server.InitialExpandPoints = 0;
            Boot();
            world.EnterRoom();
            if (why != "no colour") Tap(ColorX, 40);
            var index = PixelAt(MidX, MidY);
            if (why == "window")
            {
                // WndNotice lies over the middle of the screen; a tap beside it still paints
                Tap(Screen.width - 60, Screen.height - 40);
                Assert.True(Shown("WndNotice"));
                Tap(MidX, MidY);
                // x 100 lies beside WndNotice; that tap is the only paint the window case lets
                // through.
                var beside = PixelAt(100, MidY);
                Tap(100, MidY);
                Assert.True(Until(() => world.Painted(beside) == 4));
            }
            else
            {
                Tap(MidX, MidY);
                var tip = why == "no colour" ? "请选择涂鸦的颜色" : "扩张点不足";
                // The refusal shows as a translated flow text: the colour tip when no colour was
                // picked, the points tip otherwise.
                Assert.True(Until(() => FlowTexts().Contains(I18N.Instance[tip])));
            }
            Assert.Equal(-1, world.Painted(index));
            // The server holds no cells at all, except for the single cell painted beside the
            // window.
            Assert.Equal(why == "window" ? 1 : 0, world.Server.Maps.Sum(m => m.Cells.Count));
        }

        [Fact]
        public void TheRoomPullsWhatAnotherClientPainted()
        {
            using var world = new World();
            // A 3-second pull interval lets the room see the other client's paint within the 10
            // given to Until.
            AppConst.AutoPullMapInvertSecond = 3;
            var room = world.EnterRoom();
            var index = PixelAt(MidX, MidY);
            using var other = StartTests.Player(world, "other");
            Assert.Null(Run(() => other.LoginAsync()));
            Assert.Null(Run(() => other.ConnectAndVerificationAsync()));
            // The second player paints colour 7 on the same map, giving the pixel at index as
            // Offset index + 1.
            Assert.Null(Run(async () => await other.LordClient.RequestAsync<tookPoint, tookPointRet>(new tookPoint
            {
                Mid = room.PixelMap.MapID, Point = new points { Color = { 7 }, Offset = index + 1 }
            })));
            Assert.True(Until(() => Pixel(index).Equals(AppConst.ColorNumberToColor(7)), 10));
        }

        [Fact]
        public void TheRoomReconnectsWhenTheConnectionDrops()
        {
            using var world = new World();
            var client = world.EnterRoom().CurrentPlayer.LordClient;
            world.Server.DropClients();
            Assert.True(Until(() => !client.IsConnected));
            // Clearing the logs first means only a success message from this reconnect counts.
            lock (Logs) Logs.Clear();
            Assert.True(Until(() => { lock (Logs) return Logs.Any(l => l.text.Contains("重新连接成功".T())); }));
            // only an authenticated client's paint is taken
            Tap(ColorX, 40);
            var index = PixelAt(MidX, MidY);
            Tap(MidX, MidY);
            // The paint after reconnecting is taken, so the new connection is authenticated again.
            Assert.True(Until(() => world.Painted(index) == 4));
        }

        [Fact]
        public void TheRoomGivesUpWhenTheServerIsGone()
        {
            using var world = new World();
            // the room's pull finds the connection lost while the reconnect runs, and asks to show its progress
            AppConst.AutoPullMapInvertSecond = 3;
            var player = world.EnterRoom().CurrentPlayer;
            world.Server.Stop();
            // The wait allows 40 so that every reconnect attempt can run out before the failure
            // text appears.
            Assert.True(Until(() => player.IsTotalDisconnect && FlowTexts().Contains("链接服务器失败！".T()), 40));
            var last = $"reconnect {AppConst.RECONNECTTIMES}/{AppConst.RECONNECTTIMES} fail";
            lock (Logs)
            {
                Assert.Contains(Logs, l => l.text.Contains(last));
                // The attempts stop at RECONNECTTIMES; no attempt past that count is logged.
                Assert.DoesNotContain(Logs, l => l.text.Contains($"reconnect {AppConst.RECONNECTTIMES + 1}/"));
            }
        }
    }
}
