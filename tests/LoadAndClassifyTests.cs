/*
 * Tests plugin loading and name classification. On load, a config file already on disk keeps its
 * saved values while the other defaults are written beside them. ObjectClassifier.Classify picks a
 * class from pattern lists split on commas and semicolons, falls back to ancestor names, and gives
 * None when nothing matches.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace PeakObjectIdentifier.Tests
{
    public class LoadAndClassifyTests : PluginTest
    {
        [Fact]
        public void LoadBindsEverySettingKeepsSavedValuesAndAddsBothComponents()
        {
            Directory.CreateDirectory(ConfigFolder);
            // Only one key is written, so the later asserts show that loading keeps it and fills
            // in every other key with its default.
            File.WriteAllText(ConfigFile, "[Highlight]\nEnableHighlight = false\n");

            PeakObjectIdentifierPlugin plugin = Load();

            Assert.NotNull(plugin.GetComponent<HighlighterController>());
            Assert.NotNull(plugin.GetComponent<SettingsMenuInjector>());
            Assert.False(plugin.EnableHighlight.Value);
            Assert.True(plugin.EnableMod.Value);
            string saved = File.ReadAllText(ConfigFile);
            Assert.Contains("Luggage_Patterns = luggage,suitcase,bag,case", saved);
            Assert.Contains("EnableHighlight = false", saved);
            Assert.Contains("Peak Object Identifier v1.3.0 loaded.", Log.ToString());
        }

        [Fact]
        public void DefaultPatternsClassByPriorityAndAncestorNames()
        {
            Load();
            GameObject holder = Place("suitcase_holder", 0f, 0f, 5f);
            GameObject handle = Place("Handle", 0f, 0f, 5f);
            // Handle matches no pattern by itself; parented under suitcase_holder, it is classed
            // Luggage through that ancestor's name.
            handle.transform.SetParent(holder.transform, true);

            // The name also contains luggage, yet FakeLuggage wins, so classes are tried in
            // priority order.
            Assert.Equal(Classification.FakeLuggage, ObjectClassifier.Classify(Place("fake_luggage", 0f, 0f, 5f)));
            Assert.Equal(Classification.Terrain, ObjectClassifier.Classify(Place("Rock", 0f, 0f, 5f)));
            Assert.Equal(Classification.None, ObjectClassifier.Classify(Place("Nothing", 0f, 0f, 5f)));
            Assert.Equal(Classification.Luggage, ObjectClassifier.Classify(handle));
        }

        [Fact]
        public void InvalidPatternsAndEmptyTermsMatchNothing()
        {
            PeakObjectIdentifierPlugin plugin = Load();
            GameObject suitcase = Place("Suitcase", 0f, 0f, 5f);

            // An unbalanced parenthesis makes the regex invalid: a warning is logged and the whole
            // class then matches nothing, suitcase included.
            plugin.Patterns[Classification.Luggage].Value = "suitcase(";
            plugin.RebuildRegexes();
            Assert.Equal(Classification.None, ObjectClassifier.Classify(suitcase));
            Assert.Contains("[Warning:Peak Object Identifier] Invalid pattern 'suitcase('", Log.ToString());

            // Only separators, so there are no terms and nothing matches.
            plugin.Patterns[Classification.Luggage].Value = ",;";
            plugin.RebuildRegexes();
            Assert.Equal(Classification.None, ObjectClassifier.Classify(suitcase));

            // Empty terms between or after separators are dropped rather than matching every name,
            // as Nothing stays None.
            plugin.Patterns[Classification.Luggage].Value = "suitcase,,bag;";
            plugin.RebuildRegexes();
            Assert.Equal(Classification.Luggage, ObjectClassifier.Classify(suitcase));
            Assert.Equal(Classification.None, ObjectClassifier.Classify(Place("Nothing", 0f, 0f, 5f)));
        }
    }
}
