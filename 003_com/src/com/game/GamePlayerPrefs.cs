/*
 * Wraps Unity PlayerPrefs with typed getters and setters for per-player, per-map and global
 * settings. Keys are built from a shared root and slash-separated parts, and some include a player
 * or map id so each combination gets its own entry. Getters with nullable results check HasKey
 * first and return null when nothing was stored, so callers can tell an unset value from a real
 * one. Only the IsCameraBreath setter calls PlayerPrefs.Save.
 */
using JetBrains.Annotations;
using UnityEngine;
using com.game.config;
using com.syrorel.util;

namespace com.game
{
    public static class GamePlayerPrefs
    {
        /// <summary>
        /// Used in the constant keys; the interpolated keys in the methods write '/' directly,
        /// giving the same layout.
        /// </summary>
        private const string SPLIT_SIGN = "/";

        private const string SVAEROOT = "SaveDoc";

        private const string LOCAL_LAST_PLAYED_MAPID = "LocalLastPlayedMapID";
        private const string ACCOUNT_USERNAME = "Account";
        private const string ACCOUNT_USERNAME_PATH = SVAEROOT + SPLIT_SIGN + ACCOUNT_USERNAME;

        private const string LAST_VIEW_POINT = "LastViewPointCoordinates";

        private const string CONFIG_CAMERABREATH = SVAEROOT + SPLIT_SIGN + "IsCameraBreath";

        private const string LANGUANGE_SETTING = SVAEROOT + SPLIT_SIGN + "LanguageSetting";
        private const string LONGTOUCH_TIMEOUT_SEC = SVAEROOT + SPLIT_SIGN + "LongTouchTimeoutSecond";
        private const string LONGTOUCH_MAXOFFSET = SVAEROOT + SPLIT_SIGN + "LongTouchMaxOffset";
        /// <summary>
        /// Unlike the prefixed keys above, this one has no root prefix.
        /// </summary>
        private const string ENABLE_DOUBLETOUCHOCCUPY = "EnableDoubleTouchOccupy";

        /// <summary>
        /// Stored at the top level, without the root prefix.
        /// </summary>
        private const string HASFIRSTREADABOUT = "HasFirstReadAbout";



        //整數代表 玩家的 id
        public static int? GetLocalLastPlayedMapID(int playerID)
        {
            // Key layout is root/playerID/name; for example, player 7 gives
            // SaveDoc/7/LocalLastPlayedMapID. The setter builds the same string.
            var key = $"{SVAEROOT}/{playerID}/{LOCAL_LAST_PLAYED_MAPID}";
            if (PlayerPrefs.HasKey(key))
            {
                return PlayerPrefs.GetInt(key);
            }
            // Null means no map was ever stored for this player, which keeps it distinct from a
            // stored map id of 0.
            return null;
        }
        
        public static void SetLocalLastPlayedMapID(int playerID, int mapID)
        {
            var key = $"{SVAEROOT}/{playerID}/{LOCAL_LAST_PLAYED_MAPID}";
            PlayerPrefs.SetInt(key, mapID);
        }
    
        [CanBeNull]
        public static string GetAccountUserName()
        {
            var key = ACCOUNT_USERNAME_PATH;
            if (PlayerPrefs.HasKey(key))
            {
                return PlayerPrefs.GetString(key);
            }

            // Null means no name has been saved yet.
            return null;
        }
        public static void SetAccountUserName(string userName)
        {
            PlayerPrefs.SetString(ACCOUNT_USERNAME_PATH, userName);
        }

        //x為整數代表 玩家的 id; y 地圖 id
        public static Vector3? GetLastViewPointPosition(int uid, int mid)
        {
            // With this AppConst switch on, stored positions are ignored and null is returned, but
            // SetLastViewPointPosition still writes them.
            if (AppConst.BlockLastViewPointPosition)
            {
                Debug.LogWarning("GetLastViewPointPosition option to null");
                return null;
            }
            // The map id comes before the user id here; for example, uid 3 and mid 12 give
            // SaveDoc/LastViewPointCoordinates/12/3.
            var key = $"{SVAEROOT}/{LAST_VIEW_POINT}/{mid}/{uid}";
            if (PlayerPrefs.HasKey(key))
            {
                // The vector is stored as JSON text, written by SerializeToJson in the setter and
                // read back here.
                return PlayerPrefs.GetString(key).DeserializeFromJson<Vector3>();
            }
            return null;
        }
        

        public static void SetLastViewPointPosition(int uid, int mid, Vector3 vector3)
        {
            var key = $"{SVAEROOT}/{LAST_VIEW_POINT}/{mid}/{uid}";
            var vector3Text = vector3.SerializeToJson();
            PlayerPrefs.SetString(key, vector3Text);
        }
        /// <summary>
        /// Three states: null when never set, otherwise stored as int 1 for true and 0 for false.
        /// Assigning null deletes the key, and every assignment saves immediately.
        /// </summary>
        public static bool? IsCameraBreath
        {
            get
            {
                if (PlayerPrefs.HasKey(CONFIG_CAMERABREATH))
                {
                    return PlayerPrefs.GetInt(CONFIG_CAMERABREATH) == 1;
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    PlayerPrefs.DeleteKey(CONFIG_CAMERABREATH);
                }
                else
                {
                    PlayerPrefs.SetInt(CONFIG_CAMERABREATH, value.Value ? 1 : 0);
                }

                PlayerPrefs.Save();
            }
        }

        public static string LanguageSetting
        {
            // Null is passed as the default for a missing key, so an unset language is not
            // mistaken for a chosen one.
            get => PlayerPrefs.GetString(LANGUANGE_SETTING, null);
            set => PlayerPrefs.SetString(LANGUANGE_SETTING, value);
        }

        public static float LongTouchMaxOffset
        {
            // Defaults to 10 when no value has been stored.
            get => PlayerPrefs.GetFloat(LONGTOUCH_MAXOFFSET, 10);
            set => PlayerPrefs.SetFloat(LONGTOUCH_MAXOFFSET, value);
        }



        /// <summary>
        /// The flag is whether the key exists, not its value: setting true writes 1, and setting
        /// false deletes the key.
        /// </summary>
        public static bool HasFirstReadAbout
        {
            get => PlayerPrefs.HasKey(HASFIRSTREADABOUT);
            set
            {
                if (value)
                {
                    PlayerPrefs.SetInt(HASFIRSTREADABOUT, 1);
                }
                else
                {
                    PlayerPrefs.DeleteKey(HASFIRSTREADABOUT);
                }
            }
        }
    }
}
