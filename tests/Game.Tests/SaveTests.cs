/*
 * Checks that UserSettings keeps values across a restart only once they are synchronized, that a
 * key stored under ENV_CRYPTED never shows by name in UserSettings.json, and that a lookup fails
 * for a missing key or a value of another type. Every test works on the shared
 * UserSettings.Instance, and the file is read from GameTest's SaveFolder.
 */
using UnityEngine;
using Valbezo.Game;
using Xunit;

namespace Game.Tests
{
    public class SaveTests : GameTest
    {
        [Fact]
        public void ValuesSynchronizedAreReadBackAfterARestart()
        {
            UserSettings save = UserSettings.Instance;
            // One value per dictionary and per stored type (int, float, bool, int, Vector3), so
            // each dictionary's round trip through the file is checked.
            save.SetStoredValue(EEnvDict.ENV_GLOBAL, "totalXp", 120);
            save.SetStoredValue(EEnvDict.ENV_SETTINGS, "MusicVolume", 0.25f);
            save.SetStoredValue(EEnvDict.E_PLAYERENV, "SplashFirstStart", true);
            save.SetStoredValue(EEnvDict.ENV_CRYPTED, "PowerRifle", 1);
            save.SetStoredValue(EEnvDict.ENV_DEFAULT, "Vect", new Vector3(10f, 15f, 20f));
            save.Synchronize();
            // Changed after Synchronize, so Restore must bring back 120 and not 999: only what was
            // synchronized survives.
            save.SetStoredValue(EEnvDict.ENV_GLOBAL, "totalXp", 999);

            save.Restore();

            int xp, rifle;
            float volume;
            bool splash;
            // Initialized because the Vector3 getter takes it by ref rather than out.
            Vector3 vect = Vector3.zero;
            Assert.True(save.GetStoredValue(EEnvDict.ENV_GLOBAL, "totalXp", out xp));
            Assert.Equal(120, xp);
            Assert.True(save.GetStoredValue(EEnvDict.ENV_SETTINGS, "MusicVolume", out volume));
            Assert.Equal(0.25f, volume);
            Assert.True(save.GetStoredValue(EEnvDict.E_PLAYERENV, "SplashFirstStart", out splash) && splash);
            Assert.True(save.GetStoredValue(EEnvDict.ENV_CRYPTED, "PowerRifle", out rifle));
            Assert.Equal(1, rifle);
            Assert.True(save.GetStoredValue(EEnvDict.ENV_DEFAULT, "Vect", ref vect));
            Assert.Equal(new Vector3(10f, 15f, 20f), vect);
        }

        [Fact]
        public void TheOwnedItemsAreNotReadableInTheSaveFile()
        {
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_CRYPTED, "userHasBoughtSomething", true);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "TotalScore", 4200);
            UserSettings.Instance.Synchronize();
            // The raw text of the file: the ENV_GLOBAL key appears in it, while the ENV_CRYPTED
            // key must not appear by name.
            string file = System.IO.File.ReadAllText(System.IO.Path.Combine(SaveFolder, "UserSettings.json"));
            Assert.Contains("TotalScore", file);
            Assert.DoesNotContain("userHasBoughtSomething", file);
        }

        [Fact]
        public void AValueMissingOrOfAnotherTypeIsNotFound()
        {
            int count;
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "SoundVolume", 0.5f);
            Assert.False(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "nothing", out count));
            // The key exists but holds a float, and asking for an int returns false instead of
            // converting 0.5 to an int.
            Assert.False(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_SETTINGS, "SoundVolume", out count));
        }
    }
}
