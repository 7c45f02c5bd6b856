/*
 * Draws a pixel map as a texture on a flat quad, with one texture pixel per map cell. The quad,
 * its hit collider and a view-area box are sized from the texture size divided by pixels per unit.
 * Assigning PixelMap runs the removal handling for the old map and the add handling for the new
 * one. Drawing writes cell colours for a set of map coordinates into the texture on the main
 * thread, converting each to texture coordinates, then uploads the texture once. Renderer and
 * collider start disabled in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using com.syrorel.util;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using log4net;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.game.pixelmap
{
    public sealed partial class PixelMapRenderer : MonoBehaviour
    {
        private PixelMap _pixelMap;

        [SerializeField] private MeshRenderer MeshRenderer;
        [SerializeField] private MeshFilter MeshFilter;
        [SerializeField] public BoxCollider BoxCollider;
        [SerializeField, NotNull] public BoxCollider ViewAreaBox;
        [SerializeField] public float ViewAreaDistanceToMesh = 0;
        Mesh MeshBuff;
        /// <summary>
        /// World size is texture size divided by this; a 500-pixel-wide texture at 10 pixels per
        /// unit gives Width 50.
        /// </summary>
        [SerializeField] public float PixelPerUnit = 1f.MToGridCell();
        public Color BlankColor = Color.white;
        CancellationTokenSource DrawingTokenSrc;
        /// <summary>
        /// Cancelled and disposed once, in OnDestroy.
        /// </summary>
        [NotNull] CancellationTokenSource DisposeTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Held as a Subject but exposed only as IObservable, so outside code can listen but not
        /// emit.
        /// </summary>
        public readonly IObservable<Unit> onRedrawed = new Subject<Unit>();

        private ILog Log => LogManager.GetLogger(typeof(PixelMapRenderer));

        public PixelMap PixelMap
        {
            get => _pixelMap;
            set
            {
                // Removal handling runs before the field changes, so handlers still see the old
                // map.
                if (_pixelMap != null)
                {
                    OnPixelMapRemoving();
                }

                _pixelMap = value;
                if (_pixelMap != null)
                {
                    OnPixelMapAdded();
                }
            }
        }

        public Texture2D Texture2DBuff { get; private set; }

        private event Action onPixelMapRemoving;

        private static readonly int ColEntry = Shader.PropertyToID("_Cols");
        private static readonly int RowEntry = Shader.PropertyToID("_Rows");

        /// <summary>
        /// Both read the texture, so they are only valid after Awake creates it; the 1×1 starting
        /// texture gives 1/PixelPerUnit.
        /// </summary>
        public float Width => Texture2DBuff.width / PixelPerUnit;
        public float Height => Texture2DBuff.height / PixelPerUnit;

        private void Awake()
        {
            // Starts at 1×1, and the quad and colliders below are first sized from it.
            Texture2DBuff = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            MeshRenderer.material.mainTexture = Texture2DBuff;
            FixMeshBaseOnTextureSize();
            MeshFilter.mesh = MeshBuff;
            Log.Debug("false");
            MeshRenderer.enabled = false;
            BoxCollider.enabled = false;
            // Re-running the setter gives a map assigned before Awake the same removal and add
            // handling as a later assignment.
            PixelMap = PixelMap;
        }

        private void OnPixelMapRemoving()
        {
            onPixelMapRemoving?.Invoke();
        }

        private void OnDestroy()
        {
            // Keeps a source that was already cancelled from being cancelled and disposed a second
            // time.
            if (DisposeTokenSource.IsCancellationRequested)
            {
                return;
            }
            DisposeTokenSource.Cancel();
            DisposeTokenSource.Dispose();
        }

        async UniTask DrawPixelMapAsync(IEnumerable<(int x, int y)> indexs, PixelMap map,
            CancellationToken token = default,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0
        )
        {
            // Texture writes must happen on the Unity main thread, so the method switches there
            // first; a cancelled token stops it before any pixel is written.
            await UniTask.SwitchToMainThread(token);

            Log.Debug($"{memberName}(at {sourceFilePath}:{sourceLineNumber})");
            // An empty map, or one without colour data, throws instead of drawing.
            if (map.Col == 0 || map.Row == 0) throw new Exception($"invalid map,Col={map.Col},Row={map.Row}");
            if (map.Colors == null) throw new Exception("not data");
            Log.Debug(map.ToSummaryDebugString());
            Log.Debug(map.Colors.ToDebugString());

            foreach (var xy in indexs)
            {
                var (x, y) = xy;
                var col = map[x, y];
                var uv = map.XY2UV(x, y);
                var u = uv.u;
                var v = uv.v;
                // SetPixel only changes the CPU copy, and nothing shows until Apply below.
                Texture2DBuff.SetPixel(u, v, col.Color);
            }

            // One upload after the loop rather than one per pixel.
            Texture2DBuff.Apply();
        }

        private void FixMeshBaseOnTextureSize()
        {
            // The unit quad is built once, with corners (0,0), (0,1), (1,1), (1,0) and matching
            // UVs, so triangles 0-1-2 and 2-3-0 cover it.
            if (MeshBuff == null)
            {
                MeshBuff = new Mesh()
                {
                    vertices = new[]
                    {
                        new Vector3(0, 0),
                        new Vector3(0, 1),
                        new Vector3(1, 1),
                        new Vector3(1, 0)
                    },
                    triangles = new int[]
                    {
                        0, 1, 2,
                        2, 3, 0
                    },
                    uv = new[]
                    {
                        new Vector2(0, 0),
                        new Vector2(0, 1),
                        new Vector2(1, 1),
                        new Vector2(1, 0)
                    },
                    normals = new[]
                    {
                        Vector3.forward,
                        Vector3.forward,
                        Vector3.forward,
                        Vector3.forward
                    }
                };
                MeshBuff.RecalculateBounds();
            }

            // Corner 0 stays at the origin and the other three stretch to Width×Height, so UV 0..1
            // spans the whole texture.
            var vertices = MeshBuff.vertices;
            vertices[1] = new Vector3(0, Height);
            vertices[2] = new Vector3(Width, Height);
            vertices[3] = new Vector3(Width, 0);
            MeshBuff.vertices = vertices;
            MeshBuff.RecalculateBounds();
            BoxCollider.center = new Vector3(Width / 2f, Height / 2f, 0);
            BoxCollider.size = new Vector3(Width, Height, 0);
            // The view box sits in front of the quad on negative z. For Width 50, Height 30 and
            // distance d, its centre z is -25-d and its depth is 50, so it spans z from -50-d to
            // -d.
            ViewAreaBox.center = new Vector3(Width / 2f, Height / 2f,
                -Math.Max(Width / 2f, Height / 2f) - ViewAreaDistanceToMesh);
            ViewAreaBox.size = new Vector3(Width, Height, Math.Max(Width, Height));
        }

        private void UploadColRowToMaterial()
        {
            // Skipped when there is no map or it has no cells, so the shader never receives zero
            // grid counts.
            if (PixelMap == null) return;
            if (PixelMap.Col <= 0 || PixelMap.Row <= 0) return;
            MeshRenderer.material.SetFloat(ColEntry, PixelMap.Col);
            MeshRenderer.material.SetFloat(RowEntry, PixelMap.Row);
        }

        [ContextMenu("DebugGenerateLargePixmap")]
        void DebugGenerateLargePixmap()
        {
            // These debug helpers build a test map of the given size and assign it through the
            // setter, as a real map would be assigned.
            var pixmap = new PixelMap();
            pixmap.DebugGenerateOnlyPixel(1500, 1500);
            Log.Debug("generateDone");
            PixelMap = pixmap;
        }

        [ContextMenu("DebugGenerateSmallPixmap")]
        void DebugGenerateSmallPixmap()
        {
            var pixmap = new PixelMap();
            pixmap.DebugGenerateOnlyPixel(3, 4);
            Log.Debug("generateDone");
            PixelMap = pixmap;
        }


        [ContextMenu("DebugGenerate500x500Pixmap")]
        public void DebugGenerate500x500Pixmap()
        {
            var pixmap = new PixelMap();
            pixmap.DebugGenerateOnlyPixel(500, 500);
            Log.Debug("generateDone");
            PixelMap = pixmap;
        }
    }
}
