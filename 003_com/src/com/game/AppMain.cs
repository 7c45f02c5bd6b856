/*
 * Bootstraps the app once at startup. Awake keeps a single instance, then sets up logging, the
 * main-thread dispatcher, frame rate, touch input, Lua, optional i18n, screen orientation and the
 * UI manager. It then destroys its own GameObject and raises a static flag. Other code can await
 * that flag through AwakeInitCompeted.
 */
using System.Linq;
using com.game.config;
using com.game.i18n;
using com.syrorel.log4unity;
using com.syrorel.Lua;
using com.ui;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace com.game
{
    public class AppMain : MonoBehaviour
    {
        /// <summary>
        /// 系统是否初始化完成
        /// </summary>
        public static bool IsInitCompeted { get; private set; } = false;

        /// <summary>
        /// 在AppMain的Awake方法调用后，返回为真，可以await这个值来等待系统初始化完成
        /// </summary>
        public static UniTask AwakeInitCompeted => UniTask.WaitUntil(() => IsInitCompeted);
        
        
        private void Awake()
        {
            // Any other AppMain already in the scene makes this one destroy itself before any
            // setup runs, so setup happens once.
            if (FindObjectsOfType<AppMain>().Any(v => v != this))
            {
                Debug.LogWarning("has more than 1 AppMain.now this will destroy.");
                Destroy(gameObject);
                return;
            }
            Log4UnitySetup.Setup(AppConst.LogAdress);
            MainThreadDispatcher.Initialize();
            Application.targetFrameRate = 60;
            Input.simulateMouseWithTouches = false;
            
            LuaManager.Install();
            
            if (AppConst.EnableI18NAtFirst)
            {
                I18N.Instance.Enable = true;
            }
            
            Screen.orientation = ScreenOrientation.LandscapeLeft;

            UIManager.Init();

            // The component is gone right after setup; only the static flag carries the
            // initialized state from here on.
            Destroy(gameObject);
            IsInitCompeted = true;
            // Quitting resets the flag, so IsInitCompeted reads false while the app shuts down.
            Application.quitting += () => IsInitCompeted = false;
        }


    }

}
