/*
 * Provides shared UI helpers: a lazily parsed tab colour, fonts that are looked up once and
 * cached, a case-insensitive substring test and display names for categories. Each font getter
 * first searches the loaded fonts by name fragment, then asks the OS for named fonts, then falls
 * back to the default font. If the result was null, the lookup runs again on the next access.
 */
using UnityEngine;

namespace PeakObjectIdentifier
{
    public static class Utils
    {
        private static Font _defaultFont;
        private static Font _gameFont;
        private static Font _creditFont;
        /// <summary>
        /// Nullable so that the parse runs only on first access; later reads return the stored
        /// value.
        /// </summary>
        private static Color? _tabColor;

        public static Color TabColor
        {
            get
            {
                if (!_tabColor.HasValue)
                {
                    if (!ColorUtility.TryParseHtmlString("#1c4b82", out Color c))
                    {
                        c = new Color(0.11f, 0.29f, 0.51f, 1f);
                    }

                    _tabColor = c;
                }

                return _tabColor.Value;
            }
        }

        public static Font DefaultFont
        {
            get
            {
                // Unity's == treats a destroyed font as null, so an unloaded font is looked up
                // again rather than returned.
                if (_defaultFont == null)
                {
                    try
                    {
                        _defaultFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
                    }
                    catch
                    {
                        try
                        {
                            _defaultFont = Font.CreateDynamicFontFromOSFont("Arial", 14);
                        }
                        catch
                        {
                            // This leaves the field null, so the next access tries both sources
                            // again; meanwhile null is returned.
                            _defaultFont = null;
                        }
                    }
                }

                return _defaultFont;
            }
        }

        public static Font GameFont
        {
            get
            {
                if (_gameFont == null)
                {
                    _gameFont = FindFont(new[] { "Darumadrop" }, new[] { "Darumadrop One" });
                }

                return _gameFont;
            }
        }

        public static Font CreditFont
        {
            get
            {
                if (_creditFont == null)
                {
                    _creditFont = FindFont(new[] { "Josefin" }, new[] { "Josefin Sans" });
                }

                return _creditFont;
            }
        }

        private static Font FindFont(string[] containsNames, string[] osNames)
        {
            try
            {
                // FindObjectsOfTypeAll also returns loaded fonts that no object in the scene uses,
                // so a game font can be found before any UI shows it.
                Font[] fonts = Resources.FindObjectsOfTypeAll<Font>();

                for (int i = 0; i < fonts.Length; i++)
                {
                    Font f = fonts[i];
                    if (f == null) continue;

                    // The first font whose name contains any fragment, ignoring case, is returned;
                    // the order of the returned array decides between several matches.
                    if (ContainsAny(f.name, containsNames))
                    {
                        return f;
                    }
                }
            }
            catch
            {
                // Ignore and fallback below.
            }

            for (int i = 0; i < osNames.Length; i++)
            {
                try
                {
                    Font f = Font.CreateDynamicFontFromOSFont(osNames[i], 16);
                    if (f != null) return f;
                }
                catch
                {
                    // Ignore and try the next OS font name.
                }
            }

            // Reached when no loaded or OS font matched. This may still be null, in which case the
            // caller's cache stays null and the whole search repeats next time.
            return DefaultFont;
        }

        public static bool ContainsAny(string value, params string[] terms)
        {
            if (string.IsNullOrEmpty(value)) return false;

            for (int i = 0; i < terms.Length; i++)
            {
                // Empty terms are skipped because IndexOf with an empty string returns 0, which
                // would report a match for every value.
                if (string.IsNullOrEmpty(terms[i])) continue;

                if (value.IndexOf(terms[i], System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps categories to display text; None and unknown values give "None".
        /// </summary>
        public static string GetClassificationName(Classification classification)
        {
            switch (classification)
            {
                case Classification.Terrain:
                    return "Terrain";

                case Classification.Normal:
                    return "Normal Object";

                case Classification.Luggage:
                    return "Luggage";

                case Classification.FakeLuggage:
                    return "Fake Luggage";

                case Classification.HostileUninteractive:
                    return "Hostile Uninteractive Object";

                case Classification.Special:
                    return "Special Things";

                case Classification.Esoteric:
                    return "Esoteric Object";

                case Classification.HostileInteractive:
                    return "Hostile Interactive Object";

                default:
                    return "None";
            }
        }
    }
}
