/*
 * Declares what UIManager needs from a window loader: looking windows up by name, showing, hiding,
 * loading and unloading them, and returning the view for a name.
 */
using System.Collections.Generic;

namespace com.ui.uiloader
{
    public interface IUILoader
    {
        UIManager UIManager { get; }
        bool IsContains(string wndname);
        void ChecksimilarWnd(string wndname);
        void Show(string wndname, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0);
        void Hide(string wndname, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0);
        void TryLoad(IEnumerable<string> wndnames);
        void Unload(IEnumerable<string> wndnames);
        IView GetHandler(string wndname);
    }
}
