// The `show` command: each GameObject of the tree (active or not), its components, what the player sees
// of its widgets (label text, sprite name and fill, slider value), and its world position.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class SceneTree
    {
        /// <summary>
        /// Each root is printed with its whole subtree, depth first; an empty sequence prints
        /// nothing.
        /// </summary>
        public static void Print(TextWriter output, IEnumerable<GameObject> roots)
        {
            foreach (GameObject root in roots)
            {
                Print(output, root, 0);
            }
        }

        private static void Print(TextWriter output, GameObject go, int depth)
        {
            List<string> parts = new List<string>();
            foreach (Component c in go.GetComponents<Component>())
            {
                // Transform is left out because every GameObject has one; the line prints its
                // world position separately.
                if (!(c is Transform))
                {
                    parts.Add(c.GetType().Name + Describe(c));
                }
            }
            // The indent is two spaces per depth level, so a grandchild (depth 2) starts with four
            // spaces and then "- ". The colon and component list appear only when at least one
            // non-Transform component exists.
            output.WriteLine(new string(' ', 2 * depth) + "- " + go.name + (go.activeSelf ? "" : " (inactive)")
                + " " + go.transform.position + (parts.Count > 0 ? ": " + string.Join(", ", parts) : ""));
            // Enumerating a Transform yields its direct children, inactive ones included, so
            // inactive subtrees are printed too.
            foreach (Transform child in go.transform)
            {
                Print(output, child.gameObject, depth + 1);
            }
        }

        private static string Describe(Component c)
        {
            // Only Behaviour components carry the disabled marker; any other component gets an
            // empty state.
            string state = c is Behaviour && !((Behaviour)c).enabled ? " disabled" : "";
            if (c is UILabel)
            {
                return state + " \"" + ((UILabel)c).text + "\"";
            }
            if (c is UISprite)
            {
                UISprite sprite = (UISprite)c;
                // The "0.##" format keeps at most two decimals and drops trailing zeros, so 0.5
                // prints as "0.5" and 1 as "1"; the invariant culture keeps a dot on any locale.
                return state + " '" + sprite.spriteName + "' fill " + sprite.fillAmount.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (c is UISlider)
            {
                return state + " value " + ((UISlider)c).sliderValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            }
            return state;
        }
    }
}
