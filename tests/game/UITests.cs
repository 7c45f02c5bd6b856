/*
 * Drives the UI manager against the example's windows. An index maps window names to prefab paths,
 * Show and Load instantiate those prefabs under the canvas, and Hide, Unload and the standard
 * view's buttons close them again. UIManager.Instance is shared static state, so each test first
 * rebuilds the manager through Ui.Fresh.
 */
using System;
using com.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace tests.game {
	static class Ui {
		/// <summary>A new UI manager over the example's windows.</summary>
		public static void Fresh() {
			// Clearing the singleton through reflection lets Init build a new manager instead of
			// reusing the one an earlier test left behind.
			typeof(UIManager).GetProperty(nameof(UIManager.Instance)).SetValue(null, null);
			example.Assets.Register();
			UIManager.Init();
		}
	}
}

namespace tests.game {
	using System.IO;
	using System.Linq;
	using com.ui.uiloader;
	using log4net;
	using log4net.Appender;
	using log4net.Config;

	public class UILoaderTests : GameTest {
		static Transform Canvas => UIManager.Instance.UICanvas.transform;
		/// <summary>
		/// Lists the canvas children in sibling order, which follows the order in which windows
		/// were first created.
		/// </summary>
		static GameObject[] Children => Enumerable.Range(0, Canvas.childCount).Select(i => Canvas.GetChild(i).gameObject).ToArray();

		[Fact]
		public void TheIndexNamesThePrefabsThatShowHideLoadAndUnload() {
			Ui.Fresh();
			var mgr = UIManager.Instance;
			// Load skips a name the index lacks, and a loaded window stays inactive until it is
			// shown.
			mgr.Load(new[] { "WndAbout", "WndNope" });
			var about = Assert.Single(Children);
			Assert.Equal(("WndAbout(Clone)", false), (about.name, about.activeSelf));
			var view = about.GetComponent<StandardViewMonoBehaviour>();
			Assert.Same(view, mgr.UILoader.GetHandler("WndAbout"));
			mgr.Show("WndOption");
			mgr.Show("WndAbout");
			// Show creates WndOption and activates the already loaded WndAbout, and the Hide that
			// follows only deactivates it.
			Assert.Equal(new[] { ("WndOption(Clone)", true), ("WndAbout(Clone)", true) }, Children.Select(c => (c.name, c.activeSelf)));
			mgr.UILoader.Hide("WndAbout");
			Assert.False(about.activeSelf);
			// Unloading a window that was never loaded, here WndMain, is passed over without
			// error.
			mgr.Unload(new[] { "WndAbout", "WndMain" });
			Assert.True(view.IsDisposed);
			// The view is disposed at once, but its object only leaves the canvas after a frame
			// runs.
			FrameLoop.RunFrame();
			Assert.Equal(new[] { "WndOption(Clone)" }, Children.Select(c => c.name));
			mgr.Show("WndAbout");
			// Showing a window again after an unload builds a new handler and adds a second child.
			Assert.NotSame(view, mgr.UILoader.GetHandler("WndAbout"));
			Assert.Equal(2, Canvas.childCount);
		}

		[Fact]
		public void AnUnknownNameFailsAfterLoggingTheNearNames() {
			Ui.Fresh();
			var repo = LogManager.GetRepository(typeof(UIManager).Assembly);
			var mem = new MemoryAppender();
			// A memory appender on the UI assembly's log repository captures the near-name hint.
			// The finally block removes it so later tests log as before.
			BasicConfigurator.Configure(repo, mem);
			try {
				Assert.Equal("not contains WndOptoin", Assert.Throws<Exception>(() => UIManager.Instance.Show("WndOptoin")).Message);
				// The log names WndOption as a near match for the misspelt WndOptoin, and no
				// window is created.
				Assert.Contains(mem.GetEvents(), e => e.RenderedMessage.StartsWith("found out the similar result is") && e.RenderedMessage.Contains("(2,WndOption)"));
				Assert.Empty(Children);
			}
			finally {
				((log4net.Repository.Hierarchy.Hierarchy)repo).Root.RemoveAppender(mem);
			}
		}

		[Theory]
		[InlineData("WndGone", "UI/Gone")]
		[InlineData("WndText", "UI/Text")]
		public void APrefabThatIsMissingOrNoGameObjectLeavesTheIndex(string name, string path) {
			// Builds a temporary Resources tree whose index names a missing prefab and a text
			// asset, read through a redirected Application.dataPath.
			var dir = Directory.CreateDirectory(Path.Combine(Temp, "Resources", "UI")).FullName;
			File.WriteAllText(Path.Combine(dir, "index.json"), "{\"WndGone\":\"UI/Gone\",\"WndText\":\"UI/Text\"}");
			File.WriteAllText(Path.Combine(dir, "Text.txt"), "text");
			var data = Application.dataPath;
			Application.dataPath = Temp;
			try {
				Ui.Fresh();
				Assert.True(UIManager.Instance.UILoader.IsContains(name));
				// The first Show fails and drops the entry from the index, so the second Show
				// reports the name as unknown.
				Assert.Equal($"{name}-{path} not valid.i don't use it anymore.", Assert.Throws<Exception>(() => UIManager.Instance.Show(name)).Message);
				Assert.False(UIManager.Instance.UILoader.IsContains(name));
				Assert.Equal("not contains " + name, Assert.Throws<Exception>(() => UIManager.Instance.Show(name)).Message);
			}
			finally {
				Application.dataPath = data;
			}
		}

		[Fact]
		public void StandardViewButtonsCloseAndOpenWindows() {
			Ui.Fresh();
			UIManager.Instance.Show("WndNotice");
			UIManager.Instance.Show("WndMain");
			StandardViewMonoBehaviour View(string w) => (StandardViewMonoBehaviour)UIManager.Instance.UILoader.GetHandler(w);
			Button Btn(string w, string n) => View(w).GetComponentsInChildren<Button>().Single(b => b.name == n);
			Assert.Equal("TxtContent", View("WndNotice").TxtContent.name);
			// BtnWndOption on the main window opens WndOption, and that window's BtnClose hides it
			// again.
			Btn("WndMain", "BtnWndOption").onClick.Invoke();
			Assert.True(View("WndOption").gameObject.activeSelf);
			Btn("WndOption", "BtnClose").onClick.Invoke();
			Assert.False(View("WndOption").gameObject.activeSelf);
			// a close button assigned in the inspector
			var wnd = example.Assets.BuildWindow("WndSet", typeof(StandardViewMonoBehaviour));
			// A BtnClose assigned by hand, as in the inspector, closes the window just like a
			// button found by name.
			var close = wnd.GetComponent<StandardViewMonoBehaviour>().BtnClose = wnd.GetComponentsInChildren<Button>(true).Single();
			wnd.SetActive(true);
			close.onClick.Invoke();
			Assert.False(wnd.activeSelf);
		}
	}
}
