using com.syrorel.util;

namespace com.ui.uiloader
{
    /// <summary>
    /// A window the loader keeps by name.
    /// </summary>
    public interface IView : IDisposableObservable
    {
        void Show();
        void Hide();
    }
}
