/*
 * While the swap shader is at level 0, fades the grid border colour on the mesh material as
 * progress to the next level rises, writing it every frame.
 */
using UnityEngine;

namespace com.game.pixelmap
{
    public sealed class PixelMapGridBorderShader : MonoBehaviour
    {
        private const string GridBorderColor = "_GridBorderColor"; 
        
        [SerializeField] private SwapShader SwapShader;
        [SerializeField] private MeshRenderer MeshRenderer;
        public Color Color;

        private void Update()
        {
            // Above level 0 the last written alpha stays; at level 0, progress 0.25 gives alpha
            // 0.75.
            if (SwapShader.Level == 0)
            {
                Color.a = Mathf.Clamp01(1f - SwapShader.ProgressToNextLevel);
                MeshRenderer.material.SetColor(GridBorderColor, Color);

            }
        }
    }
}
