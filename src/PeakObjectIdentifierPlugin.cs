/*
 * Loads as a BepInEx plugin that holds all of the mod's settings: general, highlight,
 * settings-menu, minimap and hotkey entries, plus, for each category, an enabled flag, a fill
 * flag, a colour string and a comma-separated pattern list. On Awake it publishes itself as
 * Instance, binds the config, compiles the patterns into case-insensitive regexes and then adds
 * the highlighter and settings-menu components, so those start with a ready configuration. Other
 * code reads the entries through Instance, asks it which categories are active and which colours
 * to draw, and calls RebuildRegexes after pattern edits.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace PeakObjectIdentifier
{
    /// <summary>
    /// The three config entries bound for one category under the Categories section.
    /// </summary>
    public class CategoryConfig
    {
        public ConfigEntry<bool> Enabled;
        public ConfigEntry<bool> Fill;
        public ConfigEntry<string> ColorHex;
    }

    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class PeakObjectIdentifierPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.pelravio.peak.objectidentifier";
        public const string PluginName = "Peak Object Identifier";
        public const string PluginVersion = "1.3.0";

        /// <summary>
        /// Set in Awake; classifier lookups return None while this is still null.
        /// </summary>
        public static PeakObjectIdentifierPlugin Instance { get; private set; }

        /// <summary>
        /// Public accessor for the plugin's log source, so other types can log through Instance.
        /// </summary>
        public new ManualLogSource Logger
        {
            get { return base.Logger; }
        }

        public ConfigEntry<bool> EnableMod;
        public ConfigEntry<bool> ShowCrosshairTarget;
        public ConfigEntry<bool> EnableHighlight;
        public ConfigEntry<bool> ShowBoxLabels;
        public ConfigEntry<bool> IncludeComponentNames;
        public ConfigEntry<bool> AutoInjectSettingsTab;

        public ConfigEntry<float> TargetLabelY;
        public ConfigEntry<float> MaxDistance;
        public ConfigEntry<float> ScanInterval;
        public ConfigEntry<float> BoxThickness;
        public ConfigEntry<float> HighlightDistance;
        public ConfigEntry<float> MaxColliderSize;
        public ConfigEntry<float> FillAlpha;
        public ConfigEntry<int> MaxHighlights;
        public ConfigEntry<int> MaxSettingsInjectAttempts;
        public ConfigEntry<float> SettingsInjectInterval;

        public ConfigEntry<bool> EnableMinimap;
        public ConfigEntry<bool> MinimapRotate;
        public ConfigEntry<float> MinimapSize;
        public ConfigEntry<float> MinimapRange;

        public ConfigEntry<KeyCode> OpenSettingsKey;
        public ConfigEntry<KeyCode> ToggleEspKey;
        public ConfigEntry<KeyCode> SpawnFakeKey;
        public ConfigEntry<KeyCode> SpawnHostileKey;
        public ConfigEntry<KeyCode> SpawnRockKey;
        public ConfigEntry<KeyCode> DebugLogKey;

        /// <summary>
        /// BindCategory fills Categories and Patterns together. PatternRegexes mirrors Patterns and
        /// holds null for a blank or invalid pattern, which ObjectClassifier treats as never
        /// matching.
        /// </summary>
        public Dictionary<Classification, CategoryConfig> Categories = new Dictionary<Classification, CategoryConfig>();
        public Dictionary<Classification, ConfigEntry<string>> Patterns = new Dictionary<Classification, ConfigEntry<string>>();
        public Dictionary<Classification, System.Text.RegularExpressions.Regex> PatternRegexes = new Dictionary<Classification, System.Text.RegularExpressions.Regex>();

        /// <summary>
        /// Order in which ObjectClassifier tries categories; the first match wins, so narrower
        /// categories come before broad ones, for example FakeLuggage before Luggage, with Terrain
        /// last.
        /// </summary>
        public static readonly Classification[] ClassifyPriority = new Classification[]
        {
            Classification.FakeLuggage,
            Classification.Esoteric,
            Classification.Special,
            Classification.HostileInteractive,
            Classification.HostileUninteractive,
            Classification.Luggage,
            Classification.Normal,
            Classification.Terrain
        };

        /// <summary>
        /// The same eight categories in a different order; matching does not read it, so reordering
        /// it leaves classification unchanged.
        /// </summary>
        public static readonly Classification[] UiOrder = new Classification[]
        {
            Classification.Terrain,
            Classification.Normal,
            Classification.Luggage,
            Classification.FakeLuggage,
            Classification.HostileUninteractive,
            Classification.Special,
            Classification.Esoteric,
            Classification.HostileInteractive
        };

        private void Awake()
        {
            // Instance is set first, and the regexes are built after binding because
            // RebuildRegexes reads the Patterns that BindConfig fills. The components are added
            // last so that they start with both in place.
            Instance = this;
            BindConfig();
            RebuildRegexes();

            gameObject.AddComponent<HighlighterController>();
            gameObject.AddComponent<SettingsMenuInjector>();

            Logger.LogInfo($"{PluginName} v{PluginVersion} loaded.");
            Logger.LogInfo("Fallback settings hotkey: F10");
        }

        private void BindConfig()
        {
            // Entries are stored by section and key in the BepInEx config file, and some keys
            // differ from field names (MaxDistance is saved as MaxTargetDistance); renaming a key
            // makes existing user values fall back to defaults.
            EnableMod = Config.Bind("General", "EnableMod", true, "Master switch.");
            ShowCrosshairTarget = Config.Bind("General", "ShowCrosshairTarget", true, "Shows object under crosshair.");
            TargetLabelY = Config.Bind("General", "TargetLabelY", 90f, "Vertical position of target label.");
            MaxDistance = Config.Bind("General", "MaxTargetDistance", 100f, "Crosshair raycast distance.");
            ScanInterval = Config.Bind("General", "ScanInterval", 1.5f, "Scan interval for highlights. Higher value = better performance.");

            EnableHighlight = Config.Bind("Highlight", "EnableHighlight", true, "Enables highlight ESP.");
            MaxHighlights = Config.Bind("Highlight", "MaxHighlights", 48, "Maximum highlighted objects.");
            BoxThickness = Config.Bind("Highlight", "BoxThickness", 2f, "ESP outline thickness.");
            HighlightDistance = Config.Bind("Highlight", "HighlightDistance", 45f, "Highlight range.");
            MaxColliderSize = Config.Bind("Highlight", "MaxColliderSize", 12f, "Ignore large colliders. Helps skip terrain/rocks.");
            ShowBoxLabels = Config.Bind("Highlight", "ShowBoxLabels", false, "Shows text labels over ESP boxes.");
            FillAlpha = Config.Bind("Highlight", "FillAlpha", 0.18f, "Default fill alpha when fill is enabled.");
            IncludeComponentNames = Config.Bind("Highlight", "IncludeComponentNames", false, "Includes component names in matching. Expensive.");

            AutoInjectSettingsTab = Config.Bind("SettingsMenu", "AutoInjectSettingsTab", true, "Attempts to add Mods button.");
            SettingsInjectInterval = Config.Bind("SettingsMenu", "SettingsInjectInterval", 5.0f, "Settings injection scan interval.");
            MaxSettingsInjectAttempts = Config.Bind("SettingsMenu", "MaxSettingsInjectAttempts", 8, "Max settings injection attempts per scene.");

            EnableMinimap = Config.Bind("Minimap", "EnableMinimap", false, "Simple minimap/radar. Disabled by default.");
            MinimapRotate = Config.Bind("Minimap", "RotateWithCamera", true, "Rotates minimap with camera.");
            MinimapSize = Config.Bind("Minimap", "Size", 200f, "Minimap size in pixels.");
            MinimapRange = Config.Bind("Minimap", "Range", 80f, "Minimap display range.");

            OpenSettingsKey = Config.Bind("Hotkeys", "OpenSettingsKey", KeyCode.F10, "Opens Mods panel.");
            ToggleEspKey = Config.Bind("Hotkeys", "ToggleEspKey", KeyCode.F9, "Toggle ESP.");
            SpawnFakeKey = Config.Bind("Hotkeys", "SpawnFakeKey", KeyCode.F6, "Spawn fake luggage test.");
            SpawnHostileKey = Config.Bind("Hotkeys", "SpawnHostileKey", KeyCode.F7, "Spawn hostile test.");
            SpawnRockKey = Config.Bind("Hotkeys", "SpawnRockKey", KeyCode.F8, "Spawn rock occluder.");
            DebugLogKey = Config.Bind("Hotkeys", "DebugLogKey", KeyCode.F5, "Debug log.");

            // Default patterns are comma-separated terms joined into one regex, so each term is
            // itself a regex: "fake.*luggage" matches "Fake_Old_Luggage". Terms match anywhere in
            // the text, so "case" also matches "staircase".
            BindCategory(Classification.Terrain, enabled: false, fill: false, color: "#808080FF",
                pattern: "terrain,ground,rock,stone,cliff,mountain,floor,wall,cave");

            BindCategory(Classification.Normal, enabled: true, fill: false, color: "#3B82F6FF",
                pattern: "normal,prop,crate,box,barrel,container,item,interactable,grab,carry,tool,equipment");

            BindCategory(Classification.Luggage, enabled: true, fill: false, color: "#00FF00FF",
                pattern: "luggage,suitcase,bag,case");

            BindCategory(Classification.FakeLuggage, enabled: true, fill: false, color: "#FF0000FF",
                pattern: "fake.*luggage,luggage.*fake,decoy.*bag,mimic.*bag,sus.*case,trap.*bag");

            BindCategory(Classification.HostileUninteractive, enabled: true, fill: false, color: "#FF7F00FF",
                pattern: "thorn,urchin,spike,trap,hazard,cactus,bramble,sting,poison");

            BindCategory(Classification.Special, enabled: true, fill: false, color: "#FFD700FF",
                pattern: "amulet,ancient,relic,artifact,treasure,shrine,idol,golden,sacred,altar");

            // Esoteric has the same default colour as Special; the two differ only in pattern, and
            // Esoteric is tried before Special.
            BindCategory(Classification.Esoteric, enabled: true, fill: false, color: "#FFD700FF",
                pattern: "esoteric,occult,mystic,arcane,ritual,secret,eldritch");

            BindCategory(Classification.HostileInteractive, enabled: true, fill: false, color: "#FF2222FF",
                pattern: "scoutmaster,bee,wasps,wasp,hornet,swarm,enemy,hostile,monster,creature");
        }

        private void BindCategory(Classification classification, bool enabled, bool fill, string color, string pattern)
        {
            // The enum name forms every key, for example "Luggage_Enabled", "Luggage_Fill",
            // "Luggage_Color" and "Luggage_Patterns", so renaming an enum member orphans its saved
            // settings.
            string name = classification.ToString();

            CategoryConfig cc = new CategoryConfig
            {
                Enabled = Config.Bind("Categories", name + "_Enabled", enabled, $"Enable {name} highlighting."),
                Fill = Config.Bind("Categories", name + "_Fill", fill, $"Fill {name} highlight boxes."),
                ColorHex = Config.Bind("Categories", name + "_Color", color, $"Color for {name}. Use #RRGGBB or #RRGGBBAA.")
            };

            Categories[classification] = cc;
            Patterns[classification] = Config.Bind("Patterns", name + "_Patterns", pattern, $"Patterns for {name}.");
        }

        public void RebuildRegexes()
        {
            foreach (KeyValuePair<Classification, ConfigEntry<string>> kv in Patterns)
            {
                // Every pattern is rebuilt from the current config value, replacing any earlier
                // regex for that category.
                PatternRegexes[kv.Key] = BuildRegex(kv.Value.Value);
            }

            // Otherwise cached results could keep old categories for up to five seconds after a
            // pattern edit.
            ObjectClassifier.ClearCache();
        }

        private System.Text.RegularExpressions.Regex BuildRegex(string pattern)
        {
            try
            {
                // The separators ',', ';' and '|' all become regex alternation, so
                // "bee;wasp,hornet" becomes "bee|wasp|hornet". Spaces are kept, so in "bee, wasp"
                // the second term matches only text containing " wasp".
                if (string.IsNullOrWhiteSpace(pattern)) return null;
                // Empty terms, e.g. from "luggage," or "a,,b", are dropped, as an empty alternative
                // would match every string. A list made only of separators is treated as no pattern.
                pattern = string.Join("|", pattern.Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries));
                // This catches lists whose remaining terms are only spaces: " , " becomes " | ",
                // which this check turns into no regex.
                if (string.IsNullOrWhiteSpace(pattern.Replace("|", string.Empty))) return null;

                // Terms are not escaped, so regex syntax in a term is honoured; an invalid term
                // throws and is handled below.
                return new System.Text.RegularExpressions.Regex(
                    pattern,
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                    System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            }
            catch (Exception ex)
            {
                // The logged text is the pattern after separators were rewritten to '|'; with a
                // null regex the category never matches.
                Logger.LogWarning($"Invalid pattern '{pattern}': {ex.Message}");
                return null;
            }
        }

        public bool IsCategoryEnabled(Classification classification)
        {
            // A category counts as active only if it is known, enabled and has a visible colour:
            // an alpha of 0.01 or below, as in "#FF000000", switches it off.
            if (classification == Classification.None) return false;
            if (!Categories.TryGetValue(classification, out CategoryConfig cc)) return false;
            if (!cc.Enabled.Value) return false;
            return GetColor(classification).a > 0.01f;
        }

        public bool AnyHighlightCategoryEnabled()
        {
            foreach (KeyValuePair<Classification, CategoryConfig> kv in Categories)
            {
                if (IsCategoryEnabled(kv.Key)) return true;
            }

            return false;
        }

        public Color GetColor(Classification classification)
        {
            // Unknown categories, None among them, draw white.
            if (!Categories.TryGetValue(classification, out CategoryConfig cc)) return Color.white;

            // TryParseHtmlString accepts #RRGGBB, #RRGGBBAA and Unity colour names such as "red";
            // anything else falls back to the category's built-in default instead of failing.
            if (!ColorUtility.TryParseHtmlString(cc.ColorHex.Value ?? string.Empty, out Color color))
            {
                color = GetDefaultColor(classification);
            }

            return color;
        }

        public Color GetFillColor(Classification classification)
        {
            Color color = GetColor(classification);
            // Only a nearly opaque colour gets FillAlpha; a translucent colour keeps its own
            // alpha. With the defaults, "#00FF00FF" (alpha 1) fills at 0.18, while "#00FF0080"
            // (alpha about 0.5) fills at about 0.5.
            if (color.a > 0.95f) color.a = Mathf.Clamp01(FillAlpha.Value);
            return color;
        }

        public Color GetDefaultColor(Classification classification)
        {
            // Used only when the configured colour string fails to parse; None and any other value
            // give white.
            switch (classification)
            {
                case Classification.Terrain: return new Color(0.5f, 0.5f, 0.5f, 1f);
                case Classification.Normal: return new Color(0.23f, 0.51f, 0.96f, 1f);
                case Classification.Luggage: return Color.green;
                case Classification.FakeLuggage: return Color.red;
                case Classification.HostileUninteractive: return new Color(1f, 0.5f, 0f, 1f);
                case Classification.Special: return new Color(1f, 0.84f, 0f, 1f);
                case Classification.Esoteric: return new Color(1f, 0.84f, 0f, 1f);
                case Classification.HostileInteractive: return new Color(1f, 0.13f, 0.13f, 1f);
                default: return Color.white;
            }
        }
    }
}
