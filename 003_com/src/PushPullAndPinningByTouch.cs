/*
 * Moves this object by touch when the gesture lands on Target. A one-finger drag translates it by
 * the finger delta times PinningFactor and stops the Rigidbody. A two-finger pinch moves it along
 * local z by PushPullFactor times the distance change. Both subscriptions are registered with a
 * token source made in OnEnable and cancelled in OnDisable.
 */
using System;
using System.Linq;
using System.Threading;
using UniRx;
using UnityEngine;
using com.syrorel.input;
using com.syrorel.util;

public class PushPullAndPinningByTouch : MonoBehaviour
{
	[SerializeField] private Camera Camera;
	[SerializeField] public Collider Target;
	[SerializeField] public Rigidbody Rigidbody;
	public float PushPullFactor = 1;
	public float PinningFactor = -1;
	public float PinningForceFactor = 1;
	public float PinningIgnoreSqrOffset = 0.2f;
	CancellationTokenSource CTS4Disabling;

	private void OnEnable()
	{
		CTS4Disabling = new CancellationTokenSource();
		InputManager.onOneFingerTouch
			.Where(v =>
			{
				if (!enabled) return false;
				if (Input.touchCount > 1) return false;
				if (v.state != InputManager.State.Performance) return false;
				if (InputManager.IsPointerOverUIGameObject()) return false;
				if (IsTouchInTheTarget(v.touch.position)) return true;
				return false;
			})
			.Select(tuple => tuple.touch.deltaPosition * PinningFactor)
			.Subscribe(
				offset => {
					Rigidbody.velocity = Vector3.zero;
					transform.Translate(offset);
				}
			)
			.AddTo(CTS4Disabling);

		InputManager.onTwoFingerDeltaDistance
			.Where(v =>
			{
				if (!enabled) return false;
				if (InputManager.IsPointerOverUIGameObject()) return false;
				foreach(var t in v.touches)
				{
					if(!IsTouchInTheTarget(t.position))
					{
						return false;
					}
				}
				return true;
			})
			.Subscribe(
				tuple => transform.Translate(new Vector3(0, 0, PushPullFactor * tuple.deltaDistance))
			)
			.AddTo(CTS4Disabling);
	}

	private void OnDisable()
	{
		CTS4Disabling.Cancel();
		CTS4Disabling.Dispose();
	}

	/// <summary>
	/// True only when the nearest non-trigger hit on the touch ray, out of at most 8 hits on all
	/// layers, is Target; with no hit the default RaycastHit has no collider, so a non-null Target
	/// fails.
	/// </summary>
	private bool IsTouchInTheTarget(Vector2 touchPos)
	{
		var ray = Camera.ScreenPointToRay(touchPos);
		var hits = new RaycastHit[8];
		var count = Physics.RaycastNonAlloc(ray, hits, float.MaxValue, -1, QueryTriggerInteraction.Ignore);
		if (hits.Take(count).OrderBy(h => h.distance).FirstOrDefault().collider != Target)
		{
			return false;
		}
		return true;
	}
}
