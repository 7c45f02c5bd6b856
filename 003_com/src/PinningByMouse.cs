/*
 * Pans this transform by the mouse delta times Factor, taking the latest delta each time the right
 * button reports Performance; the subscription lasts from OnEnable to OnDisable.
 */
using System;
using UnityEngine;
using UniRx;
using com.syrorel.input;

public class PinningByMouse : MonoBehaviour
{
	public float Factor = -1;

	private IDisposable UnsubscribeInput;

	private void OnEnable()
	{
		UnsubscribeInput = InputManager.onMouseDeltaOffset
			.Where(_ => enabled)
			.Sample(InputManager.onMouseRight.Where(v => v == InputManager.State.Performance))
			.Subscribe(
				offset => transform.Translate(offset * Factor)
			);
	}

	private void OnDisable()
	{
		UnsubscribeInput?.Dispose();
	}
}
