/*
 * Tests settings persistence in the fixture's temporary folder. The I18N tests check that enabling
 * I18N at startup switches texts to en-US, and that changing LanguageCode reloads the language
 * file and is kept for a new I18N. The other tests check that AppConst and GamePlayerPrefs values
 * survive a simulated next run, and that an empty folder gives defaults and a new account. Static
 * settings changed here are reset in finally blocks.
 */
using System.IO;
using com.game;
using com.game.config;
using com.game.i18n;
using tests.lua;
using UnityEngine;
using Xunit;

namespace tests.settings
{
    public class I18NSettingTests : LuaFixture
    {
        [Fact]
        public void WithI18NOnTheGamesTextsComeFromTheLanguageFile()
        {
            // With I18N off, T returns its key unchanged.
            Assert.Equal("扩张点不足", "扩张点不足".T());
            AppConst.LogAdress = "127.0.0.1";
            AppConst.EnableI18NAtFirst = true;
            try
            {
                // Creating the GameObject adds AppMain, whose startup enables I18N and sets the
                // language to en-US.
                new GameObject("AppMain", typeof(AppMain));
                Assert.Equal("en-US", AppConst.LanguageCode);
                Assert.Equal("Connection failed!", "链接服务器失败！".T());
            }
            finally
            {
                AppConst.EnableI18NAtFirst = false;
                I18N.Instance.Enable = false;
            }
        }

        [Fact]
        public void ChangingTheLanguageReloadsAndIsKeptForTheNextRun()
        {
            // The real en-US file is copied into a matching Resources/Resources/I18N tree in Dir,
            // next to a zz file with one "key value" line. dataPath is then pointed at Dir so both
            // files load from there.
            var i18n = Path.Combine(Dir, "Resources", "Resources", "I18N");
            Directory.CreateDirectory(i18n);
            File.Copy(Path.Combine(Application.dataPath, "Resources", "Resources", "I18N", "en-US.txt"), Path.Combine(i18n, "en-US.txt"));
            File.WriteAllText(Path.Combine(i18n, "zz.txt"), "扩张点不足 Zz\n");
            Application.dataPath = Dir;
            try
            {
                I18N.Instance.Enable = true;
                AppConst.LanguageCode = "zz";
                Assert.Equal("Zz", "扩张点不足".T());
                AppConst.LanguageCode = "en-US";
                Assert.Equal("Not enough expand points", "扩张点不足".T());
                // "zz" is left set, so a newly built I18N shows whether the choice was stored.
                AppConst.LanguageCode = "zz";

                var next = new I18N { Enable = true };
                Assert.Equal("zz", next.AreaCode);
                Assert.Equal("Zz", next["扩张点不足"]);
            }
            finally
            {
                AppConst.LanguageCode = "en-US";
                I18N.Instance.Enable = false;
            }
        }
    }

    public class SettingsTests : LuaFixture
    {
        /// <summary>
        /// Captured when the test instance is built, so the finally blocks can restore it.
        /// </summary>
        readonly string forceUser = AppConst.ForceUser;

        /// <summary>PlayerPrefs read again from the file, as in the next run.</summary>
        void NextRun()
        {
            // Reading a key under another folder switches PlayerPrefs there. Switching back makes
            // the values come from Dir's file instead of what this run wrote in memory.
            Application.persistentDataPath = Path.Combine(Dir, "other");
            PlayerPrefs.HasKey("x");
            Application.persistentDataPath = Dir;
        }

        [Fact]
        public void SettingsWrittenInOneRunAreReadInTheNext()
        {
            AppConst.ForceUser = null;
            var account = AppConst.GetOrGenerateAccount();
            AppConst.CameraBreath = false;
            AppConst.LongTouchMaxOffset = 3.5f;
            AppConst.LanguageCode = "zz";
            // The position is stored under the key pair (1,2), so (1,3) reads back null.
            GamePlayerPrefs.SetLastViewPointPosition(1, 2, new Vector3(1.5f, 2, -3));
            GamePlayerPrefs.HasFirstReadAbout = true;
            GamePlayerPrefs.SetLocalLastPlayedMapID(1, 4);
            NextRun();
            try
            {
                Assert.Equal(account, AppConst.GetOrGenerateAccount());
                Assert.False(AppConst.CameraBreath);
                Assert.Equal(3.5f, AppConst.LongTouchMaxOffset);
                Assert.Equal("zz", GamePlayerPrefs.LanguageSetting);
                Assert.Equal(new Vector3(1.5f, 2, -3), GamePlayerPrefs.GetLastViewPointPosition(1, 2));
                Assert.Null(GamePlayerPrefs.GetLastViewPointPosition(1, 3));
                Assert.True(GamePlayerPrefs.HasFirstReadAbout);
                Assert.Equal(4, GamePlayerPrefs.GetLocalLastPlayedMapID(1));
                Assert.Null(GamePlayerPrefs.GetLocalLastPlayedMapID(2));
                // ForceUser overrides the stored account, and BlockLastViewPointPosition hides the
                // stored position.
                AppConst.ForceUser = "forced";
                Assert.Equal("forced", AppConst.GetOrGenerateAccount());
                AppConst.BlockLastViewPointPosition = true;
                Assert.Null(GamePlayerPrefs.GetLastViewPointPosition(1, 2));
            }
            finally
            {
                AppConst.ForceUser = forceUser;
                AppConst.BlockLastViewPointPosition = false;
                AppConst.LanguageCode = "en-US";
            }
        }

        [Fact]
        public void AFreshPlayerGetsDefaultsAndANewAccount()
        {
            AppConst.ForceUser = null;
            var account = AppConst.GetOrGenerateAccount();
            // An empty folder acts as a new player: a different account, CameraBreath on,
            // LongTouchMaxOffset 10 and no language setting.
            Application.persistentDataPath = Path.Combine(Dir, "fresh");
            try
            {
                Assert.NotEqual(account, AppConst.GetOrGenerateAccount());
                Assert.True(AppConst.CameraBreath);
                Assert.Equal(10, AppConst.LongTouchMaxOffset);
                Assert.Null(GamePlayerPrefs.LanguageSetting);
                Assert.False(GamePlayerPrefs.HasFirstReadAbout);
                Assert.Null(GamePlayerPrefs.GetLocalLastPlayedMapID(1));
            }
            finally
            {
                AppConst.ForceUser = forceUser;
            }
        }
    }
}
