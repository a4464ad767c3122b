// Stand-in for UnityEngine.LayerMask (Unity 4 API): layer numbers by name; with no project layer table, each new name gets the next free user layer.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private const int FirstUserLayer = 8;
        private const int LayerCount = 32;

        private static readonly object _lock = new object();

        // Unity's built-in layers; the game's own layer names are added here on first use.
        private static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
        };
        private static int _nextUserLayer = FirstUserLayer;

        // The layer number of layerName: the same number every time within a run, -1 once all 32 are taken.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (_lock)
            {
                int layer;
                if (_layers.TryGetValue(layerName, out layer))
                {
                    return layer;
                }
                if (_nextUserLayer >= LayerCount)
                {
                    return -1;
                }
                layer = _nextUserLayer;
                _nextUserLayer++;
                _layers.Add(layerName, layer);
                return layer;
            }
        }
    }
}
