/*
 * Turns the Perlin noise stage of this object's Cinemachine virtual camera on or off to match
 * AppConst.CameraBreath, once at Start and again whenever the value changes.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using com.game.config;
using Cinemachine;

public class CinemachineVirtualCameraConfiger : MonoBehaviour
{
	public bool IsBreathCamera
	{
		get
		{
			return AppConst.CameraBreath;
		}
	}

	void Start()
	{
		var thisIsBreathCamera = IsBreathCamera;

		void UpdateDataSource()
		{
			thisIsBreathCamera = IsBreathCamera;
			var cvc = GetComponent<CinemachineVirtualCamera>();
			if(cvc)
			{
				var noise = cvc.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
				if(noise)
				{
					noise.enabled = thisIsBreathCamera;
				}
			}
		}

		// Polls each frame against the last applied value, so components are only looked up after
		// the setting flips; AddTo ends the subscription with this object.
		this.UpdateAsObservable().Subscribe(_ =>
		{
			if(IsBreathCamera != thisIsBreathCamera)
			{
				UpdateDataSource();
			}
		}).AddTo(this);
		UpdateDataSource();
	}

	void Update()
	{
	}
}
