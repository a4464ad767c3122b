using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The boot scene: the Loader reads the bundles from the build configuration, fetches each one through
    // the driver of its location (a file:// folder stands for the server), then loads the main menu.
    public class LoaderTests : GameTest
    {
        /// <summary>
        /// Folder that plays the download server; each test writes into it only the bundle files it
        /// wants found.
        /// </summary>
        private readonly string _server;

        public LoaderTests()
        {
            _server = Path.Combine(SaveFolder, "server");
            Directory.CreateDirectory(_server);
        }

        private static void Config(string name, string value)
        {
            BuildConfigVariables.Instance.SetOverrideVariable(name, value);
        }

        private static void Bundle(string name, string location)
        {
            // Fills slot 1 of the numbered bundle variables; TwoBundles sets slot 2 by hand, so a
            // single-bundle test leaves slot 2 unset.
            Config("valbezo.authoring.asset.bundle.name.1", name);
            Config("valbezo.authoring.asset.bundle.location.1", location);
        }

        /// <summary>
        /// Reads a private instance field of Loader by name; if the field is renamed, GetField
        /// returns null and the call throws a NullReferenceException, failing the test.
        /// </summary>
        private static T Field<T>(Loader loader, string name) => (T)typeof(Loader).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loader);

        /// <summary>
        /// activeSelf looks at the popup's own GameObject only, not at whether its parents are
        /// active.
        /// </summary>
        private static bool RetryPopupShown(Loader loader) => Field<UIPanel>(loader, "_retryOrAbortPopup").gameObject.activeSelf;

        [Fact]
        public void TheDefaultDriverReadsTheBundleAtTheSimpleBaseUrlThenTheMainMenuLoads()
        {
            File.WriteAllText(Path.Combine(_server, "Menus.unity3d"), "bundle");
            Bundle("Menus.unity3d", "server");
            Config("valbezo.downloader.simple.base.url", "file://" + _server);

            Loader loader = Add<Loader>("Loader");
            PlayerLoop.Frame();
            Assert.Equal("Loader_Description", Field<UILabel>(loader, "_loadingLabelDesc").KeyLoc);
            // The three percentages asserted in this file agree with loaded weight over total
            // weight, scaled to 80%: 1 of 1 gives 80%, 1 of 2 gives 40%, and 0.5 of 2 gives 20%.
            Assert.Equal("80%", Field<UILabel>(loader, "_loadingLabelPercent").text);
            PlayerLoop.Run(2);

            Assert.Equal("MainMenu", Application.loadedLevelName);
            // Unity's overloaded == reports a destroyed object as equal to null, so this checks
            // that the Loader is gone once the main menu has loaded.
            Assert.True(loader == null);
        }

        private Loader TwoBundles(string firstWeight, string secondWeight)
        {
            // Only A is written to the server; B stays missing, so the second download fails and
            // callers can follow the retry path.
            File.WriteAllText(Path.Combine(_server, "A.unity3d"), "bundle");
            // Slot 2 is set by hand because Bundle only writes slot 1.
            Config("valbezo.authoring.asset.bundle.name.2", "B.unity3d");
            Config("valbezo.authoring.asset.bundle.location.2", "server");
            Bundle("A.unity3d", "server");
            Config("valbezo.authoring.asset.bundle.weight.1", firstWeight);
            Config("valbezo.authoring.asset.bundle.weight.2", secondWeight);
            Config("valbezo.downloader.simple.base.url", "file://" + _server);
            Loader loader = Add<Loader>("Loader");
            // Marks whether the first download is done or the second has started.
            PlayerLoop.Frame(); // the first bundle is loaded, the second one (not on the server yet) starts
            return loader;
        }

        [Fact]
        public void TheProgressIsTheShareOfTheTotalWeightLoaded()
        {
            // Empty weights count the two bundles equally, so one loaded bundle out of two gives
            // 40%.
            Loader loader = TwoBundles("", "");
            Assert.Equal("40%", Field<UILabel>(loader, "_loadingLabelPercent").text);
        }

        [Fact]
        public void AWeightWithADecimalPointIsReadWhateverTheDeviceLocale()
        {
            CultureInfo locale = CultureInfo.CurrentCulture;
            // French formatting uses a comma as the decimal separator, so parsing "0.5" with the
            // current culture would fail or misread it; the asserted 20% (0.5 out of 0.5 + 1.5)
            // shows the weights are parsed independently of the culture.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Loader loader = TwoBundles("0.5", "1.5");
                Assert.Equal("20%", Field<UILabel>(loader, "_loadingLabelPercent").text);
            }
            finally
            {
                // Restored in finally so a failing assertion does not leave later tests running
                // under the French culture.
                CultureInfo.CurrentCulture = locale;
            }
        }

        [Fact]
        public void TheGartaroDriverAsksTheIndexForTheVersionedFileOnTheChosenBaseUrl()
        {
            string dorlato = Path.Combine(_server, "dorlato");
            Directory.CreateDirectory(dorlato);
            // The file name is the whole request expected from the driver, query string included:
            // the versioned name is "v" plus the version plus the bundle name, asked of index.php
            // with the app key.
            File.WriteAllText(Path.Combine(dorlato, "index.php?key=APPKEY&file=v7Menus.unity3d"), "bundle");
            Bundle("Menus.unity3d", "gartaro");
            Config("valbezo.authoring.asset.bundle.version", "7");
            // The plain gartaro base URL points at the server folder, which holds no bundle, so
            // the load only succeeds if the enabled dorlato URL is used.
            Config("valbezo.downloader.gartaro.base.url", "file://" + _server);
            Config("valbezo.downloader.gartaro.dorlato.base.url", "file://" + dorlato);
            Config("valbezo.downloader.gartaro.dorlato.enabled", "true");
            Config("valbezo.downloader.gartaro.appkey", "APPKEY");

            Add<Loader>("Loader");
            PlayerLoop.Run(3);

            Assert.Contains("[Downloader] Reading asset bundle 'v7Menus.unity3d' from 'file://" + dorlato + "', version=7", Log.ToString());
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }

        [Fact]
        public void AMissingBundleShowsErrorAndTheRetryPopupThenARetryLoadsIt()
        {
            Bundle("Menus.unity3d", "server");
            Config("valbezo.downloader.simple.base.url", "file://" + _server);

            Loader loader = Add<Loader>("Loader");
            // With the file absent, the download fails within these frames: the popup is up, the
            // percent label reads Error, and loadedLevelName is still empty because no level has
            // loaded.
            PlayerLoop.Run(3);
            Assert.True(RetryPopupShown(loader));
            Assert.Equal("Error", Field<UILabel>(loader, "_loadingLabelPercent").text);
            Assert.Equal("", Application.loadedLevelName);

            File.WriteAllText(Path.Combine(_server, "Menus.unity3d"), "bundle");
            // OnRetryClick hides the popup at once, before any frame runs; the file written just
            // above is found on the next attempt.
            loader.SendMessage("OnRetryClick");
            Assert.False(RetryPopupShown(loader));
            PlayerLoop.Run(3);
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }

        [Fact]
        public void ARetryAfterALaterBundleFailedLoadsTheEarlierOnesAgainThenTheMainMenu()
        {
            Loader loader = TwoBundles("", "");
            // Two frames after TwoBundles, the failure of the missing B raises the popup.
            PlayerLoop.Run(2);
            Assert.True(RetryPopupShown(loader));

            File.WriteAllText(Path.Combine(_server, "B.unity3d"), "bundle");
            loader.SendMessage("OnRetryClick");
            PlayerLoop.Run(3);
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }

        [Fact]
        public void ABundleInTheApkCannotBeRetriedAndAbortQuits()
        {
            // No base URL is configured for the apk location; the load still ends on the retry
            // popup within two frames.
            Bundle("Menus.unity3d", "apk");

            Loader loader = Add<Loader>("Loader");
            PlayerLoop.Run(2);
            Assert.True(RetryPopupShown(loader));
            // The can't-retry label starts hidden; a retry click leaves the popup up and shows
            // this label instead of starting a new load.
            Assert.False(Field<UILabel>(loader, "_cantRetryLabel").gameObject.activeSelf);

            loader.SendMessage("OnRetryClick");
            Assert.True(RetryPopupShown(loader));
            Assert.True(Field<UILabel>(loader, "_cantRetryLabel").gameObject.activeSelf);

            // Abort asks the application to quit, which PlayerLoop records in QuitRequested.
            loader.SendMessage("OnAbortClick");
            Assert.True(PlayerLoop.QuitRequested);
        }

        [Fact]
        public void AGooglePlayRetryLoadsTheBundleAgainOnceTheGameIsBack()
        {
            Bundle("Menus.unity3d", "googleplay");
            Loader loader = Add<Loader>("Loader");
            PlayerLoop.Run(2);
            loader.SendMessage("OnRetryClick");
            // After a googleplay retry, pausing hides the popup, and nothing fails again while the
            // pause lasts.
            loader.SendMessage("OnApplicationPause", true);
            PlayerLoop.Run(2);
            Assert.False(RetryPopupShown(loader));

            // Resuming starts the load again; with no expansion file present it fails once more
            // and the popup comes back.
            loader.SendMessage("OnApplicationPause", false);
            PlayerLoop.Run(2);
            Assert.True(RetryPopupShown(loader)); // loaded again; the expansion file is still missing
        }

        [Fact]
        public void WithNoBundleConfiguredTheMainMenuLoadsAtOnce()
        {
            // No bundle variables are set, so there is nothing to fetch and two frames are enough
            // to reach the main menu.
            Add<Loader>("Loader");
            PlayerLoop.Run(2);
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }
    }
}
