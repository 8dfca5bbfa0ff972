// The example host: does for the plugin what BepInEx and the game do, on the stand-ins in stubs/.
// Usage: dotnet run --project example -- [Section.Key=Value...] [keys...], e.g.
// Minimap.EnableMinimap=true F6 F10. The settings are written to the plugin's .cfg before it
// loads, as a player edits it; each key is pressed in turn, one second of frames apart, and the
// last frame's drawing is printed.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using PeakObjectIdentifier;
using UnityEngine;
using UnityEngine.UI;

string configFolder = Path.Combine(Path.GetTempPath(), "PeakObjectIdentifier-example");
if (Directory.Exists(configFolder))
{
    Directory.Delete(configFolder, true);
}

Paths.ConfigPath = configFolder;
Directory.CreateDirectory(configFolder);
File.WriteAllLines(
    Path.Combine(configFolder, PeakObjectIdentifierPlugin.PluginGuid + ".cfg"),
    args.Where(a => a.Contains('=')).Select(a => "[" + a.Substring(0, a.IndexOf('.')) + "]\n" + a.Substring(a.IndexOf('.') + 1).Replace("=", " = ")));

// The scene: a camera at eye height looking along +z, four named objects and a settings menu.
var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
camera.transform.position = new Vector3(0f, 1.5f, 0f);
Place("Suitcase", new Vector3(0f, 1.5f, 6f));
Place("fake_luggage", new Vector3(-3f, 1f, 10f));
Place("Hostile_Bee", new Vector3(3f, 2f, 8f));
Place("Rock_Cliff", new Vector3(0f, 0f, 20f));

var canvas = new GameObject("SettingsMenuCanvas", typeof(RectTransform), typeof(Canvas));
var tabs = new GameObject("Tabs", typeof(RectTransform), typeof(HorizontalLayoutGroup));
tabs.transform.SetParent(canvas.transform, false);
foreach (string label in new[] { "Video", "Audio", "Controls" })
{
    var tab = new GameObject(label, typeof(RectTransform), typeof(Button));
    tab.transform.SetParent(tabs.transform, false);
    var text = new GameObject("Text", typeof(RectTransform), typeof(Text));
    text.transform.SetParent(tab.transform, false);
    text.GetComponent<Text>().text = label;
}

// In play the game keeps the cursor locked and hidden.
Cursor.lockState = CursorLockMode.Locked;
Cursor.visible = false;

// As the loader does: a kept GameObject with the plugin added to it.
var manager = new GameObject("BepInEx_Manager");
UnityEngine.Object.DontDestroyOnLoad(manager);
manager.AddComponent<PeakObjectIdentifierPlugin>();

EngineHost.Run(1f);
foreach (string key in args.Where(a => !a.Contains('=')))
{
    Console.WriteLine("-- pressing " + key);
    EngineHost.Frame(Enum.Parse<KeyCode>(key, true));
    EngineHost.Run(1f);
}

Console.WriteLine("-- last frame's GUI calls");
foreach (GuiCall call in EngineHost.GuiCalls)
{
    Console.WriteLine(call);
}

Console.WriteLine("-- Mods tab and panel");
Transform[] all = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None);
Transform modsTab = all.FirstOrDefault(t => t.name == "PeakObjectIdentifier_ModsTab");
Transform panel = all.FirstOrDefault(t => t.name == "PeakObjectIdentifier_ModsPanel");
Console.WriteLine(modsTab == null ? "Mods tab: none" : $"Mods tab: under {modsTab.parent.name}, last child {modsTab.parent.GetChild(modsTab.parent.childCount - 1) == modsTab}");
Console.WriteLine(panel == null ? "Mods panel: none" : $"Mods panel: {(panel.gameObject.activeInHierarchy ? "open" : "closed")} on {panel.parent.name}");
Console.WriteLine($"Cursor: {Cursor.lockState}, visible {Cursor.visible}");

static void Place(string name, Vector3 position)
{
    new GameObject(name, typeof(BoxCollider)).transform.position = position;
}
