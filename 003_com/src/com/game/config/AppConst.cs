/*
 * Holds global client settings as static fields and properties. Several of these read or write
 * persisted player preferences or the I18N singleton instead of storing a value. It also maps
 * palette color numbers to fixed Color32 values and back, and supplies a persistent account name.
 */
using UnityEngine;
using System;
using com.game.i18n;

namespace com.game.config
{
    public static class AppConst
    {
        public static int SocketPort = 8101;

        public static string SocketAddress = "203.0.113.10";

        public static string ForceUser;
        public static string ForceClientKey;

        [Obsolete]
        public const bool IS_SECRET_TOKEN = true;

        public const int RECONNECTTIMES = 3; //断线重连次数
        public readonly static Color FALLBACKCOLOR = Color.magenta;
        public static bool EnableJsonNetBytes = false;


        public static float AutoPullMapInvertSecond = 10f; // 自动刷新 地图 间隔

        public static bool AllowOccupyEnclave = true; // 允许占领
        public static bool BlockLastViewPointPosition = false; // 阻止设置上一次的灵视位置

        public static bool RefreshAllWhenOccupy = false; // 占领 刷新所有地图格子
        /// <summary>
        /// This is the palette indexed by color number; both ColorNumberToColor and
        /// ColorToColorNumber use the array position as the number.
        /// </summary>
        private static readonly Color32[] _ColorPrefab = new Color32[15]
        {
            new Color32(0xFF, 0xFF, 0xFF, 0xFF), //0-白
            new Color32(0x8D, 0x8D, 0x8D, 0xFF), //1-浅灰
            new Color32(0x4A, 0x4A, 0x4A, 0xFF), //2-灰
            new Color32(0x00, 0x00, 0x00, 0xFF), //3-黑
            new Color32(0xB9, 0x22, 0x29, 0xFF), //4-红
            new Color32(0XC7, 0X6B, 0x28, 0xFF), //5-橙色
            new Color32(0xCC, 0x8B, 0x27, 0xFF), //6-浅橙色
            new Color32(0xDD, 0xCD, 0x22, 0xFF), //7-黄
            new Color32(0X60, 0X9F, 0x37, 0XFF), //8-绿
            new Color32(0x45, 0x25, 0x68, 0XFF), //9-紫
            new Color32(0X21, 0X31, 0X6F, 0XFF), //10-蓝
            new Color32(0X01, 0X50, 0X25, 0XFF), //11-墨绿
            new Color32(0X00, 0X8A, 0X8A, 0xFF), //12-青
            new Color32(0X01, 0X88, 0X4E, 0xFF), //13-绿色
            new Color32(0X7F, 0X1E, 0X6B, 0XFF), //14-紫红
        };
        public static Color32 ColorNumberToColor(int colorNumber)
        {
            // Numbers at or past the table length, such as 15, get the magenta fallback instead of
            // an index error.
            if (colorNumber >= _ColorPrefab.Length) return FALLBACKCOLOR;
            return _ColorPrefab[colorNumber];
        }

        public static ushort? ColorToColorNumber(Color32 color32)
        {
            // A match needs all four channels equal, so a color with a different alpha is not
            // found, and the first matching index wins.
            var idx = Array.FindIndex(_ColorPrefab, v =>
            {
                return v.r == color32.r && v.g == color32.g && v.b == color32.b && v.a == color32.a;
            });
            // Returns null when no entry matches, so callers must handle colors outside the
            // palette.
            return idx>=0?(ushort)idx:null;
        }


        /// <summary>
        /// IP地址
        /// </summary>
        public static string LogAdress = "192.168.31.248";

        public static bool EnableI18NAtFirst = false;
        public static bool EnableVersionVerification = false;
        
        public static bool LongTouchIgnoreTouching = true;
        
        /// <summary>
        /// 长触超时判定相隔
        /// </summary>
        public static float LongTouchTimeoutSecond
        {
            get => 0;
            set {}
        }

        public static bool CameraBreath
        {
            // An unset preference (null) reads as true.
            get => GamePlayerPrefs.IsCameraBreath ?? true;
            set => GamePlayerPrefs.IsCameraBreath = value;
        }

        public static string GetOrGenerateAccount()
        {
            // ForceUser, when set, overrides the stored name and is never saved.
            if (ForceUser != null)
            {
                return ForceUser;
            }

            var username = GamePlayerPrefs.GetAccountUserName();
            if (username != null) return username;
            // On first run a new GUID's 16 bytes become 24 Base64 characters. Stripping the
            // trailing '==' leaves 22, and the name is saved so later calls return the same one.
            username = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
            GamePlayerPrefs.SetAccountUserName(username);
            return username;
        }

        public static float LongTouchMaxOffset
        {
            get => GamePlayerPrefs.LongTouchMaxOffset;
            set => GamePlayerPrefs.LongTouchMaxOffset = value;
        }

        /// <summary>
        /// 异步检查 游戏数据 如果越界 重合 等.
        /// </summary>
        public static bool CheckIfMapDataIsOutofRange = false;

        public static string LanguageCode
        {
            get => I18N.Instance.AreaCode;
            set
            {
                // The new code is stored on I18N and persisted, then strings are reloaded. Reload
                // replaces duplicate keys, so the new language overwrites shared keys, but keys
                // found only in the old language remain.
                I18N.Instance.AreaCode = value;
                GamePlayerPrefs.LanguageSetting = value;
                I18N.Instance.Reload();
            }
        }

        /// <summary>
        /// 异步处理帧 dt
        /// </summary>
        public static float ParserMapYieldTimespan  = 0.020833334f;
        public static float ParserMapObTimespan = 0.2f;
        public static float FlowTextDefaultValue = 0.2f;

        public static string Version = "1.0.0";
        public static float HandshakeTimeout = 10;
    }
}
