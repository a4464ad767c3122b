namespace Valbezo.Game
{
    /// <summary>
    /// The dictionaries of the save (UserSettings). Where the game writes a value and reads it elsewhere, both
    /// name the same dictionary:
    /// - ENV_GLOBAL, the player's progress: the "won" flags and totals (ScoreManager, MapMenuScreen,
    ///   TutoInstantiator, StatsFormater) and the tutorial-done flags;
    /// - ENV_SETTINGS, the settings: "SoundVolume", "MusicVolume", "ScreenControl" and "QualitySettings".
    /// </summary>
    public enum EEnvDict
    {
        ENV_DEFAULT,
        ENV_GLOBAL,
        ENV_SETTINGS,
        ENV_CRYPTED,
        E_ENV_NON_SHARED,
        E_PLAYERENV,
        Session,
        Prod,
        E_DICT_WAR_GOODIES_COLLECTION
    }
}
