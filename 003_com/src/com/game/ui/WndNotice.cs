using com.ui.uiloader;
using DefaultNamespace.model;

namespace com.game.ui
{
    /// <summary>
    /// Shows the notice the login server sent.
    /// </summary>
    public sealed class WndNotice : StandardViewMonoBehaviour
    {
        /// <summary>
        /// The text is set after base.Show, whose activation runs Awake and so binds TxtContent.
        /// </summary>
        public override void Show()
        {
            base.Show();
            TxtContent.text = GlobalData.Instance.LoginNotice;
        }
    }
}
