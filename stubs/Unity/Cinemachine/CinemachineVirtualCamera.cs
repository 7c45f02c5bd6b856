// Stand-in for Cinemachine's virtual camera: it holds its pipeline components (the host adds them to the camera's
// object or a child, as Cinemachine keeps them on a hidden child). Nothing moves the camera.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }
}
