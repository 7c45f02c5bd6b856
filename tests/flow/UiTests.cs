using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.game;
using com.game.config;
using com.game.ui;
using com.ui;
using UI;
using UnityEngine;
using Xunit;
using static tests.flow.World;

namespace tests.flow
{
    public class UiTests
    {
        [Fact]
        public void TheLoginNoticeShowsInWndNotice()
        {
            using var world = new World();
            world.Server.Notice = "notice of the flow tests";
            world.EnterRoom();
            Assert.False(Shown("WndNotice"));
            Tap(Screen.width - 60, Screen.height - 40);
            Assert.True(Until(() => Shown("WndNotice")));
            var notice = UIManager.Instance.UICanvas.GetComponentsInChildren<WndNotice>().Single();
            Assert.Equal(world.Server.Notice, notice.TxtContent.text);
        }

        [Fact]
        public void TheNextStartComesBackToTheViewPointOfThisUserAndMap()
        {
            using var world = new World(boot: false);
            Vector3 Start(string user)
            {
                Reset();
                AppConst.ForceUser = user;
                Boot();
                world.EnterRoom();
                return Camera.main.transform.position;
            }

            var middle = Start("a");
            Camera.main.transform.position = middle + new Vector3(-10, 5, 0);
            FrameLoop.RunFrames(3);
            var left = Camera.main.transform.position;
            Assert.NotEqual(middle, left);
            Assert.Equal(left, Start("a"));
            Assert.Equal(middle, Start("b"));
        }

        [Fact]
        public void WndAboutIsShownOnlyAtTheFirstStart()
        {
            using var world = new World();
            Assert.True(Until(() => Shown("WndMain")));
            Assert.True(Shown("WndAbout"));
            Reset();
            Boot();
            Assert.True(Until(() => Shown("WndMain")));
            Assert.False(Shown("WndAbout"));
        }

        [Fact]
        public void FlowTextsEnterStayAndLeaveTogether()
        {
            using var world = new World(boot: false);
            new GameObject("AppMain", typeof(AppMain));
            FlowText.Show("one");
            FlowText.Show("two");
            var seen = new Dictionary<ComFlowText, List<(UIState state, float y)>>();
            var together = false;
            Assert.True(Until(() =>
            {
                foreach (var f in UIManager.Instance.UICanvas.GetComponentsInChildren<ComFlowText>(true))
                    seen.TryAdd(f, new List<(UIState, float)>());
                foreach (var (f, states) in seen)
                    if (states.Count == 0 || states[^1].state != f.State)
                        states.Add((f.State, f.transform.position.y));
                together |= seen.Count == 2 && seen.Keys.All(f => f && f.gameObject.activeSelf);
                return seen.Count == 2 && seen.Keys.All(f => !f);
            }, 10));
            Assert.True(together);
            var (one, two) = (seen.Keys.Single(f => f.RichMessage == "one"), seen.Keys.Single(f => f.RichMessage == "two"));
            // the later text pushes the earlier one up by its height
            Assert.Equal(two.TargetPosY + 40, one.TargetPosY);
            // they leave through the top of the canvas
            var end = ((RectTransform)UIManager.Instance.UICanvas.transform).offsetMax.y + 20;
            foreach (var (f, states) in seen)
            {
                Assert.Equal(new[] { UIState.Showing, UIState.Shown, UIState.Hiding, UIState.Hided }, states.Select(s => s.state));
                Assert.True(states[0].y < 0);
                Assert.Equal(f.TargetPosY, states[1].y, 1);
                Assert.Equal(end, states[3].y, 1);
            }
        }

        [Fact]
        public void AFlowTextMovesToANewTargetDuringTheStayAndLeavesWhenHidden()
        {
            using var world = new World(boot: false);
            new GameObject("AppMain", typeof(AppMain));
            Assert.True(Until(() => Time.time > 2));
            FlowText.Show("one");
            ComFlowText f = null;
            Assert.True(Until(() => (f = UIManager.Instance.UICanvas.GetComponentsInChildren<ComFlowText>(true).FirstOrDefault()) != null));
            using var hide = new CancellationTokenSource();
            (f.HideToken, f.StayTimeSpan) = (hide.Token, 1);
            Assert.True(Until(() => f.State == UIState.Shown));
            var y = f.transform.position.y;
            f.TargetPosY += 40;
            FrameLoop.RunFrames(3);
            Assert.InRange(f.transform.position.y, y + 0.01f, y + 39);
            hide.Cancel();
            Assert.True(Until(() => f.State == UIState.Hided, 3));
        }
    }
}
