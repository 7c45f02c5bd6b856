/*
 * Switches the shader on a mesh by the camera's distance to a collider. Each frame the distance is
 * stored in ReferenceValue, and the first SpPoint threshold above it sets Level and the matching
 * shader. ProgressToNextLevel then reports how far that distance lies within the current band.
 */
using UnityEngine;

namespace com.game
{
    public sealed class SwapShader : MonoBehaviour
    {
        public MeshRenderer TargetMeshRenderer;
        public Collider TargetCollider;
        public Shader[] Shaders;
        public float[] SpPoint;
        public Camera Camera;
        public int Level { get; set; }
        public float ReferenceValue { get; private set; }

        private void Awake()
        {
            // Assigns each shader in turn, leaving the last one active until the first Update
            // picks the level.
            foreach (var shader in Shaders)
            {
                TargetMeshRenderer.material.shader = shader;
            }
        }

        public float ProgressToNextLevel
        {
            get
            {
                if (IsTheLastLevel(Level))
                {
                    return 0f;
                }

                // Example: with SpPoint [10, 25, 50], Level 1 and ReferenceValue 20, tmp is 15 and
                // the result is (15 - 5) / 15, about 0.67; on the last level the result is always
                // 0.
                float tmp = (Level == 0) ? SpPoint[0] : SpPoint[Level] - SpPoint[Level - 1];
                return (tmp - (SpPoint[Level] - ReferenceValue)) / tmp;
            }
        }


        private void Update()
        {
            var pos = Camera.transform.position;
            var point = TargetCollider.ClosestPoint(pos);

            var distance = ReferenceValue = Vector3.Distance(pos, point);


            for (var i = 0; i < SpPoint.Length; i++)
            {
                // Example: with SpPoint [10, 25, 50] and three shaders, distance 5 gives level 0,
                // distance 12 gives level 1, and distance 30 passes every threshold and lands on
                // the last level.
                if (distance >= SpPoint[i] && !IsTheLastLevel(i)) continue;
                Level = i;
                if (TargetMeshRenderer.material && TargetMeshRenderer.material.shader != Shaders[i])
                    TargetMeshRenderer.material.shader = Shaders[i];
                break;
            }
        }

        public bool IsTheLastLevel(int level)
        {
            return level == Shaders.Length - 1;
        }
    }
}
