/*
 * Pans and zooms this camera rig from pinning and scale gestures published by GestureManager, so
 * the map under the fingers follows them. Each performed gesture arrives as its own stream. A
 * per-gesture subscription checks its first frame against UI, then translates the rig for drags or
 * moves it along the camera's forward axis for pinches.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UniRx;
using com.syrorel.input;
using com.syrorel.util;
using com.syrorel.input.gesture;
using com.game.pixelmap;

public class PushPullAndPinningByTouchGesture : MonoBehaviour
{
	[SerializeField] private Camera Camera;
	[SerializeField] private PixelMapRenderer PixelMapRenderer;
	CancellationTokenSource CTS4Disposing = new CancellationTokenSource();
	System.Object GestureDataThisFrame;

	void Start()
	{
		InitPinning();
	}

	private void InitPinning()
	{
		var lastViewPointXYMove = Vector2.zero;
		GestureManager.Instance.onGesturePerform
			.Where(v => v.GestureDataType == typeof(PinningGestureObservable.PinningGestureData).FullName)
			.Subscribe(v =>
		{
			if (!enabled) return;

			var hasCheckUI = false;
			IDisposable un = null;
			// Only a gesture's first frame is tested against UI; if it starts over UI, disposing
			// the subscription drops the whole gesture.
			un = v.Subscribe(obj =>
			{
				var d = (PinningGestureObservable.PinningGestureData)obj;
				if (!hasCheckUI && InputManager.IsPointerOverUIGameObject(d.ThisFramePosition))
				{
					un?.Dispose();
					return;
				}
				else
				{
					hasCheckUI = true;
					var offset = d.ThisFramePosition - d.LastFramePosition;
					// Negated so the map moves with the finger; steps under 0.02 world units are
					// ignored.
					var delta = -CalcScale() * offset;
					if (delta.magnitude < 0.02f) return;
					transform.Translate(delta);
					lastViewPointXYMove = delta;
				}
			});
		})
			.AddTo(CTS4Disposing);

		GestureManager.Instance.onGesturePerform
			.Where(v => v.GestureDataType == typeof(ScaleGestureObservable.ScaleGestureData).FullName)
			.Subscribe(v =>
		{
			if (!enabled) return;

			IDisposable un = null;
			var hasCheckUI = false;
			un = v.Subscribe(obj =>
			{
				var d = (ScaleGestureObservable.ScaleGestureData)obj;
				if(!hasCheckUI)
				{
					if(InputManager.IsPointerOverUIGameObject(d.FingerPosA) || InputManager.IsPointerOverUIGameObject(d.FingerPosB))
					{
						un?.Dispose();
						return;
					}
				}

				hasCheckUI = true;
				var distance = Vector2.Distance(d.FingerPosA, d.FingerPosB);
				var offsetDistance = distance - d.DeltaDistance;

				var camerascale0 = CalcScale();
				// Pixel size that keeps map points under the fingers: for example, camerascale0 of
				// 0.01 with a 200 px gap and offsetDistance of 100 gives 0.005.
				var mapscale0 = camerascale0 * offsetDistance / distance;

				var cameraMapDistance = CalcScaleFromDistanceBetweenCameraToMap();

				var cameramaxmove = mapscale0 / cameraMapDistance;

				var distancescale = camerascale0 / cameraMapDistance;
				// Scale change divided by the scale change per unit of forward travel: with a rate
				// of -0.001, (0.005 - 0.01) / -0.001 moves 5 units forward.
				var forwardMove = cameramaxmove - distancescale;
				transform.position += Camera.transform.forward * forwardMove;
			});
		})
			.AddTo(CTS4Disposing);
	}

	/// <summary>
	/// Returns the world size of one screen pixel on the map plane, which faces the camera through
	/// the renderer, as the distance between the points under pixels (1,1) and (1,0).
	/// </summary>
	private float CalcScale()
	{
		var zP = new Plane(Camera.transform.forward, PixelMapRenderer.transform.position);
		var ray1 = Camera.ScreenPointToRay(Vector3.one);
		var ray2 = Camera.ScreenPointToRay(new Vector3(1, 0, 0));
		zP.Raycast(ray1, out var d1);
		var p1 = ray1.GetPoint(d1);
		zP.Raycast(ray2, out var d2);
		var p2 = ray2.GetPoint(d2);
		return Vector3.Distance(p1, p2);
	}

	/// <summary>
	/// Steps the camera one unit back, measures again, restores it, and returns the pixel-size
	/// difference per unit of travel.
	/// </summary>
	private float CalcScaleFromDistanceBetweenCameraToMap()
	{
		var pos = Camera.transform.position;
		var scale1 = CalcScale();
		Camera.transform.position -= Camera.transform.forward;
		var scale2 = CalcScale();
		Camera.transform.position = pos;
		return scale1-scale2;
	}

	private void OnDestroy()
	{
		CTS4Disposing.Cancel();
		CTS4Disposing.Dispose();
	}
}
