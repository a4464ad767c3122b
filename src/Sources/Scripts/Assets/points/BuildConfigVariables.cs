/*
 * Resolves named build configuration values as strings. It is a lazily created singleton whose
 * runtime overrides, kept in a dictionary, take precedence over values supplied by PlatformBridge.
 * The indexer and SetOverrideVariable write overrides, and GetVariable and ContainsVariable check
 * them before asking the bridge. The typed getters parse the resolved string and fall back to a
 * caller default when parsing fails.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

public class BuildConfigVariables {

	private BuildConfigVariables() {}
	private static BuildConfigVariables _instance = null;
	public static BuildConfigVariables Instance { get{
			if (_instance == null)
			{
				_instance = new BuildConfigVariables();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Overrides are added or replaced but never removed, so once a name is set here the platform
	/// value for it is hidden for the rest of the session.
	/// </summary>
	private Dictionary<string, string> _overridedDictionnary = new Dictionary<string, string>();
	public string this[string variableName]
	{
		get
		{
			return GetVariable(variableName);
		}
		set
		{
			SetOverrideVariable(variableName, value);
		}
	}

	public void SetOverrideVariable(String variableName, String variableValue)
	{
		if (_overridedDictionnary.ContainsKey(variableName))
		{
			_overridedDictionnary[variableName] = variableValue;
		}
		else
		{
			_overridedDictionnary.Add(variableName, variableValue);
		}
	}

	public string GetVariable(string variableName)
	{
		if (_overridedDictionnary.ContainsKey(variableName))
		{
			return _overridedDictionnary[variableName];
		}
		return Valbezo.PlatformBridge.Instance.GetBuildConfigVariable(variableName);
	}

    public bool ContainsVariable(string variableName)
    {
        if (_overridedDictionnary.ContainsKey(variableName))
        {
            return true;
        }
        return Valbezo.PlatformBridge.Instance.ContainsBuildConfigVariable(variableName);
    }

	public int GetVariableAsInteger(string sVariableName, int iDefault)
	{
		string sVariable = GetVariable(sVariableName); 
		int iVariable;
		// TryParse fails on null, empty or non-numeric text. For example "12" gives 12, while
		// "abc" logs a warning and gives iDefault.
		if (!int.TryParse(sVariable, out iVariable))
		{
			Debug.LogWarning("Could not find build config variable: " + sVariableName + ". Defaulting to " + iDefault );			
			iVariable = iDefault;
		}
		return iVariable;
	}

	public float GetVariableAsFloat(string sVariableName, float fDefault)
	{
		string sVariable = GetVariable(sVariableName); 
		float fVariable;
		// Parsing uses the invariant culture, so "1.5" reads as 1.5 whatever the device locale,
		// and "1,5" falls back to fDefault.
		if (!float.TryParse(sVariable, NumberStyles.Float, CultureInfo.InvariantCulture, out fVariable))
		{
			Debug.LogWarning("Could not find build config variable: " + sVariableName + ". Defaulting to " + fDefault );
			fVariable = fDefault;
		}
		return fVariable;
	}

	public bool GetVariableAsBool(string sVariableName)
	{
		string sVariable = GetVariable(sVariableName);
		// The comparison is exact and case-sensitive, so "True", "1" or a null value all give
		// false.
		return sVariable == "true";
	}

}
