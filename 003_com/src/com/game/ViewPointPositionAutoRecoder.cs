/*
 * Places this object's transform, the view point, at the position saved for the current user and
 * map, or at the centre of the rendered map when none is saved, and from then on saves every
 * change. UpdatePositionLastSavedOrSetMiddle must run first, because LateUpdate records nothing
 * until it has. Comparing against the last saved value means only real moves are written.
 */
using com.game.pixelmap;
using DefaultNamespace;
using UnityEngine;

namespace com.game
{
    /// <summary>
    /// 视点(自身的transform)位置：进入地图时回到该用户在该地图上次的位置（没有则到地图中间），之后移动了就记录。
    /// </summary>
    public class ViewPointPositionAutoRecoder : MonoBehaviour
    {
        /// <summary>
        /// Null until the first placement; it then names the user and map that the saved positions
        /// belong to.
        /// </summary>
        private (int uid, int mid)? _recording;
        private Vector3 _lastSavedPosition;

        public void UpdatePositionLastSavedOrSetMiddle()
        {
            var gameRoom = FindObjectOfType<GameRoom>();
            var uid = gameRoom.CurrentPlayer.UserID;
            var mid = gameRoom.PixelMap.MapID;
            var position = GamePlayerPrefs.GetLastViewPointPosition(uid, mid);
            if (position == null)
            {
                var pixelMapRenderer = FindObjectOfType<PixelMapRenderer>();
                var origin = pixelMapRenderer.transform.position;
                // Example: a renderer at (0, 0) with Width 100 and Height 60 gives (50, 30),
                // keeping the current z.
                position = new Vector3(origin.x + pixelMapRenderer.Width / 2f, origin.y + pixelMapRenderer.Height / 2f,
                    transform.position.z);
            }

            transform.position = position.Value;
            _lastSavedPosition = position.Value;
            _recording = (uid, mid);
        }

        private void LateUpdate()
        {
            if (_recording == null) return;
            var position = transform.position;
            // Unity's Vector3 == compares approximately, so very small drifts are not written.
            if (position == _lastSavedPosition) return;
            GamePlayerPrefs.SetLastViewPointPosition(_recording.Value.uid, _recording.Value.mid, position);
            _lastSavedPosition = position;
        }
    }
}
