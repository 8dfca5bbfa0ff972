using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace PeakObjectIdentifier.Tests
{
    public class SettingsMenuTests : PluginTest
    {
        /// <summary>
        /// A settings canvas with a row of tab buttons, as a game's menu has.
        /// </summary>
        private static Transform SettingsCanvas(string rowName, params string[] labels)
        {
            var canvas = new GameObject("SettingsCanvas", typeof(RectTransform), typeof(Canvas));
            var row = new GameObject(rowName, typeof(RectTransform), typeof(HorizontalLayoutGroup));
            row.transform.SetParent(canvas.transform, false);
            foreach (string label in labels)
            {
                var tab = new GameObject(label, typeof(RectTransform), typeof(Button));
                tab.transform.SetParent(row.transform, false);
                var text = new GameObject("Text", typeof(RectTransform), typeof(Text));
                text.transform.SetParent(tab.transform, false);
                text.GetComponent<Text>().text = label;
            }

            return row.transform;
        }

        private static T Control<T>(string rowName)
        {
            // Find returns the first transform with that name, or null. The lookup then also
            // includes inactive children, so a hidden panel's controls are reachable.
            return Find(rowName).GetComponentInChildren<T>(true);
        }

        private static void Type(string rowName, string text)
        {
            InputField field = Control<InputField>(rowName);
            field.text = text;
            // Setting text alone does not end an edit, so onEndEdit is raised by hand to run the
            // listener that commits the value.
            field.onEndEdit.Invoke(text);
        }

        [Fact]
        public void ModsTabIsAddedLastToTheTabRowAndComesBackAfterASceneLoad()
        {
            Transform tabs = SettingsCanvas("Tabs", "Video", "Audio");
            Load();

            EngineHost.Run(1f);
            // The tab is expected as the last child, after the game's own tabs.
            Assert.Equal("PeakObjectIdentifier_ModsTab", tabs.GetChild(tabs.childCount - 1).name);
            Assert.Contains("Added Mods button to settings canvas: SettingsCanvas", Log.ToString());

            SceneManager.LoadScene("Next");
            // The scene load removes the panel along with the canvas, so the plugin must find the
            // new canvas within the 6 seconds run next.
            Assert.Null(Find("PeakObjectIdentifier_ModsPanel"));
            tabs = SettingsCanvas("Tabs", "Video", "Audio");
            EngineHost.Run(6f);
            Assert.Equal("PeakObjectIdentifier_ModsTab", tabs.GetChild(tabs.childCount - 1).name);
            Assert.Equal("SettingsCanvas", Find("PeakObjectIdentifier_ModsPanel").parent.name);
        }

        [Fact]
        public void WeakTabRowsGetNoTabAndTheSearchStopsAfterItsAttempts()
        {
            Directory.CreateDirectory(ConfigFolder);
            // Written before Load so the plugin reads a limit of 2 attempts.
            File.WriteAllText(ConfigFile, "[SettingsMenu]\nMaxSettingsInjectAttempts = 2\n");
            SettingsCanvas("Row", "A", "B", "C");
            Load();

            // The row of three plain buttons uses up both attempts. A proper tab row added
            // afterwards still gets no tab, even after 11 more seconds.
            EngineHost.Run(6f);
            Transform tabs = SettingsCanvas("Tabs", "Video", "Audio");
            EngineHost.Run(11f);
            Assert.Null(Find("PeakObjectIdentifier_ModsTab"));

            // A scene load gives the search fresh attempts, so the tab appears within 1 second.
            SceneManager.LoadScene("Next");
            tabs = SettingsCanvas("Tabs", "Video", "Audio");
            EngineHost.Run(1f);
            Assert.Equal("PeakObjectIdentifier_ModsTab", tabs.GetChild(tabs.childCount - 1).name);
        }

        [Fact]
        public void PanelRowsWriteTheirSettings()
        {
            SettingsCanvas("Tabs", "Video", "Audio");
            PeakObjectIdentifierPlugin plugin = Load();
            GameObject trunk = Place("Trunk", 0f, 0f, 5f);
            EngineHost.Run(1f);

            Find("PeakObjectIdentifier_ModsTab").GetComponent<Button>().onClick.Invoke();
            Assert.True(Find("PeakObjectIdentifier_ModsPanel").gameObject.activeInHierarchy);

            Control<Toggle>("Row_Enable highlight ESP").isOn = false;
            Assert.False(plugin.EnableHighlight.Value);

            Type("Row_Minimap size", "1000");
            // 1000 is expected to be stored as 600. The non-numeric "abc" then leaves 600
            // unchanged.
            Assert.Equal(600f, plugin.MinimapSize.Value);
            Type("Row_Minimap size", "abc");
            Assert.Equal(600f, plugin.MinimapSize.Value);

            Type("Category_Luggage", "#0000FF");
            // The hex text recolours that category's swatch image.
            Assert.Equal(new Color(0f, 0f, 1f), Control<Image>("Category_Luggage").color);

            Assert.Equal(Classification.None, ObjectClassifier.Classify(trunk));
            Type("Pattern_Luggage", "trunk");
            // The trunk is luggage only once the pattern is typed, so the classifier sees the new
            // setting without a reload.
            Assert.Equal(Classification.Luggage, ObjectClassifier.Classify(trunk));

            Find("Button_Spawn fake luggage test object").GetComponent<Button>().onClick.Invoke();
            Assert.NotNull(Find("PeakObjectIdentifier_FakeLuggage_Test"));

            Find("Button_X").GetComponent<Button>().onClick.Invoke();
            Assert.False(Find("PeakObjectIdentifier_ModsPanel").gameObject.activeInHierarchy);
        }

        [Fact]
        public void SettingsKeyWithoutAMenuOpensTheOverlayAndFreesTheCursorWhileOpen()
        {
            Load();
            // The cursor starts locked and hidden, so the test can see it freed and then put back.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            EngineHost.Frame(KeyCode.F10);
            Transform panel = Find("PeakObjectIdentifier_ModsPanel");
            Assert.True(panel.gameObject.activeInHierarchy);
            // With no settings canvas in the scene, the panel sits under a canvas of the plugin's
            // own. An EventSystem must also exist for its controls to get input.
            Assert.Equal("PeakObjectIdentifier_FallbackCanvas", panel.parent.name);
            Assert.NotEmpty(UnityEngine.Object.FindObjectsByType<EventSystem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);

            EngineHost.Frame(KeyCode.F10);
            // The cursor is checked only after one more frame following the closing F10.
            EngineHost.Frame();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
        }
    }
}
