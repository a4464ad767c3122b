/*
 * Builds the debug console from its JSON resource and taps its GUI buttons one frame at a time.
 * Each test checks what a command page reaches: the shop's coins, a log line, the loaded language
 * or a Facebook post attempt. Every test but the first turns the console on by writing the build
 * configuration key into the platform bridge's private dictionary before the console is made.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The debug console: GUI button pages read from the shipped JSON (category, command, arguments), each command sent
    // to the handler scripts beside it; only in a build whose configuration asks for it.
    public class DebugConsoleTests : GameTest
    {
        public DebugConsoleTests()
        {
            Host.Boot.Start();
        }

        private static GameObject Console()
        {
            // Made inactive so the JSON can be assigned before activation runs the components'
            // startup.
            GameObject console = Make("DebugConsole", false, typeof(DebugConsole), typeof(DebugConsoleShop), typeof(DebugConsoleFacebook), typeof(DebugConsoleUtils));
            console.GetComponent<DebugConsole>()._consoleCommandsJson = Resources.Load<TextAsset>("Debug/ConsoleCommands");
            console.SetActive(true);
            return console;
        }

        private static void Tap(string button)
        {
            PlayerLoop.ClickGuiButton(button);
            PlayerLoop.Frame();
        }

        [Fact]
        public void WithoutTheDebugBuildSwitchTheConsoleRemovesItself()
        {
            GameObject console = Console();
            PlayerLoop.Frame();
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(console == null);
        }

        [Fact]
        public void AConsoleCommandIsReachedThroughItsCategoryAndArgumentPages()
        {
            Get<Dictionary<string, string>>(PlatformBridge.Instance, "_buildConfig")["com.valbezo.game.debug.displayConsole"] = "true";
            Console();
            Tap("Debug");
            // Tapping Debug opens the console and blocks all other UI input until it is tapped
            // again.
            Assert.True(UICamera.DisableAllInputs);

            Tap("Shop");
            Tap("FreeMoneyShop");
            // Shop, then FreeMoneyShop, then the 1000 argument page adds 1000 dollars.
            Tap("1000");
            Assert.Equal(1000, Shop.Instance.GetShopItem("Dollars").OwnedCount);

            Tap("Shop");
            Tap("ShopIsEnabled");
            Assert.Contains("Shop.IsEnabled() returned: True", Log.ToString());
            Tap("Debug");
            Assert.False(UICamera.DisableAllInputs);
        }

        [Fact]
        public void SwitchLangLoadsTheTextsOfTheLanguageItNames()
        {
            Get<Dictionary<string, string>>(PlatformBridge.Instance, "_buildConfig")["com.valbezo.game.debug.displayConsole"] = "true";
            Console();
            Tap("Debug");
            Tap("Utils");
            Tap("SwitchLang");
            Tap("fre");
            try
            {
                Assert.Equal("Jouer", LocManager.GetLocalisation("Menu_Play"));
            }
            finally
            {
                // Switches back to English even when the French check fails, so later tests see
                // English texts.
                Tap("Utils");
                Tap("SwitchLang");
                Tap("eng");
            }
            Assert.Equal("Play", LocManager.GetLocalisation("Menu_Play"));
        }

        [Fact]
        public void PostImagePostsTheScreenshotOnceItIsWritten()
        {
            Get<Dictionary<string, string>>(PlatformBridge.Instance, "_buildConfig")["com.valbezo.game.debug.displayConsole"] = "true";
            Console();
            Tap("Debug");
            Tap("Facebook");
            Tap("FacebookWebDialogFeed");
            Tap("PostImage");
            // Two steps give the screenshot time to be written before it is posted.
            PlayerLoop.Run(2);
            Assert.Contains("[Facebook] PostImage failed", Log.ToString()); // posted; there is no session on this player
        }
    }
}
