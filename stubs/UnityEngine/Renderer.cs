// Stand-in for UnityEngine.Renderer (Unity 4 API): draws nothing; keeps enabled and its material, of which, like Unity, the first read of `material` makes this renderer its own copy.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Renderer : Component
    {
        public bool enabled = true;

        private Material _material;

        // The copy `material` made for this renderer. Runtime only: Instantiate leaves it out (readonly),
        // so a clone shares the original's material until it reads its own copy.
        private readonly HashSet<Material> _ownCopy = new HashSet<Material>();

        public Material material
        {
            get
            {
                if (_material == null || !_ownCopy.Contains(_material))
                {
                    Material copy;
                    if (_material == null)
                    {
                        copy = new Material();
                    }
                    else
                    {
                        copy = new Material(_material);
                        copy.name = _material.name + " (Instance)";
                    }
                    _material = copy;
                    _ownCopy.Clear();
                    _ownCopy.Add(copy);
                }
                return _material;
            }
            set { _material = value; }
        }

        // Static batching is not done here.
        public bool isPartOfStaticBatch
        {
            // Always false in this stub; in Unity it is true for a renderer that static batching
            // has combined.
            get { return false; }
        }
    }
}
