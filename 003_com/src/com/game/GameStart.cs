/*
 * Starts a session once AppMain has finished initialising. It builds a local player from a stored
 * or generated account and the configured server address, logs in, connects and verifies with the
 * lord server, enters the game room and shows the room's UI. Progress values go only to the log. A
 * failure at any step is logged and shown as a floating text, and the player is disposed.
 */
using System;
using com.game.config;
using Cysharp.Threading.Tasks;
using DefaultNamespace;
using log4net;
using UniRx;
using UnityEngine;

namespace com.game
{
    /// <summary>
    /// 游戏启动：AppMain初始化完成后，登录、连接并验证领主服务器、进入游戏房间并显示界面
    /// </summary>
    public class GameStart : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GameStart));

        private void Start()
        {
            StartAsync();
        }

        private async UniTaskVoid StartAsync()
        {
            // Nothing below runs until AppMain signals that its initialisation is complete.
            await AppMain.AwakeInitCompeted;
            var player = new LocalPlayer
            {
                UserName = AppConst.GetOrGenerateAccount(),
                Pwd = string.Empty,
                LoginSeverHost = AppConst.SocketAddress,
                LoginSeverPort = AppConst.SocketPort
            };
            try
            {
                await player.LoginAsync(Observer.Create<LocalPlayer.LoginProgress>(v => Log.Info(v)));
                Log.Info("login over, connecting lord server");
                await player.ConnectAndVerificationAsync();
                await GameRoom.EnterGameRoomAsync(player,
                    Observer.Create<(GameRoom.LoadingProgress loadingProgress, float prog)>(v => Log.Info(v)));
                // If no GameRoom object exists here, the null dereference throws into the catch
                // below like any other failure.
                FindObjectOfType<GameRoom>().ShowUI();
                Log.Info("entered game room");
            }
            catch (Exception e)
            {
                Log.Error(e);
                FlowText.Show(e.Message);
                // The player is disposed only on failure; on success it is kept, since it was
                // passed to the room.
                player.Dispose();
            }
        }
    }
}
