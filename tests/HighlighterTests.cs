/*
 * Tests the plugin's on-screen output end to end. Each test places objects with box colliders at
 * given coordinates, loads the plugin, runs frames through EngineHost and checks the GUI calls of
 * the latest frame, picked out by Drawn through the GUI method's name. Labels are told apart by
 * their text, and the crosshair label also by a y equal to TargetLabelY. Outlines, fills and
 * minimap pieces are told apart by DrawTexture counts and rect sizes. Settings change through the
 * plugin's config entries between frames, and keys passed to Frame act as the plugin's hotkeys.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PeakObjectIdentifier.Tests
{
    public class HighlighterTests : PluginTest
    {
        /// <summary>
        /// Texts of the drawn Label calls in draw order; the ordered asserts below depend on that
        /// order.
        /// </summary>
        private static string[] BoxLabels()
        {
            return Drawn("Label").Select(c => c.Text).ToArray();
        }

        [Fact]
        public void CrosshairLabelNamesTheObjectHitAndGoesWhenNothingIsHit()
        {
            // On the camera's axis five units ahead, so the crosshair ray enters this object's box
            // collider.
            Place("Suitcase", 0f, 0f, 5f);
            PeakObjectIdentifierPlugin plugin = Load();

            EngineHost.Frame();
            GuiCall label = Assert.Single(Drawn("Label"));
            Assert.Equal("Suitcase [Luggage]", label.Text);
            Assert.Equal(plugin.TargetLabelY.Value, label.Rect.y);
            Assert.Equal(Color.green, label.Color);

            // A half turn about y points forward along negative z, away from the suitcase, so the
            // ray hits nothing and no label at all is expected.
            Camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            EngineHost.Frame();
            Assert.Empty(Drawn("Label"));
        }

        [Fact]
        public void ScanSkipsFarOversizedAndDisabledObjectsAndKeepsTheNearest()
        {
            // Placed out of order at 12, 5 and 8 units; the expected labels come back nearest
            // first, a, b then c.
            Place("crate_c", 1f, 0f, 12f);
            Place("crate_a", 1f, 0f, 5f);
            Place("crate_b", -1f, 0f, 8f);
            // At 60 units, beyond the scan's reach, since it is left out while crate_c at 12 is
            // kept.
            Place("far_crate", 1f, 0f, 60f);
            // Twenty units wide, so it is left out as oversized although it stands nearer than
            // crate_c.
            Place("big_crate", -1f, 0f, 10f).GetComponent<BoxCollider>().size = new Vector3(20f, 1f, 1f);
            // At 6 units, Rock is nearer than crate_b, yet it is missing from the expected labels,
            // so its Terrain class is not boxed with the default settings.
            Place("Rock", -1f, 0f, 6f);
            PeakObjectIdentifierPlugin plugin = Load();
            plugin.ShowCrosshairTarget.Value = false;
            plugin.ShowBoxLabels.Value = true;

            EngineHost.Frame();
            Assert.Equal(new[] { "crate_a [Normal Object]", "crate_b [Normal Object]", "crate_c [Normal Object]" }, BoxLabels());

            plugin.MaxHighlights.Value = 2;
            // The lower limit shows up in the next frame because of this forced scan, which keeps
            // the two nearest crates.
            HighlighterController.Instance.ForceScan();
            EngineHost.Frame();
            Assert.Equal(new[] { "crate_a [Normal Object]", "crate_b [Normal Object]" }, BoxLabels());
        }

        [Fact]
        public void BoxSurroundsTheObjectIsFilledWhenAskedAndNotDrawnBehindTheCamera()
        {
            Place("Suitcase", 0f, 2f, 10f);
            // Behind the camera, so it adds no outline; the four DrawTexture calls are the four
            // edges of the suitcase's box.
            Place("Bag_behind", 0f, 0f, -10f);
            PeakObjectIdentifierPlugin plugin = Load();
            plugin.ShowCrosshairTarget.Value = false;

            EngineHost.Frame();
            GuiCall[] outline = Drawn("DrawTexture");
            Assert.Equal(4, outline.Length);
            Assert.All(outline, c => Assert.Equal(Color.green, c.Color));
            // The first edge's height equals the thickness, so the first edge drawn is a
            // horizontal one.
            Assert.Equal(plugin.BoxThickness.Value, outline[0].Rect.height);

            plugin.Categories[Classification.Luggage].Fill.Value = true;
            EngineHost.Frame();
            // With fill on, the fill is drawn first and is the fifth texture.
            GuiCall fill = Drawn("DrawTexture")[0];
            Assert.Equal(5, Drawn("DrawTexture").Length);
            Assert.Equal(plugin.FillAlpha.Value, fill.Color.a);
            Assert.Equal(Screen.width / 2f, fill.Rect.x + fill.Rect.width / 2f, 2);
            // The suitcase is 2 units above the camera, so this holds only if the GUI y is
            // measured from the top of the screen, not from the bottom as in WorldToScreenPoint.
            Assert.True(fill.Rect.y + fill.Rect.height < Screen.height / 2f);
        }

        [Fact]
        public void MinimapDotTurnsWithTheCameraAndLeavesOutWhatIsOutOfRange()
        {
            Place("Suitcase", 0f, 0f, 10f);
            PeakObjectIdentifierPlugin plugin = Load();
            plugin.EnableMinimap.Value = true;

            EngineHost.Frame();
            // The map is the texture as wide as MinimapSize and the dot is the one 6 pixels wide;
            // the dot's top plus 3 is its centre.
            GuiCall map = Drawn("DrawTexture").Single(c => c.Rect.width == plugin.MinimapSize.Value);
            float centreY = map.Rect.y + map.Rect.height / 2f;
            GuiCall dot = Drawn("DrawTexture").Single(c => c.Rect.width == 6f);
            // Ahead of the camera shows above the map's centre; after the half turn below, the
            // same object shows below it.
            Assert.True(dot.Rect.y + 3f < centreY);

            Camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            EngineHost.Frame();
            dot = Drawn("DrawTexture").Single(c => c.Rect.width == 6f);
            Assert.True(dot.Rect.y + 3f > centreY);

            // The suitcase is 10 units away, beyond a range of 5, so its dot is left out.
            plugin.MinimapRange.Value = 5f;
            EngineHost.Frame();
            Assert.DoesNotContain(Drawn("DrawTexture"), c => c.Rect.width == 6f);
        }

        [Fact]
        public void DebugKeyLogsWhatIsSeenAndEspKeyStopsTheBoxes()
        {
            Place("Suitcase", 0f, 0f, 5f);
            PeakObjectIdentifierPlugin plugin = Load();

            EngineHost.Frame();
            // F5 writes the crosshair target and the highlighted objects to the log, and the four
            // outline edges are still drawn.
            EngineHost.Frame(KeyCode.F5);
            Assert.Contains("Crosshair target: Suitcase [Luggage]", Log.ToString());
            Assert.Contains("Highlighted: Suitcase [Luggage]", Log.ToString());
            Assert.Equal(4, Drawn("DrawTexture").Length);

            EngineHost.Frame(KeyCode.F9);
            Assert.False(plugin.EnableHighlight.Value);
            Assert.Empty(Drawn("DrawTexture"));
        }

        [Fact]
        public void TestObjectsAreClassedAndTheRockHidesTheOthersFromTheCrosshair()
        {
            PeakObjectIdentifierPlugin plugin = Load();
            plugin.ShowBoxLabels.Value = true;

            EngineHost.Frame(KeyCode.F6);
            // F6 and F7 add the two test objects named in the labels below, each boxed with its
            // class.
            EngineHost.Frame(KeyCode.F7);
            Assert.Contains("PeakObjectIdentifier_FakeLuggage_Test [Fake Luggage]", BoxLabels());
            Assert.Contains("PeakObjectIdentifier_HostileEnemy_Test [Hostile Interactive Object]", BoxLabels());

            EngineHost.Frame(KeyCode.F8);
            EngineHost.Frame();
            // Three labels: the two box labels and the crosshair label for the rock, whose y
            // equals TargetLabelY. Terrain gets no box, and the rock now takes the crosshair from
            // the objects behind it.
            Assert.Equal(3, BoxLabels().Length);
            Assert.Contains("PeakObjectIdentifier_Rock_Test [Terrain]", BoxLabels());
            Assert.Equal(plugin.TargetLabelY.Value, Drawn("Label").Single(c => c.Text.Contains("Rock")).Rect.y);
        }

        [Fact]
        public void NewObjectsAreBoxedOnApplyOrAfterTheScanInterval()
        {
            PeakObjectIdentifierPlugin plugin = Load();
            plugin.ShowCrosshairTarget.Value = false;
            EngineHost.Frame(KeyCode.F10);
            Place("Suitcase", 0f, 0f, 5f);

            // The suitcase was placed after loading, so this frame draws no box for it until the
            // Apply / Refresh button is pressed.
            EngineHost.Frame();
            Assert.Empty(Drawn("DrawTexture"));
            Find("Button_Apply / Refresh").GetComponent<Button>().onClick.Invoke();
            EngineHost.Frame();
            Assert.Equal(4, Drawn("DrawTexture").Length);

            Place("crate", 1f, 0f, 6f);
            EngineHost.Run(plugin.ScanInterval.Value);
            // After one ScanInterval the crate is found too: two outlines of four edges each.
            Assert.Equal(8, Drawn("DrawTexture").Length);
        }

        [Fact]
        public void MasterSwitchOffDrawsNothingButTheSettingsKeyStillOpensThePanel()
        {
            Place("Suitcase", 0f, 0f, 5f);
            PeakObjectIdentifierPlugin plugin = Load();
            plugin.EnableMinimap.Value = true;
            plugin.EnableMod.Value = false;

            EngineHost.Frame(KeyCode.F10);
            // With the mod off, nothing is drawn at all, not even the minimap, but F10 still opens
            // the settings panel.
            Assert.Empty(EngineHost.GuiCalls);
            Assert.True(Find("PeakObjectIdentifier_ModsPanel").gameObject.activeInHierarchy);
        }
    }
}
