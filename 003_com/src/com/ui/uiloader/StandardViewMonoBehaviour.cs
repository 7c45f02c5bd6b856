/*
 * Provides the default IView for windows. Awake binds controls by GameObject name: buttons named
 * BtnClose hide the window, buttons starting with BtnWnd open another window, and TextMeshProUGUI
 * objects named TxtTitle or TxtContent fill fields left empty in the inspector. Show and Hide
 * toggle activation and notify their observers before the state changes. Dispose raises
 * onDisposingObservable, which CSharpUILoader uses to drop the view from its cache, and then
 * destroys the GameObject; OnDestroy leads to the same path.
 */
using System;
using com.syrorel.util;
using com.syrorel.Lua;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.ui.uiloader;

namespace com.ui.uiloader
{
    public class StandardViewMonoBehaviour : MonoBehaviour, IView
    {
        public IObservable<Unit> onShow { get; private set; } = new global::syrorel.util.rx.NoStateSubject<Unit>();
        public IObservable<Unit> onHide { get; private set; } = new global::syrorel.util.rx.NoStateSubject<Unit>();
        public bool IsDisposed { get; set; }
        /// description:该区域内保留符合约束的组件，通过hierarchy检准进行绑定
        /// name|description|
        /// --|--
        ///BtnClose|调用该按钮可使得该面板隐藏
        ///TxtTitle|该面板标题
        ///TxtContent|该面板内容

        public Button BtnClose;
        public TextMeshProUGUI TxtTitle;
        public TextMeshProUGUI TxtContent;

        protected virtual void Awake()
        {
            // By default this includes the root and skips inactive children, so buttons under
            // inactive objects are not bound.
            var btnsWnd = transform.GetComponentsInChildren<Button>();

            // A close button assigned in the inspector hides the window as well.
            if (BtnClose)
            {
                BtnClose.onClick.AddListener(() => { Hide(); });
            }

            for (int i = 0; i < btnsWnd.Length; i++)
            {
                var btn = btnsWnd[i];
                // A button is matched by name only when no close button was assigned; then every
                // button named BtnClose hides the window.
                if (BtnClose == null && btn.name == "BtnClose")
                {
                    btn.onClick.AddListener(() => { Hide(); });
                }
                else if (btn.name.StartsWith("BtnWnd"))
                {
                    // The window name is the button name minus its first three characters, e.g.
                    // "BtnWndShop" opens "WndShop".
                    btn.onClick.AddListener(() => { Show(btn.name.Remove(0, 3)); });
                }
            }

            foreach (var text in transform.GetComponentsInChildren<TextMeshProUGUI>())
            {
                switch (text.name)
                {
                    case nameof(TxtTitle):
                        if (TxtTitle)
                        {
                            // An already set title is kept, and this continue moves on to the next
                            // text object.
                            continue;
                        }   
                        TxtTitle = text;
                        break;
                    case nameof(TxtContent):
                        if (!TxtContent)
                        {
                            TxtContent = text;
                        }   

                        break;
                }
            }
        }

        public static void DoCommand(string lua)
        {
            // LuaManager.Install must have run first, because Instance and luaEnv are used without
            // a null check.
            LuaManager.Instance.luaEnv.DoString(lua);
        }

        public static void Show(string wndname)
        {
            UIManager.Instance.Show(wndname);
        }

        public void Dispose()
        {
            // Makes repeated calls harmless, including the call from OnDestroy after Destroy.
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;
            var overservable = (IObserver<Unit>)onDisposingObservable;
            // Subscribers such as the loader's cache removal run before the GameObject is
            // destroyed.
            overservable.OnNext(Unit.Default);
            // Unity's equality reports a destroyed object as null, so Destroy is skipped once the
            // object is already gone.
            if (this != null)
            {
                UnityEngine.Object.Destroy(this.gameObject);
            }

            overservable.OnCompleted();
            if (overservable is IDisposable dispose)
            {
                dispose.Dispose();
            }
        }

        public virtual void Show()
        {
            // Showing an active or disposed view does nothing and sends no notification.
            if (this.gameObject.activeSelf || IsDisposed)
            {
                return;
            }

            var observable = (IObserver<Unit>)onShow;
            observable.OnNext(Unit.Default);
            this.gameObject.SetActive(true);
            // Moving to the last sibling draws this window above its siblings on the canvas.
            this.gameObject.transform.SetAsLastSibling();
            observable.OnCompleted();
        }

        public virtual void Hide()
        {
            // Hiding an inactive or disposed view does nothing and sends no notification.
            if (!this.gameObject.activeSelf || IsDisposed)
            {
                return;
            }

            var observable = (IObserver<Unit>)onHide;
            observable.OnNext(Unit.Default);
            this.gameObject.SetActive(false);
            observable.OnCompleted();
        }

        /// <summary>
        /// The Dispose method casts this Subject back to an observer to raise and complete it.
        /// </summary>
        public IObservable<Unit> onDisposingObservable { get; private set; } = new Subject<Unit>();

        private void OnDestroy()
        {
            Dispose();
        }
    }
}
