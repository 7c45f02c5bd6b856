using System;
using System.Collections.Generic;
using System.IO;
using com.game;
using com.game.i18n;
using UnityEngine;
using Xunit;

namespace tests.game {
	public class I18NTests : GameTest {
		const string Key = "扩张点不足";

		static I18N Enabled() => new I18N { Enable = true };

		[Theory]
		[InlineData(null, "zh-CN")]
		[InlineData("en-US", "en-US")]
		public void InitTakesThePlayersOrTheSystemLanguageAndFallsBackToEnglish(string setting, string area) {
			if (setting != null) GamePlayerPrefs.LanguageSetting = setting;
			var lang = Application.systemLanguage;
			Application.systemLanguage = SystemLanguage.ChineseSimplified;
			try {
				var i = Enabled();
				Assert.Equal(area, i.AreaCode);
				Assert.Equal(("Not enough expand points", "nokey"), (i[Key], i["nokey"]));
				i.Enable = false;
				Assert.Equal(Key, i[Key]);
			}
			finally {
				Application.systemLanguage = lang;
			}
		}

		[Theory]
		[InlineData(I18N.KeyPolicy.Ignore, "old")]
		[InlineData(I18N.KeyPolicy.Replace, "Not enough expand points")]
		[InlineData(I18N.KeyPolicy.Throw, null)]
		public void LoadKeyPolicies(I18N.KeyPolicy policy, string value) {
			var buff = new Dictionary<string, string> { [Key] = "old" };
			if (value == null) {
				Assert.StartsWith("same key found.at Resources/I18N/en-US.txt:2", Assert.Throws<Exception>(() => Enabled().Load(buff, "en-US", policy)).Message);
				return;
			}
			Enabled().Load(buff, "en-US", policy);
			Assert.Equal((value, "Choose a colour first"), (buff[Key], buff["请选择涂鸦的颜色"]));
		}

		[Fact]
		public void LoadSkipsShortLinesAndReloadReplaces() {
			var dir = Directory.CreateDirectory(Path.Combine(Temp, "Resources", "Resources", "I18N"));
			File.Copy(Path.Combine(Application.dataPath, "Resources", "Resources", "I18N", "en-US.txt"), Path.Combine(dir.FullName, "en-US.txt"));
			File.WriteAllText(Path.Combine(dir.FullName, "xx-XX.txt"), "a 1\nshort\n\nb 2 extra\n" + Key + " X\n");
			var data = Application.dataPath;
			Application.dataPath = Temp;
			try {
				var i = Enabled();
				var buff = new Dictionary<string, string>();
				i.Load(buff, "xx-XX");
				Assert.Equal("a=1 b=2 extra " + Key + "=X", string.Join(" ", System.Linq.Enumerable.Select(buff, kv => kv.Key + "=" + kv.Value)));
				Assert.Throws<FileLoadException>(() => i.Load(buff, "nope"));
				i.AreaCode = "xx-XX";
				i.Reload();
				Assert.Equal(("X", "1", "Connection failed!"), (i[Key], i["a"], i["链接服务器失败！"]));
			}
			finally {
				Application.dataPath = data;
			}
		}
	}
}
