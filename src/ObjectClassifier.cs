/*
 * Assigns a category to a game object by matching the plugin's per-category regexes against text
 * built from the object's name, a few ancestor names, its tag and, optionally, component type
 * names. Classify puts a cache keyed by instance ID in front of this, so repeat calls within five
 * seconds skip the string building and regex work. The plugin instance must exist, because its
 * compiled patterns and settings are read on every miss. RebuildRegexes clears the cache so that
 * edited patterns take effect at once.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PeakObjectIdentifier
{
    public static class ObjectClassifier
    {
        private sealed class CachedClassification
        {
            public float Time;
            public int NameHash;
            public Classification Classification;
        }

        private static readonly Dictionary<int, CachedClassification> Cache = new Dictionary<int, CachedClassification>();

        public static void ClearCache()
        {
            Cache.Clear();
        }

        public static Classification Classify(GameObject go)
        {
            PeakObjectIdentifierPlugin plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null || go == null) return Classification.None;

            int id = go.GetInstanceID();
            int nameHash;

            try
            {
                nameHash = go.name?.GetHashCode() ?? 0;
            }
            catch
            {
                nameHash = 0;
            }

            if (Cache.TryGetValue(id, out CachedClassification cached))
            {
                // An entry is reused only while the name is unchanged and it is under five seconds
                // old; unscaled time keeps the expiry running while the game is paused or slowed.
                if (cached.NameHash == nameHash && Time.unscaledTime - cached.Time < 5f)
                {
                    return cached.Classification;
                }
            }

            Classification result = ClassifyInternal(go, plugin);

            Cache[id] = new CachedClassification
            {
                Time = Time.unscaledTime,
                NameHash = nameHash,
                Classification = result
            };

            // The cache is emptied all at once after it passes 4096 entries, which bounds its
            // size; later calls simply classify again.
            if (Cache.Count > 4096)
            {
                Cache.Clear();
            }

            return result;
        }

        private static Classification ClassifyInternal(GameObject go, PeakObjectIdentifierPlugin plugin)
        {
            string haystack = BuildHaystack(go);

            // The first category in priority order whose regex matches wins, and matches are
            // substrings, so order matters: "FakeLuggage_01" also matches the Luggage term
            // "luggage", but FakeLuggage is tried first.
            foreach (Classification classification in PeakObjectIdentifierPlugin.ClassifyPriority)
            {
                if (plugin.PatternRegexes.TryGetValue(classification, out System.Text.RegularExpressions.Regex regex) && regex != null)
                {
                    if (regex.IsMatch(haystack))
                    {
                        return classification;
                    }
                }
            }

            return Classification.None;
        }

        private static string BuildHaystack(GameObject go)
        {
            StringBuilder sb = new StringBuilder(128);

            try
            {
                AppendHierarchyNames(go.transform, sb, 5);

                try
                {
                    sb.Append(go.tag).Append(' ');
                }
                catch
                {
                }

                if (PeakObjectIdentifierPlugin.Instance != null && PeakObjectIdentifierPlugin.Instance.IncludeComponentNames.Value)
                {
                    Component[] components = go.GetComponents<Component>();

                    for (int i = 0; i < components.Length && i < 8; i++)
                    {
                        if (components[i] != null)
                        {
                            sb.Append(components[i].GetType().Name).Append(' ');
                        }
                    }
                }
            }
            catch
            {
            }

            return sb.ToString();
        }

        private static void AppendHierarchyNames(Transform t, StringBuilder sb, int depth)
        {
            if (t == null || depth <= 0) return;

            if (t.parent != null)
            {
                // Ancestors are appended before the object itself; with depth 5, the chain
                // A/B/C/D/E/F seen from F yields "B C D E F ".
                AppendHierarchyNames(t.parent, sb, depth - 1);
            }

            sb.Append(t.name).Append(' ');
        }
    }
}
