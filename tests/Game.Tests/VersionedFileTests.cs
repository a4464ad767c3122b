/*
 * Tests the downloadable shop catalogue. A version file and a catalogue are written into a local
 * folder that the build config points the shop server URL at; the game is then booted, the player
 * loop is run and the game is restarted. A downloaded catalogue is saved during one session and
 * only read at the next start. An unencrypted one is not saved. A failed download is retried once
 * the stored next-check time is reset, and a negative version brings back the bundled catalogue.
 */
using System;
using System.IO;
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;

namespace Game.Tests
{
    // The distant shop catalogue (VersionedFileManager through DistantDownloader): a file:// folder stands for
    // the server named by "valbezo.shop.server.url"; it holds ShopCatalogueversion and the encrypted
    // ShopCataloguedownloaded.xml.
    public class VersionedFileTests : GameTest
    {
        private readonly string _server;
        /// <summary>
        /// The bundled catalogue text is the base for every modified catalogue, and in one test it
        /// is served as is, without encryption.
        /// </summary>
        private readonly string _localCatalogue = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Shop", "ShopCatalogue.xml"));

        public VersionedFileTests()
        {
            _server = Path.Combine(SaveFolder, "server");
            Directory.CreateDirectory(_server);
            // Set in the constructor, so every test finds the folder configured as the server
            // before the game boots.
            BuildConfigVariables.Instance.SetOverrideVariable("valbezo.shop.server.url", "file://" + _server + "/");
        }

        private void Serve(string version, string catalogue)
        {
            File.WriteAllText(Path.Combine(_server, "ShopCatalogueversion"), version);
            File.WriteAllText(Path.Combine(_server, "ShopCataloguedownloaded.xml"), catalogue);
        }

        /// <summary>
        /// Only the BigLottery entry's price changes, from 300 to the given value, before
        /// encryption and Base64 encoding; if the bundled entry's attributes differ from the
        /// searched text, Replace changes nothing and the price stays 300.
        /// </summary>
        private string CatalogueWithLotteryAt(int price)
        {
            return EncryptorDecryptor.Instance.EncryptAndBase64(_localCatalogue.Replace(
                "name=\"BigLottery\" consumable=\"true\" buyable=\"true\" price=\"300\"",
                "name=\"BigLottery\" consumable=\"true\" buyable=\"true\" price=\"" + price + "\""));
        }

        private static int LotteryPrice() => Shop.Instance.GetShopItem("BigLottery").Price();

        /// <summary>
        /// Quits, resets the player loop and boots again; a catalogue saved in an earlier session
        /// is expected to take effect here.
        /// </summary>
        private static void Restart()
        {
            Application.Quit();
            PlayerLoop.Reset();
            Host.Boot.Start();
        }

        [Fact]
        public void ANewerCatalogueIsDownloadedOnceADayAndUsedFromTheNextStart()
        {
            Serve("2", CatalogueWithLotteryAt(120));
            Host.Boot.Start();
            PlayerLoop.Run(2);
            // Version 2 is downloaded during this session, yet the price read now is still the
            // bundled 300.
            Assert.Equal(300, LotteryPrice());
            Assert.True(File.Exists(Path.Combine(SaveFolder, "ShopCataloguedownloaded.xml")));

            // Version 3 is served before the restart, but the game uses the saved version 2
            // catalogue (price 120), and the saved version stays 2 because no new check runs that
            // soon.
            Serve("3", CatalogueWithLotteryAt(99));
            Restart();
            PlayerLoop.Run(2);
            Assert.Equal(120, LotteryPrice());
            Assert.Equal("2", File.ReadAllText(Path.Combine(SaveFolder, "ShopCatalogueversion")));
        }

        [Fact]
        public void ACatalogueThatIsNotEncryptedIsRefusedAndTheLocalOneStays()
        {
            Serve("2", _localCatalogue.Replace("price=\"300\"", "price=\"1\""));
            Host.Boot.Start();
            PlayerLoop.Run(2);
            Assert.False(File.Exists(Path.Combine(SaveFolder, "ShopCataloguedownloaded.xml")));

            Restart();
            Assert.Equal(300, LotteryPrice());
        }

        [Fact]
        public void ANewVersionWhoseCatalogueFailedToDownloadIsDownloadedAgainTheNextDay()
        {
            File.WriteAllText(Path.Combine(_server, "ShopCatalogueversion"), "2");
            Host.Boot.Start();
            PlayerLoop.Run(2);

            Serve("2", CatalogueWithLotteryAt(120));
            // Zeroing the stored next-check time lets the next boot query the server again instead
            // of waiting a day.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_CRYPTED, "nextSaveTimeShop", "0");
            Restart();
            PlayerLoop.Run(2);
            Restart();
            Assert.Equal(120, LotteryPrice());
        }

        [Fact]
        public void ANegativeVersionSendsTheGameBackToItsLocalCatalogue()
        {
            Serve("2", CatalogueWithLotteryAt(120));
            Host.Boot.Start();
            PlayerLoop.Run(2);

            Serve("-1", "");
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_CRYPTED, "nextSaveTimeShop", "0");
            Restart();
            // Just after the restart the earlier download, priced 120, is still in use; the price
            // goes back to 300 only after a run and a further restart.
            Assert.Equal(120, LotteryPrice());
            PlayerLoop.Run(2);
            Restart();
            Assert.Equal(300, LotteryPrice());
        }
    }
}
