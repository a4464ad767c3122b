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
            save.SetStoredValue(EEnvDict.ENV_GLOBAL, "totalXp", 120);
            save.SetStoredValue(EEnvDict.Preferences, "MusicVolume", 0.25f);
            save.SetStoredValue(EEnvDict.E_PLAYERENV, "SplashFirstStart", true);
            save.SetStoredValue(EEnvDict.ENV_CRYPTED, "PowerRifle", 1);
            save.SetStoredValue(EEnvDict.ENV_DEFAULT, "Vect", new Vector3(10f, 15f, 20f));
            save.Synchronize();
            save.SetStoredValue(EEnvDict.ENV_GLOBAL, "totalXp", 999);

            save.Restore();

            int xp, rifle;
            float volume;
            bool splash;
            Vector3 vect = Vector3.zero;
            Assert.True(save.GetStoredValue(EEnvDict.ENV_GLOBAL, "totalXp", out xp));
            Assert.Equal(120, xp);
            Assert.True(save.GetStoredValue(EEnvDict.Preferences, "MusicVolume", out volume));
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
            string file = System.IO.File.ReadAllText(System.IO.Path.Combine(SaveFolder, "UserSettings.json"));
            Assert.Contains("TotalScore", file);
            Assert.DoesNotContain("userHasBoughtSomething", file);
        }

        [Fact]
        public void AValueMissingOrOfAnotherTypeIsNotFound()
        {
            int count;
            UserSettings.Instance.SetStoredValue(EEnvDict.Preferences, "SoundVolume", 0.5f);
            Assert.False(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "nothing", out count));
            Assert.False(UserSettings.Instance.GetStoredValue(EEnvDict.Preferences, "SoundVolume", out count));
        }

        [Fact]
        public void ValuesWrittenUnderOneNameAreReadUnderTheOther()
        {
            UserSettings save = UserSettings.Instance;
            // ScoreManager writes the won flag, MapMenuScreen and TutoInstantiator read it.
            save.SetStoredValue(EEnvDict.ENV_GLOBAL, "Map_04b" + WaveManager.EMission.E_MISSION_EASY, true);
            // The tutorials write their done flags, TutoInstantiator reads them.
            save.SetStoredValue(EEnvDict.Normal, "hasFinishTutoCover", true);
            save.SetStoredValue(EEnvDict.USER_PREFS, "hasFinishTutoVisibilityAndDestructible", true);
            save.SetStoredValue(EEnvDict.E_ENV_DICT_USER_PREF, "hasFinishTutoMachineGun", true);
            // The options screen writes the settings, the audio, music and HUD read them.
            save.SetStoredValue(EEnvDict.Preferences, "SoundVolume", 0.3f);
            save.SetStoredValue(EEnvDict.Preferences, "MusicVolume", 0.6f);
            save.SetStoredValue(EEnvDict.Preferences, "ScreenControl", "Right");
            // InGameAnalyticsSpy writes the statistics, the stats menu reads them.
            save.SetStoredValue(UserSettings.SAVE_ENV, "stats_TROOPER", 12);

            bool won, cover, visibility, machineGun;
            float sound, music;
            string side;
            int troopers;
            Assert.True(save.GetStoredValue(EEnvDict.E_GLOBAL, "Map_04b" + WaveManager.EMission.E_MISSION_EASY, out won) && won);
            Assert.True(save.GetStoredValue(EEnvDict.E_USER, "Map_04b" + WaveManager.EMission.E_MISSION_EASY, out won) && won);
            Assert.True(save.GetStoredValue(EEnvDict.E_USER, "hasFinishTutoCover", out cover) && cover);
            Assert.True(save.GetStoredValue(EEnvDict.E_USER, "hasFinishTutoVisibilityAndDestructible", out visibility) && visibility);
            Assert.True(save.GetStoredValue(EEnvDict.E_USER, "hasFinishTutoMachineGun", out machineGun) && machineGun);
            Assert.True(save.GetStoredValue(EEnvDict.ENV_SETTINGS, "SoundVolume", out sound));
            Assert.True(save.GetStoredValue(EEnvDict.ENV_SETTINGS, "MusicVolume", out music));
            Assert.True(save.GetStoredValue(EEnvDict.E_PREFERENCES_USERSETTINGS, "ScreenControl", out side));
            Assert.True(save.GetStoredValue(EEnvDict.E_UserPersistent, "stats_TROOPER", out troopers));
            Assert.Equal(new object[] { 0.3f, 0.6f, "Right", 12 }, new object[] { sound, music, side, troopers });
        }
    }
}
