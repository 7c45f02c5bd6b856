/*
 * Keeps the renderer showing the GameRoom's current pixel map. The map is pushed once on Awake and
 * again whenever the room raises PropertyChanged for PixelMap. The handler is unsubscribed on
 * destroy.
 */
using System.ComponentModel;
using com.game.pixelmap;
using UnityEngine;

namespace com.game.scence.pixmap
{
    /// <summary>
    /// Pixmap scence linker
    /// </summary>
    public class PixmapScenceLinker : MonoBehaviour
    {
        [SerializeField] private DefaultNamespace.GameRoom GameRoom;

        [SerializeField] private PixelMapRenderer Renderer;

        [SerializeField] private PixelMapSelector Selector;

        /// <summary>
        /// Unity's object truth test yields null when GameRoom is unassigned or destroyed.
        /// </summary>
        public PixelMap PixelMap =>
            GameRoom
                ? GameRoom.PixelMap
                : null;

        private log4net.ILog Log => log4net.LogManager.GetLogger(typeof(PixmapScenceLinker));

        private void Awake()
        {
            // 添加PropertyChanged事件处理
            GameRoom.PropertyChanged += _OnGameRoomPropertyChanged;

            SetPixelMapToRendererAndSelector();
        }

        private void _OnGameRoomPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Other property changes are ignored, so the renderer is only reassigned when the map
            // itself changes.
            if (eventArgs.PropertyName == nameof(GameRoom.PixelMap))
                SetPixelMapToRendererAndSelector();
        }

        private void SetPixelMapToRendererAndSelector()
        {
            Renderer.PixelMap = GameRoom.PixelMap;
        }

        private void OnDestroy()
        {
            // 移除PropertyChanged事件处理
            GameRoom.PropertyChanged -= _OnGameRoomPropertyChanged;
        }
    }
}
