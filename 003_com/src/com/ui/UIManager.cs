using System.Collections.Generic;
using com.ui.uiloader;
using UnityEngine;

namespace com.ui
{
    /// <summary>
    /// Owns the UI canvas, the parent of every window, and resolves windows by name through the loader.
    /// </summary>
    public class UIManager
    {
        public static UIManager Instance { get; private set; }

        private const string UICanvasName = "UICanvas";

        public GameObject UICanvas { get; private set; }

        public IUILoader UILoader { get; private set; }

        /// <summary>
        /// Makes the canvas, kept across scene loads, then the loader, which adopts the windows already under it.
        /// </summary>
        public static void Init()
        {
            if (Instance != null)
            {
                return;
            }

            var canvas = new GameObject(UICanvasName, typeof(RectTransform));
            // Laid out over the screen as a screen-space canvas is: its top edge (offsetMax.y) is the screen's.
            var rectTransform = (RectTransform)canvas.transform;
            rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;
            rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
            rectTransform.anchoredPosition = rectTransform.sizeDelta / 2;
            Object.DontDestroyOnLoad(canvas);
            Instance = new UIManager { UICanvas = canvas };
            Instance.UILoader = new CSharpUILoader(Instance);
        }

        public void Load(IEnumerable<string> wndnames)
        {
            UILoader.TryLoad(wndnames);
        }

        public void Unload(IEnumerable<string> wndnames)
        {
            UILoader.Unload(wndnames);
        }

        /// <summary>
        /// An unknown name logs the similar window names, then the loader throws.
        /// </summary>
        public void Show(string wndname)
        {
            if (!UILoader.IsContains(wndname))
            {
                UILoader.ChecksimilarWnd(wndname);
            }

            UILoader.Show(wndname);
        }
    }
}
