/*
 * Shows a localized hint when the user long-presses and releases on the map while
 * PixelMapOccupiedBehaviour is disabled. ShotTouchInputObservable runs a per-frame state machine
 * over Input.touches. It emits the tracked finger's last position once, on release after a long
 * press, and Start filters that stream before calling FlowText.Show. Each read of the property
 * builds new captured state, so separate subscriptions track touches independently.
 */
using System;
using UniRx;
using UnityEngine;
using com.game.config;
using com.game.i18n;
using com.game.pixelmap;
using com.syrorel.input;

public class OccupyTips : MonoBehaviour
{
	public PixelMapOccupiedBehaviour PixelMapOccupiedBehaviour;
	public float LongTouchTimeSecond => AppConst.LongTouchTimeoutSecond;
	public float LongTouchMaxOffset => AppConst.LongTouchMaxOffset;
	/// <summary>
	/// States: 0 idle, 1 finger down and waiting for the timeout, 2 long press held, 4 cancelled
	/// until the finger lifts. Example: one finger held still past LongTouchTimeSecond reaches
	/// state 2, and lifting it emits lastPos. Moving farther than LongTouchMaxOffset from startPos
	/// first sends it to 4, and nothing is emitted.
	/// </summary>
	public IObservable<Vector2> ShotTouchInputObservable
	{
		get
		{
			var fid = 0;
			var starttime = 0f;
			Vector2 startPos = new();
			Vector2 lastPos = new();
			var state = 0;

			// Set for a single frame by a release in state 2; the Where below clears it, so each
			// release emits once.
			var pass = false;

			return Observable.EveryUpdate()
				.Do(_ =>
				{
					switch (state)
					{
						case 0:
							// Tracking starts only for a lone touch that does not begin over UI.
							if (enabled &&
								!InputManager.IsPointerOverUIGameObject() &&
								Input.touchCount == 1)
							{
								var t0 = Input.touches[0];
								fid = t0.fingerId;
								starttime = Time.realtimeSinceStartup;
								startPos = t0.position;
								lastPos = startPos;
								state = 1;
							}
							break;
						case 1:
							if (!enabled || InputManager.IsPointerOverUIGameObject())
							{
								state = 0;
								break;
							}

							// A release before the timeout is a short tap, so it returns to idle
							// without emitting.
							if (Input.touchCount == 0)
							{
								state = 0;
								break;
							}
							else
							{
								Touch? targetTouch = null;
								foreach (var touch in Input.touches)
								{
									if (touch.fingerId == fid)
									{
										targetTouch = touch;
										break;
									}
								}
								if (!targetTouch.HasValue)
								{
									state = 0;
									break;
								}
								else if (Vector2.Distance(targetTouch.Value.position, startPos) > LongTouchMaxOffset)
								{
									state = 4;
									break;
								}
								else if (Time.realtimeSinceStartup - starttime > LongTouchTimeSecond)
								{
									lastPos = targetTouch.Value.position;
									state = 2;
								}
							}
							break;
						case 2:
							// Reaching UI during a long press cancels it instead of emitting.
							if (!enabled || InputManager.IsPointerOverUIGameObject())
							{
								state = 4;
								break;
							}

							if (Input.touchCount == 0)
							{
								pass = true;
								state = 0;
								break;
							}
							else
							{
								Touch? targetTouch = null;
								foreach (var touch in Input.touches)
								{
									if (touch.fingerId == fid)
									{
										targetTouch = touch;
										break;
									}
								}
								if (!targetTouch.HasValue)
								{
									pass = true;
									state = 0;
									break;
								}
								else if (Vector2.Distance(targetTouch.Value.position, startPos) > LongTouchMaxOffset)
								{
									state = 4;
									break;
								}
								else
								{
									lastPos = targetTouch.Value.position;
								}
							}
							break;
						case 3:
							break;
						case 4:
							if (Input.touchCount == 0)
							{
								state = 0;
								break;
							}
							else
							{
								Touch? targetTouch = null;
								foreach (var touch in Input.touches)
								{
									if (touch.fingerId == fid)
									{
										targetTouch = touch;
									}
								}
								if (!targetTouch.HasValue)
								{
									state = 0;
								}
							}
							break;
						default:
							break;
					}
				})
				.Where(_ => {
					if(pass)
					{
						pass = false;
						return true;
					}
					else
					{
						return false;
					}
				})
				.Select(_ => lastPos);
		}
	}

	void Start()
	{
		ShotTouchInputObservable
			.Where(_ => !PixelMapOccupiedBehaviour.enabled)
			.Subscribe(_ => FlowText.Show(I18N.Instance["请选择涂鸦的颜色"]))
			.AddTo(this);
	}
}
