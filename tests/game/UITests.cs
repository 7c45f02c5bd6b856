using System;
using com.ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace tests.game {
	static class Ui {
		public static readonly string[] Windows = { "WndMain", "WndNotice", "WndOption", "WndAbout" };

		/// <summary>A new UI manager over blank inactive windows with the given buttons.</summary>
		public static void Fresh(params string[] buttons) {
			typeof(UIManager).GetProperty(nameof(UIManager.Instance)).SetValue(null, null);
			foreach (var n in Windows) Host.RegisterPrefab("UI/" + n, () => Window(n, buttons));
			UIManager.Init();
		}

		public static GameObject Window(string name, params string[] children) {
			var go = new GameObject(name);
			go.SetActive(false);
			foreach (var c in children) {
				var child = new GameObject(c);
				if (c.StartsWith("Btn")) child.AddComponent<Button>();
				else child.AddComponent<TextMeshProUGUI>();
				child.transform.SetParent(go.transform, false);
			}
			return go;
		}
	}
}
