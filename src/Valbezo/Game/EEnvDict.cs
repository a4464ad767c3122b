namespace Valbezo.Game
{
    /// <summary>
    /// The dictionaries of the save (UserSettings). Where the game writes a value under one name and reads
    /// it under another, the names stand for the same dictionary:
    /// - the player's progress: the "won" flags and totals (ScoreManager writes ENV_GLOBAL; MapMenuScreen reads
    ///   E_GLOBAL, TutoInstantiator E_USER, StatsFormater E_UserPersistent) and the tutorial-done flags
    ///   (written under E_ENV_DICT_USER_PREF, Normal and USER_PREFS, read under E_USER);
    /// - the settings: "SoundVolume", "MusicVolume" and "ScreenControl" (written under Preferences, read under
    ///   ENV_SETTINGS and E_PREFERENCES_USERSETTINGS).
    /// </summary>
    public enum EEnvDict
    {
        ENV_DEFAULT,
        ENV_GLOBAL,
        E_GLOBAL = ENV_GLOBAL,
        E_USER = ENV_GLOBAL,
        E_UserPersistent = ENV_GLOBAL,
        E_ENV_DICT_USER_PREF = ENV_GLOBAL,
        Normal = ENV_GLOBAL,
        USER_PREFS = ENV_GLOBAL,
        ENV_SETTINGS,
        Preferences = ENV_SETTINGS,
        E_PREFERENCES_USERSETTINGS = ENV_SETTINGS,
        ENV_CRYPTED,
        E_ENV_NON_SHARED,
        E_PLAYERENV,
        Session,
        Prod,
        E_DICT_WAR_GOODIES_COLLECTION
    }
}
