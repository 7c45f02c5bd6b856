using com.game.pixelmap;
using com.ui.uiloader;
using UnityEngine.UI;

namespace com.game.ui
{
    /// <summary>
    /// Main window: besides the standard parts, a child named BtnColor&lt;N&gt; chooses colour number N of
    /// AppConst's table for occupying.
    /// </summary>
    public sealed class WndMain : StandardViewMonoBehaviour
    {
        private const string BtnColorPrefix = "BtnColor";

        protected override void Awake()
        {
            base.Awake();
            foreach (var btn in transform.GetComponentsInChildren<Button>())
            {
                if (btn.name.StartsWith(BtnColorPrefix) &&
                    int.TryParse(btn.name.Remove(0, BtnColorPrefix.Length), out var colorNumber))
                {
                    btn.onClick.AddListener(() => { ChooseColor(colorNumber); });
                }
            }
        }

        /// <summary>
        /// Enabling the occupied behaviour runs its OnEnable, which turns it off again while the room is not ready.
        /// </summary>
        private static void ChooseColor(int colorNumber)
        {
            var occupiedBehaviour = FindObjectOfType<PixelMapOccupiedBehaviour>();
            occupiedBehaviour.WantedColorNumber = colorNumber;
            occupiedBehaviour.enabled = true;
        }
    }
}
