/*
 * Answers per-feature graphics switches from a quality tier chosen by PlatformBridge. Each
 * property calls GenericGetter, which re-reads the tier on every call, points CurrentUsedConfig at
 * that tier's table and then looks the feature up, so a tier change shows on the next read. Each
 * table holds a fixed on/off value per feature, and a feature missing from a table reads as false.
 * NativeCamera alone adds a device check on Android.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public static class GraphConfigManagementBFF
{
    /// <summary>
    /// Each property reads its own enum entry through GenericGetter; no result is cached.
    /// </summary>
    public static bool CocotteActivated { get { return GenericGetter(BFFGraphElement.Cocotte); }}
    public static bool SpriteShadowActivated { get { return GenericGetter(BFFGraphElement.SpriteShadow); } }
    public static bool SoldierSecondMeshActivated { get { return GenericGetter(BFFGraphElement.SoldierSecondMesh); } }
    public static bool WaterActivated { get { return GenericGetter(BFFGraphElement.Water); }  }
    public static bool GrassActivated { get { return GenericGetter(BFFGraphElement.GrassBillBoard); } }
    public static bool TerrainHighDef { get { return GenericGetter(BFFGraphElement.TerrainHighDef); } }
    public static bool FogActivated { get { return GenericGetter(BFFGraphElement.Fog); } }
    /// <summary>
    /// On Android only the listed device models follow the tier table, every other Android device
    /// gets true whatever the tier, and other platforms always follow the table.
    /// </summary>
    public static bool NativeCamera
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if(_AndroidModelWithRenderTextureCamera.Contains(SystemInfo.deviceModel))
                    return GenericGetter(BFFGraphElement.NativeCamera);
                return true;
            }
            return GenericGetter(BFFGraphElement.NativeCamera);
        }
    }
    public static bool NativeTextureRes { get { return GenericGetter(BFFGraphElement.NativeTextureRes); } }
    public static bool BubbleOnMapScreen { get { return GenericGetter(BFFGraphElement.BubbleOnMapScreen); } }
    public static bool LightHighDef { get { return GenericGetter(BFFGraphElement.LightHighDef); } }
    public static bool ActiveProjector { get { return GenericGetter(BFFGraphElement.ActiveProjector); } }


    /// <summary>
    /// Compared with SystemInfo.deviceModel by exact, case-sensitive string match.
    /// </summary>
    static List<string> _AndroidModelWithRenderTextureCamera = new List<string>() { "asus Transformer TF101", "asus Nexus 7" };




    /// <summary>
    /// Keys shared by every tier table; a value added here without a row in each table reads as
    /// false in the tiers that lack it.
    /// </summary>
    enum BFFGraphElement
    {
        Cocotte,
        Water,
        SpriteShadow,
        SoldierSecondMesh,
        GrassBillBoard,
        TerrainHighDef,
        Fog,
        NativeCamera,
        NativeTextureRes,
        BubbleOnMapScreen,
        LightHighDef,
        ActiveProjector
    }

    /// <summary>
    /// Refreshes the tier before each lookup. TryGetValue leaves desc false when the key is absent,
    /// so the result is the table value or false.
    /// </summary>
    static bool GenericGetter(BFFGraphElement elem)
    {
        GetConfigFromPlatform();

        bool desc = false;
        if (CurrentUsedConfig.TryGetValue(elem, out desc))
        {
            return desc;
        }
        return desc;
    }

    /// <summary>
    /// Runs on every property read, so PlatformBridge.Instance is queried each time. An
    /// unrecognised tier only logs an error and keeps the previous table, which is
    /// UltraHighConfigDesc until a known tier has been seen.
    /// </summary>
    private static void GetConfigFromPlatform()
    {
        ConfigList config = PlatformBridge.Instance.GraphConfigUsed;

        switch (config)
        {
            case ConfigList.Ultra_High:
                CurrentUsedConfig = UltraHighConfigDesc;
                break;
            case ConfigList.High:
                CurrentUsedConfig = HighConfigDesc;
                break;
            case ConfigList.Normal_Plus:
                CurrentUsedConfig = NormalPlusConfigDesc;
                break;
            case ConfigList.Normal:
                CurrentUsedConfig = NormalConfigDesc;
                break;
            case ConfigList.Low:
                CurrentUsedConfig = LowConfigDesc;
                break;
            case ConfigList.Ultra_Low:
                CurrentUsedConfig = UltraLowConfigDesc;
                break;
            default:
                Debug.LogError("[GraphConfig] config Not Set ! " + config);
                break;
        }
    }

    /// <summary>
    /// Ultra_High, High and Normal_Plus hold identical tables with every feature on, so those three
    /// tiers read the same.
    /// </summary>
    static readonly Dictionary<BFFGraphElement, bool> UltraHighConfigDesc = new Dictionary<BFFGraphElement, bool>
    {
        { BFFGraphElement.Cocotte,                true   },
        { BFFGraphElement.Water,                  true   },
        { BFFGraphElement.SpriteShadow,           true   },
        { BFFGraphElement.SoldierSecondMesh,      true   },
        { BFFGraphElement.GrassBillBoard,         true   },
        { BFFGraphElement.TerrainHighDef,         true   },
        { BFFGraphElement.Fog,                    true   },
        { BFFGraphElement.NativeCamera,           true   },
        { BFFGraphElement.NativeTextureRes,       true   },
        { BFFGraphElement.BubbleOnMapScreen,      true   },
        { BFFGraphElement.LightHighDef,           true   },
        { BFFGraphElement.ActiveProjector,        true   },
    };

    /// <summary>
    /// Same values as UltraHighConfigDesc; editing one tier table does not carry over to the
    /// others.
    /// </summary>
    static readonly Dictionary<BFFGraphElement, bool> HighConfigDesc = new Dictionary<BFFGraphElement, bool>
    {
        { BFFGraphElement.Cocotte,                true   },
        { BFFGraphElement.Water,                  true   },
        { BFFGraphElement.SpriteShadow,           true   },
        { BFFGraphElement.SoldierSecondMesh,      true   },
        { BFFGraphElement.GrassBillBoard,         true   },
        { BFFGraphElement.TerrainHighDef,         true   },
        { BFFGraphElement.Fog,                    true   },
        { BFFGraphElement.NativeCamera,           true   },
        { BFFGraphElement.NativeTextureRes,       true   },
        { BFFGraphElement.BubbleOnMapScreen,      true   },
        { BFFGraphElement.LightHighDef,           true   },
        { BFFGraphElement.ActiveProjector,        true   },
    };

    /// <summary>
    /// Same values again; a feature can differ between these tiers only by editing this table.
    /// </summary>
    static readonly Dictionary<BFFGraphElement, bool> NormalPlusConfigDesc = new Dictionary<BFFGraphElement, bool>
    {
        { BFFGraphElement.Cocotte,                true   },
        { BFFGraphElement.Water,                  true   },
        { BFFGraphElement.SpriteShadow,           true   },
        { BFFGraphElement.SoldierSecondMesh,      true   },
        { BFFGraphElement.GrassBillBoard,         true   },
        { BFFGraphElement.TerrainHighDef,         true   },
        { BFFGraphElement.Fog,                    true   },
        { BFFGraphElement.NativeCamera,           true   },
        { BFFGraphElement.NativeTextureRes,       true   },
        { BFFGraphElement.BubbleOnMapScreen,      true   },
        { BFFGraphElement.LightHighDef,           true   },
        { BFFGraphElement.ActiveProjector,        true   },
    };

    /// <summary>
    /// Matches the higher tiers except GrassBillBoard and TerrainHighDef, which are off.
    /// </summary>
    static readonly Dictionary<BFFGraphElement, bool> NormalConfigDesc = new Dictionary<BFFGraphElement, bool>
    {
        { BFFGraphElement.Cocotte,                true   },
        { BFFGraphElement.Water,                  true   },
        { BFFGraphElement.SpriteShadow,           true   },
        { BFFGraphElement.SoldierSecondMesh,      true   },
        { BFFGraphElement.GrassBillBoard,         false  },
        { BFFGraphElement.TerrainHighDef,         false  },
        { BFFGraphElement.Fog,                    true   },
        { BFFGraphElement.NativeCamera,           true   },
        { BFFGraphElement.NativeTextureRes,       true   },
        { BFFGraphElement.BubbleOnMapScreen,      true   },
        { BFFGraphElement.LightHighDef,           true   },
        { BFFGraphElement.ActiveProjector,        true   },
    };

    /// <summary>
    /// Keeps only Cocotte, SoldierSecondMesh and NativeCamera on.
    /// </summary>
    static readonly Dictionary<BFFGraphElement, bool> LowConfigDesc = new Dictionary<BFFGraphElement, bool>
    {
        { BFFGraphElement.Cocotte,                true   },
        { BFFGraphElement.Water,                  false  },
        { BFFGraphElement.SpriteShadow,           false  },
        { BFFGraphElement.SoldierSecondMesh,      true   },
        { BFFGraphElement.GrassBillBoard,         false  },
        { BFFGraphElement.TerrainHighDef,         false  },
        { BFFGraphElement.Fog,                    false  },
        { BFFGraphElement.NativeCamera,           true   },
        { BFFGraphElement.NativeTextureRes,       false  },
        { BFFGraphElement.BubbleOnMapScreen,      false  },
        { BFFGraphElement.LightHighDef,           false  },
        { BFFGraphElement.ActiveProjector,        false  },
    };

    /// <summary>
    /// Every feature off, though NativeCamera still reads true on Android devices outside the
    /// listed models.
    /// </summary>
    static readonly Dictionary<BFFGraphElement, bool> UltraLowConfigDesc = new Dictionary<BFFGraphElement, bool>
    {
        { BFFGraphElement.Cocotte,                false  },
        { BFFGraphElement.Water,                  false  },
        { BFFGraphElement.SpriteShadow,           false  },
        { BFFGraphElement.SoldierSecondMesh,      false  },
        { BFFGraphElement.GrassBillBoard,         false  },
        { BFFGraphElement.TerrainHighDef,         false  },
        { BFFGraphElement.Fog,                    false  },
        { BFFGraphElement.NativeCamera,           false  },
        { BFFGraphElement.NativeTextureRes,       false  },
        { BFFGraphElement.BubbleOnMapScreen,      false  },
        { BFFGraphElement.LightHighDef,           false  },
        { BFFGraphElement.ActiveProjector,        false  },
    };

    // Declared after the tiers: static fields are set in the order they are written.
    static Dictionary<BFFGraphElement, bool> CurrentUsedConfig = UltraHighConfigDesc;
}
