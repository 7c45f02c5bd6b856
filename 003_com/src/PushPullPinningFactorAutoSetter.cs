/*
 * Each frame, maps this object's z within the z span of the pixel map's ViewAreaBox to 0..1 and
 * sets the pinning and push-pull factors of PushPullAndPinningByTouch from the two curves.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using com.syrorel.util.math;

public class PushPullPinningFactorAutoSetter : MonoBehaviour
{

	[SerializeField] private PushPullAndPinningByTouch PushPullAndPinningByTouch;
	[SerializeField] private com.game.pixelmap.PixelMapRenderer PixelMapRenderer;
	[SerializeField]
	private AnimationCurve PinningCurve = new AnimationCurve(
		new Keyframe[] { new Keyframe(1f, -0.75f), new Keyframe(0f, -0.018f) }
	);
	[SerializeField]
	private AnimationCurve PushPullCurve = new AnimationCurve(
		new Keyframe[] { new Keyframe(0f, 1.5f), new Keyframe(1f, 0.05f) }
	);
	Transform Transform;
	public float MinZ => PixelMapRenderer.ViewAreaBox.bounds.min.z;
	public float MaxZ => PixelMapRenderer.ViewAreaBox.bounds.max.z;

	void Start()
	{
		Transform = GetComponent<Transform>();
	}

	void Update()
	{
		if(PixelMapRenderer && PixelMapRenderer.BoxCollider != null)
		{
			// A zero or inverted span is skipped and leaves the factors unchanged; z is clamped,
			// so with the default curves any z at or below MinZ gives pinning -0.018 and push-pull
			// 1.5.
			if(MaxZ > MinZ)
			{
				var t = MathLibrary.Remap(Mathf.Clamp(Transform.position.z, MinZ, MaxZ), MinZ, MaxZ, 0, 1);
				PushPullAndPinningByTouch.PinningFactor = PinningCurve.Evaluate(t);
				PushPullAndPinningByTouch.PushPullFactor = PushPullCurve.Evaluate(t);
			}
		}
	}
}
