// The host's assets, as the editor would keep them: the scene "PixelMap" and the UI prefabs, built in code with plain
// values. The map lies in the plane z = 0 from (0, 0) to (Col, Row); the main camera looks at it along +z.
using Cinemachine;
using com.game;
using com.game.camera;
using com.game.pixelmap;
using com.game.scence.pixmap;
using com.game.ui;
using com.syrorel.input;
using DefaultNamespace;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace example
{
    public static class Assets
    {
        /// <summary>Distance from the map to the near side of the camera's view area (the camera stays behind it).</summary>
        public const float ViewAreaDistanceToMesh = 30;

        public static void Register()
        {
            Host.RegisterScene("PixelMap", BuildPixelMapScene);
            Host.RegisterPrefab("UI/ComFlowText", BuildComFlowText);
            Host.RegisterPrefab("UI/WndMain", BuildWndMain);
            Host.RegisterPrefab("UI/WndNotice", () => BuildWindow("WndNotice", typeof(WndNotice)));
            // blank placeholders: the UI loader gives a prefab without a view of its own the standard view
            Host.RegisterPrefab("UI/WndOption", () => BuildWindow("WndOption", null));
            Host.RegisterPrefab("UI/WndAbout", () => BuildWindow("WndAbout", null));
        }

        public static void BuildPixelMapScene()
        {
            var room = new GameObject("GameRoom").AddComponent<GameRoom>();
            new GameObject("EventSystem", typeof(EventSystem));

            var map = new GameObject("PixelMapRenderer");
            var meshRenderer = map.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = new Material(Shader.Find("PixelMap/Grid"));
            var meshFilter = map.AddComponent<MeshFilter>();
            var box = map.AddComponent<BoxCollider>();
            var viewArea = new GameObject("ViewArea").AddComponent<BoxCollider>();
            viewArea.isTrigger = true;
            viewArea.transform.SetParent(map.transform, false);
            var renderer = map.AddComponent<PixelMapRenderer>();
            Host.Set(renderer, "MeshRenderer", meshRenderer);
            Host.Set(renderer, "MeshFilter", meshFilter);
            Host.Set(renderer, "BoxCollider", box);
            Host.Set(renderer, "ViewAreaBox", viewArea);
            Host.Set(renderer, "ViewAreaDistanceToMesh", ViewAreaDistanceToMesh);

            var cameraObject = new GameObject("Main Camera");
            cameraObject.transform.position = new Vector3(0.5f, 0.5f, -ViewAreaDistanceToMesh - 0.5f);
            var camera = cameraObject.AddComponent<Camera>();

            var swap = map.AddComponent<SwapShader>();
            swap.TargetMeshRenderer = meshRenderer;
            swap.TargetCollider = box;
            swap.Shaders = new[] { Shader.Find("PixelMap/Grid"), Shader.Find("PixelMap/Plain") };
            swap.SpPoint = new[] { 60f, 1000f };
            swap.Camera = camera;
            var border = map.AddComponent<PixelMapGridBorderShader>();
            Host.Set(border, "SwapShader", swap);
            Host.Set(border, "MeshRenderer", meshRenderer);
            border.Color = new Color(0.5f, 0.5f, 0.5f, 1);

            var control = new GameObject("PixelMapControl");
            var linker = control.AddComponent<PixmapScenceLinker>();
            var selector = control.AddComponent<PixelMapSelector>();
            var occupied = control.AddComponent<PixelMapOccupiedBehaviour>();
            var tips = control.AddComponent<OccupyTips>();
            Host.Set(linker, "GameRoom", room);
            Host.Set(linker, "Renderer", renderer);
            Host.Set(linker, "Selector", selector);
            Host.Set(selector, "Camera", camera);
            Host.Set(selector, "Collider", box);
            Host.Set(selector, "MeshFilter", meshFilter);
            Host.Set(selector, "PixelMapRenderer", renderer);
            Host.Set(occupied, "PixelMapSelector", selector);
            Host.Set(occupied, "GameRoom", room);
            tips.PixelMapOccupiedBehaviour = occupied;
            new GameObject("PixelMapCursor").AddComponent<PixelMapCursor>().Selector = selector;

            // off: it sets the position from the drag's start each frame, undoing PinningByMouse, which pans with the right button
            cameraObject.AddComponent<CameraDragController>().enabled = false;
            // off: it holds z at its start value plus the scroll, undoing the pinch; PushPullByMouseScrollWheel scrolls
            cameraObject.AddComponent<CameraZController>().enabled = false;
            cameraObject.AddComponent<PushPullByMouseScrollWheel>();
            cameraObject.AddComponent<PinningByMouse>().Factor = -0.05f;
            var rigidbody = cameraObject.AddComponent<Rigidbody>();
            var touch = cameraObject.AddComponent<PushPullAndPinningByTouch>();
            // off: PushPullAndPinningByTouchGesture pans and zooms with the fingers; both on would move the view twice
            touch.enabled = false;
            Host.Set(touch, "Camera", camera);
            Host.Set(touch, "Target", box);
            Host.Set(touch, "Rigidbody", rigidbody);
            var gesture = cameraObject.AddComponent<PushPullAndPinningByTouchGesture>();
            Host.Set(gesture, "Camera", camera);
            Host.Set(gesture, "PixelMapRenderer", renderer);
            var factor = cameraObject.AddComponent<PushPullPinningFactorAutoSetter>();
            Host.Set(factor, "PushPullAndPinningByTouch", touch);
            Host.Set(factor, "PixelMapRenderer", renderer);
            var area = cameraObject.AddComponent<BorderSideArea>();
            area.Collider = viewArea;
            area.DistanceCurve = new AnimationCurve(new Keyframe(0, 20), new Keyframe(1, 0));
            area.Camera = camera;
            cameraObject.AddComponent<ViewPointPositionAutoRecoder>();
            cameraObject.AddComponent<CinemachineVirtualCamera>();
            cameraObject.AddComponent<CinemachineBasicMultiChannelPerlin>();
            cameraObject.AddComponent<CinemachineVirtualCameraConfiger>();
        }

        /// <summary>A UI element at a screen rect: x, y the centre in screen pixels, its parent centred on the screen.</summary>
        public static GameObject Element(string name, Transform parent, float x, float y, float w, float h)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x - Screen.width / 2f, y - Screen.height / 2f);
            return go;
        }

        public static Button AddButton(string name, Transform parent, float x, float y, float w, float h)
        {
            var go = Element(name, parent, x, y, w, h);
            go.AddComponent<Image>();
            return go.AddComponent<Button>();
        }

        public static GameObject BuildComFlowText()
        {
            var go = new GameObject("ComFlowText", typeof(RectTransform));
            go.SetActive(false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(600, 40);
            var text = new GameObject("TxtMessage", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            text.transform.SetParent(go.transform, false);
            ((RectTransform)text.transform).sizeDelta = new Vector2(600, 40);
            var flow = go.AddComponent<ComFlowText>();
            Host.Set(flow, "TxtMessage", text);
            Host.Set(flow, "RectTransform", (RectTransform)go.transform);
            return go;
        }

        /// <summary>Colour buttons along the bottom edge, window buttons down the right edge; the root covers the
        /// screen but draws nothing, so the map stays tappable between them.</summary>
        public static GameObject BuildWndMain()
        {
            var go = new GameObject("WndMain", typeof(RectTransform));
            go.SetActive(false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            for (var i = 0; i < 15; i++) AddButton("BtnColor" + i, rt, ColorButtonX(i), 40, 64, 64);
            AddButton("BtnWndNotice", rt, Screen.width - 60, Screen.height - 40, 100, 50);
            AddButton("BtnWndOption", rt, Screen.width - 60, Screen.height - 100, 100, 50);
            AddButton("BtnWndAbout", rt, Screen.width - 60, Screen.height - 160, 100, 50);
            go.AddComponent<WndMain>();
            return go;
        }

        public static float ColorButtonX(int colorNumber) => Screen.width / 2f + (colorNumber - 7) * 80;

        /// <summary>A panel in the middle of the screen with BtnClose at its top right corner (and, with a view, TxtContent).</summary>
        public static GameObject BuildWindow(string name, System.Type view)
        {
            var go = Element(name, null, Screen.width / 2f, Screen.height / 2f, 640, 400);
            go.SetActive(false);
            go.AddComponent<Image>();
            if (view != null)
                Element("TxtContent", go.transform, Screen.width / 2f, Screen.height / 2f, 600, 300).AddComponent<TextMeshProUGUI>();
            AddButton("BtnClose", go.transform, CloseButton.x, CloseButton.y, 60, 60);
            if (view != null) go.AddComponent(view);
            return go;
        }

        public static Vector2 CloseButton => new Vector2(Screen.width / 2f + 290, Screen.height / 2f + 170);
    }
}
