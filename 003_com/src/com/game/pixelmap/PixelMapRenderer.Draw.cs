using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace com.game.pixelmap
{
    public sealed partial class PixelMapRenderer
    {
        private void OnPixelMapAdded()
        {
            var map = _pixelMap;
            IDisposable handle = null;

            //地图被移除或被释放时停止监听
            void Stop()
            {
                onPixelMapRemoving -= Stop;
                handle?.Dispose();
                DrawingTokenSrc?.Cancel();
                MeshRenderer.enabled = false;
                BoxCollider.enabled = false;
            }

            onPixelMapRemoving += Stop;
            handle = map.onPixelChangedObservable.Subscribe(ev =>
            {
                if (ev.IsResize || !IsTextureFitTo(map))
                    Redraw();
                else
                    DrawAsync(ev.ChangedIndex, map, false);
            }, onCompleted: Stop);
            Redraw();
        }

        /// <summary>
        /// 按当前地图的尺寸重设贴图、网格与碰撞体，并重画整张地图。
        /// </summary>
        public void Redraw()
        {
            var map = PixelMap;
            if (map?.Colors == null) return;
            if (!IsTextureFitTo(map))
            {
                var old = Texture2DBuff;
                Texture2DBuff = new Texture2D(map.Col, map.Row, TextureFormat.ARGB32, false);
                for (int u = 0; u < map.Col; u++)
                for (int v = 0; v < map.Row; v++)
                    Texture2DBuff.SetPixel(u, v, BlankColor);
                Texture2DBuff.Apply();
                MeshRenderer.material.mainTexture = Texture2DBuff;
                Destroy(old);
            }

            FixMeshBaseOnTextureSize();
            UploadColRowToMaterial();
            MeshRenderer.enabled = true;
            BoxCollider.enabled = true;
            DrawAsync(map.GetIndexs(), map, true);
        }

        private bool IsTextureFitTo(PixelMap map)
        {
            return Texture2DBuff != null && Texture2DBuff.width == map.Col && Texture2DBuff.height == map.Row;
        }

        /// <summary>
        /// 新的绘制会取消仍未完成的绘制。完成整张图的绘制后 onRedrawed 结束。
        /// </summary>
        private async UniTaskVoid DrawAsync(IEnumerable<(int x, int y)> indexs, PixelMap map, bool isWhole)
        {
            if (DisposeTokenSource.IsCancellationRequested) return;
            DrawingTokenSrc?.Cancel();
            var src = DrawingTokenSrc = CancellationTokenSource.CreateLinkedTokenSource(DisposeTokenSource.Token);
            try
            {
                await DrawPixelMapAsync(indexs, map, src.Token);
                var redrawed = (Subject<Unit>)onRedrawed;
                redrawed.OnNext(Unit.Default);
                if (isWhole)
                    redrawed.OnCompleted();
            }
            catch (OperationCanceledException)
            {
                Log.Debug("drawing canceled");
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                if (DrawingTokenSrc == src)
                    DrawingTokenSrc = null;
                src.Dispose();
            }
        }
    }
}
