using System;
using System.Collections.Generic;
using UnityEngine;
using Valbezo.Game;

namespace Valbezo
{
	// Plain stand-in for the native platform bridge: the build configuration comes from the plain settings file
	// Resources/BuildConfig.txt (name=value lines, '#' starts a comment) instead of the build pipeline; a
	// variable not set there answers an empty string, as a missing one. The graphics tier is the one the options
	// screen saved (QualitySettings), else picked from SystemInfo.
	public class PlatformBridge
	{
		// Graphics tiers by number, as the options screen counts them (OptionsMenu_Quality_N).
		public static class EGraphicsConfig
		{
			public const ConfigList E_3 = ConfigList.Normal;
		}

		private const string BuildConfigResource = "BuildConfig";

		private static PlatformBridge _instance = null;

		private readonly Dictionary<string, string> _buildConfig = new Dictionary<string, string>();

		public static PlatformBridge Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PlatformBridge();
				}
				return _instance;
			}
		}

		// The graphics tier in use: the saved one or the device's at first, then as the options screen sets it.
		public ConfigList GraphConfigUsed { get; set; }

		private PlatformBridge()
		{
			LoadBuildConfig();
			string savedConfig;
			ConfigList config;
			if (UserSettings.Instance.GetStoredValue(EEnvDict.ENV_SETTINGS, "QualitySettings", out savedConfig) && Enum.TryParse(savedConfig, out config))
			{
				GraphConfigUsed = config;
			}
			else
			{
				ComputeConfigGraphAuto(true);
			}
			Debug.Log("[PlatformBridge] Graphics config: " + GraphConfigUsed);
		}

		public string GetBuildConfigVariable(string variableName)
		{
			string value;
			if (variableName != null && _buildConfig.TryGetValue(variableName, out value))
			{
				return value;
			}
			return string.Empty;
		}

		public bool ContainsBuildConfigVariable(string variableName)
		{
			return variableName != null && _buildConfig.ContainsKey(variableName);
		}

		// The tier this device is fit for: no shader model 2 gets the lightest; then the graphics memory, the
		// processor count and the fill rate (when the device reports one) each cap it. When applyConfig is set,
		// the tier found becomes the one in use.
		public ConfigList ComputeConfigGraphAuto(bool applyConfig)
		{
			int shaderLevel = SystemInfo.graphicsShaderLevel;
			int memory = SystemInfo.graphicsMemorySize;
			int processors = SystemInfo.processorCount;
			int fillrate = SystemInfo.graphicsPixelFillrate;

			ConfigList config;
			if (shaderLevel < 20)
			{
				config = ConfigList.Ultra_Low;
			}
			else if (memory < 128 || processors < 2)
			{
				config = ConfigList.Low;
			}
			else if (memory < 256 || (fillrate > 0 && fillrate < 1000))
			{
				config = ConfigList.Normal;
			}
			else if (memory < 512 || processors < 4)
			{
				config = ConfigList.Normal_Plus;
			}
			else if (memory < 1024)
			{
				config = ConfigList.High;
			}
			else
			{
				config = ConfigList.Ultra_High;
			}

			if (applyConfig)
			{
				GraphConfigUsed = config;
			}
			return config;
		}

		private void LoadBuildConfig()
		{
			TextAsset file = Resources.Load(BuildConfigResource) as TextAsset;
			if (file == null)
			{
				Debug.LogWarning("[PlatformBridge] No build configuration (Resources/" + BuildConfigResource + "): every variable is unset");
				return;
			}

			foreach (string rawLine in file.text.Split('\n'))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				int equal = line.IndexOf('=');
				if (equal <= 0)
				{
					Debug.LogWarning("[PlatformBridge] Build configuration line ignored: " + line);
					continue;
				}
				_buildConfig[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
			}
			Debug.Log("[PlatformBridge] Build configuration: " + _buildConfig.Count + " variable(s)");
		}
	}
}
