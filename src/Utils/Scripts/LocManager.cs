using System.Collections.Generic;
using System.Diagnostics;
using Valbezo.Utils;
using UnityEngine;
using Valbezo.Game;
using System;
using Debug = UnityEngine.Debug;

/// <summary>
/// Static key-to-text table for the current language, loaded lazily from a Resources text asset on
/// first use.
/// </summary>
public class LocManager
{
    public delegate void LanguageHasChanged();// this is a callback for the script that needs to redo the localization (GUI Text)
    public static event LanguageHasChanged EventLanguageHasChangedForGUI;
    public static event LanguageHasChanged EventLanguageHasChangedForPreloading;
    public enum AvailableLanguages 
    {
        French      = SystemLanguage.French,
        English     = SystemLanguage.English,
        Portuguese  = SystemLanguage.Portuguese,
        German      = SystemLanguage.German,
        Italian     = SystemLanguage.Italian,
        Spanish     = SystemLanguage.Spanish,
        Russian     = SystemLanguage.Russian
    }

    private LocManager()
    {
    }

    /// <summary>
    /// Get the current localisation of the key string passed in parameter. In case it is not available, returns the key itself
    /// </summary>
    /// <param name="sKey">string, key of the localisation wanted</param>
    /// <returns>a string corresponding to the localed string depending on the game language settings</returns>
    public static string GetLocalisation(string sKey)
    {
        if(_locMap == null)
        {
            LoadXml();
        }

        // An empty key yields an empty string, whereas an unknown key yields the key itself.
        if(sKey == string.Empty)
        {
            UnityEngine.Debug.LogError("[Loc] Key is empty !");
            return string.Empty;
        }

        string sResult = null;

        if(_locMap.TryGetValue(sKey, out sResult))
        {            
            return sResult;
        }
        else
        {
            UnityEngine.Debug.LogWarning("[Loc] " + sKey + " NOT FOUND ");
            return sKey;
        }
    }  

    private static AvailableLanguages   curForcedLanguage = default(AvailableLanguages);    
    private static bool                 bForceLanguage = false;    // used to debug localised string

    /// <summary>
    /// Reloads at once and raises both language events, even when activate is false, which returns
    /// to the system language.
    /// </summary>
    public static void ForceCurrentLanguage(AvailableLanguages forceLanguage, bool activate)
    {
        curForcedLanguage = forceLanguage;
        bForceLanguage = activate;
        LoadXml();
    }

    /// <summary>
    /// Load the localisation file depending on the language settings
    /// </summary>
    private static void LoadXml()
    {
        Stopwatch stopwatch = Stopwatch.StartNew();

        string sCurrentLanguageSuffix = GetCurrentLanguageSuffix();
        
        // Example: French loads the asset at "Loc/TextData_fre".
        const string cResourcePath = "Loc/TextData";
        TextAsset    textAsset = Resources.Load<TextAsset>(
           cResourcePath + "_" + sCurrentLanguageSuffix);

        if (textAsset == null)
        {
            Debug.LogError("Could not parse localization!");
            return;
        }
        string s = textAsset.text;

        // Every curly brace is stripped before parsing, so braces can never appear in localized
        // text.
        s = s.Replace("{", string.Empty);
        s = s.Replace("}", string.Empty);

        XMLParser    xmlParser = new XMLParser(s);
        XMLElement   x_TextData = xmlParser.Parse();

        // The table is rebuilt from scratch, so entries added through AddEntry are lost on each
        // reload.
        _locMap = new Dictionary<string, string>();

        foreach(IXMLNode node in x_TextData.Children)
        {
            if(!node.value.Equals("TextEntry")) { continue; }

            string sKey = null; // Key attribute
            string sTxt = null; // Text attribute

            foreach(XMLAttribute attribute in node.Attributes)
            {
                if(attribute.name.Equals("key"))
                {
                    sKey = attribute.value;
                }
                else if(attribute.name.Equals("text"))
                {
                    sTxt = attribute.value;
                }
            }

            if(sKey == null || sTxt == null)
            {
                UnityEngine.Debug.LogError("[Loc] Could not find required attributes 'key' and 'text' in TextEntry.");
                continue;
            }

            // For a duplicate key, the first entry in the file wins.
            if(!_locMap.ContainsKey(sKey))
            {
                _locMap.Add(sKey, sTxt);

            }
            else
            {
                UnityEngine.Debug.LogError("[Loc] Duplicate text entry key in Loc Kit: " + sKey);
            }
        }

        stopwatch.Stop();
        UnityEngine.Debug.Log("[Loc] load time xml " + stopwatch.ElapsedMilliseconds + " ms");

        // Preloading listeners always run before GUI listeners.
        if (EventLanguageHasChangedForPreloading != null)
        {
            EventLanguageHasChangedForPreloading();
        }

        if (EventLanguageHasChangedForGUI != null)// Multiple Text needs to be translated depending on the language settings
        {
            EventLanguageHasChangedForGUI();
        }
    }

    /// <summary>
    /// Get the current selected language
    /// </summary>
    public static AvailableLanguages GetCurrentLanguage()
    {
        SystemLanguage currLanguage = Application.systemLanguage;

        AvailableLanguages result;

        // is the language known?
        if (!Enum.IsDefined(typeof(AvailableLanguages),
            currLanguage.ToString()))
        {
            result = AvailableLanguages.English;
        }
        else
        {
            result = (AvailableLanguages)currLanguage;
        }

        if (bForceLanguage)
        {
            result = curForcedLanguage;
        }

        return result;
    }

    /// <summary>
    /// Get the current language e.g French, English, etc
    /// </summary>
    public static string GetCurrentLanguageSuffix()
    {
        string languageSuffix;

        AvailableLanguages currLanguage = GetCurrentLanguage();
        // Get the suffix
        switch (currLanguage)
        {
            case LocManager.AvailableLanguages.French:
                languageSuffix = "fre";
                break;
            case LocManager.AvailableLanguages.Spanish:
                languageSuffix = "spa";
                break;
            case LocManager.AvailableLanguages.Italian:
                languageSuffix = "ita";
                break;
            case LocManager.AvailableLanguages.Portuguese:
                languageSuffix = "bre";
                break;
            case LocManager.AvailableLanguages.German:
                languageSuffix = "ger";
                break;
            case LocManager.AvailableLanguages.English:
                languageSuffix = "eng";
                break;
			case LocManager.AvailableLanguages.Russian:
				languageSuffix = "rus";
				break;
            // Reached only for a value that is not a member of AvailableLanguages, such as a
            // forced language cast from an undefined number.
            default:
                Debug.LogError("[Loc] we shouldn't be here !!");
                languageSuffix = "eng";
                break;
        }

        return languageSuffix;
    }

    /// <summary>
    /// Add a new entry to the Loc API
    /// </summary>
    /// <param name="key">string, the key name used to search for the localisation string</param>
    /// <param name="val">string, the localized string</param>
    public static void AddEntry(string key, string val)
    {
        if (_locMap == null)
        { 
            LoadXml(); 
        }

        if (_locMap.ContainsKey(key))
        {
            UnityEngine.Debug.LogWarning("[Loc] " + key + " already exist, is that normal ?");
        }
        // Unlike loading, where the first duplicate wins, this overwrites an existing entry.
        _locMap[key] = val;
    }

    private static Dictionary<string, string>   _locMap; // Contains all the <Key,Localisation> entries
}
