using System;
using System.IO;
using System.Linq;
using Delta.Core.Asset_Bundle;
using Delta.Core.GameTime;
using Delta.Core.Language.Code;
using Delta.Core.Parse;
using Delta.Webview;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The in-world jobs of 004 whose classes build today: game time, the software keyboard of the
    /// webview, language texts and codes, the asset bundle cache.
    /// </summary>
    [Collection("engine")]
    public class WorldTests : IDisposable
    {
        public WorldTests()
        {
            EngineLoop.Reset();
            EngineLoop.TimeStep = 0.25f;
        }

        public void Dispose()
        {
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
        }

        [Fact]
        public void GameTimeFollowsTheServerTimeAsFramesPass()
        {
            var gameTime = GameTimeManager.Instance;
            EngineLoop.RunFrames(3);
            gameTime.SetRequestTimeByUnixTime(1700000000);
            EngineLoop.RunFrames(10);

            Assert.Equal(1700000002, gameTime.GetGameUnixTime());
            Assert.Equal(1700000002, GameTimeManager.GetUnixTimeByDataTime(GameTimeManager.GetDateTimeByUnixTime(gameTime.GetGameUnixTime())));
        }

        [Fact]
        public void SoftwareKeyboardGivesTheTextOnlyWhenTypingIsDone()
        {
            // This device has no on-screen keyboard: opening one is refused.
            SoftwareKeyboard.touchScreenKeyboard = null;
            Assert.False(SoftwareKeyboard.Open("url"));
            Assert.True(SoftwareKeyboard.IsEnd());

            SoftwareKeyboard.touchScreenKeyboard = TouchScreenKeyboard.Open("https://");
            SoftwareKeyboard.touchScreenKeyboard.text = "https://127.0.0.1/";
            Assert.False(SoftwareKeyboard.IsEnd());
            Assert.Equal("", SoftwareKeyboard.GetResultString());

            SoftwareKeyboard.touchScreenKeyboard.status = TouchScreenKeyboard.Status.Done;
            Assert.True(SoftwareKeyboard.IsEnd());
            Assert.Equal("https://127.0.0.1/", SoftwareKeyboard.GetResultString());

            SoftwareKeyboard.touchScreenKeyboard.status = TouchScreenKeyboard.Status.Canceled;
            Assert.Equal("", SoftwareKeyboard.GetResultString());
        }

        [Fact]
        public void LanguageTextsFillPlaceholdersInOrderAndLanguagesMapToCodes()
        {
            Assert.Equal("Alice has 3 [%s]", new LanguageParser().Parse("[%s] has [%s] [%s]", "Alice", 3));

            var iso = new ISO();
            Assert.Equal("en", iso.GetCode(SystemLanguage.English));
            Assert.Equal("zh_tw", iso.GetCode(SystemLanguage.ChineseTraditional));
            Assert.Equal("ja", iso.GetCode(SystemLanguage.Unknown));
            Assert.Equal(iso.SupportedLanguages().Length, iso.SupportedLanguages().Select(iso.GetCode).Distinct().Count());
        }

        [Fact]
        public void BundleCacheUnloadsABundleAndItsDependenciesWithTheLastReference()
        {
            string root = Path.Combine(Path.GetTempPath(), "world-bundles-" + Guid.NewGuid().ToString("N"));
            AssetBundle Make(string name)
            {
                Directory.CreateDirectory(Path.Combine(root, name));
                File.WriteAllText(Path.Combine(root, name, "note.txt"), name);
                return AssetBundle.LoadFromFile(Path.Combine(root, name));
            }
            var avatar = Make("Avatar_A");
            var shared = Make("Shared");
            AssetBundleCache.AllUnload(false);
            AssetBundleCache.AddAssetBundle(avatar);
            AssetBundleCache.AddAssetBundle(shared);
            AssetBundleCache.SetDependencyAssetBundles(avatar, new[] { shared });
            AssetBundleCache.AddReferencedCount(avatar);
            AssetBundleCache.AddReferencedCount(avatar);
            AssetBundleCache.AddReferencedCount(shared);

            Assert.Same(avatar, AssetBundleCache.GetAssetBundle("avatar_a"));
            AssetBundleCache.Unload("Avatar_A", true);
            Assert.True(AssetBundleCache.Contains("Avatar_A"));
            Assert.False(AssetBundleCache.Contains("Shared"));
            AssetBundleCache.Unload("Avatar_A", true);
            Assert.False(AssetBundleCache.Contains("Avatar_A"));
            Assert.DoesNotContain(avatar, AssetBundle.GetAllLoadedAssetBundles());
            Directory.Delete(root, true);
        }
    }
}
