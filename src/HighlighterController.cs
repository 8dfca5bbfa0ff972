using System.Collections.Generic;
using UnityEngine;

namespace PeakObjectIdentifier
{
    /// <summary>
    /// Draws the mod's overlay: the name and class of the object under the crosshair, a screen box
    /// round each highlighted object, and the minimap. The highlighted set is rebuilt only every
    /// ScanInterval seconds, because classifying every nearby collider is costly; the boxes are
    /// drawn every frame from that set. It also reads the mod's hotkeys.
    /// </summary>
    public class HighlighterController : MonoBehaviour
    {
        public static HighlighterController Instance { get; private set; }

        private readonly List<HighlightEntry> _entries = new List<HighlightEntry>();

        private float _nextScan;
        private GameObject _target;
        private Classification _targetClassification;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            var plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null)
            {
                return;
            }

            // The settings key is read before the master switch, so the panel can still be opened
            // to turn the mod back on.
            if (Input.GetKeyDown(plugin.OpenSettingsKey.Value))
            {
                SettingsMenuInjector.Instance?.TogglePanel();
            }

            if (!plugin.EnableMod.Value)
            {
                return;
            }

            UpdateTarget(plugin);
            HandleHotkeys(plugin);

            // Unscaled time keeps the scans going while the game is paused.
            if (Time.unscaledTime >= _nextScan)
            {
                ForceScan();
            }
        }

        private void HandleHotkeys(PeakObjectIdentifierPlugin plugin)
        {
            if (Input.GetKeyDown(plugin.ToggleEspKey.Value))
            {
                plugin.EnableHighlight.Value = !plugin.EnableHighlight.Value;
                ForceScan();
            }

            if (Input.GetKeyDown(plugin.SpawnFakeKey.Value))
            {
                SpawnFakeTest();
            }

            if (Input.GetKeyDown(plugin.SpawnHostileKey.Value))
            {
                SpawnHostileTest();
            }

            if (Input.GetKeyDown(plugin.SpawnRockKey.Value))
            {
                SpawnRockTest();
            }

            if (Input.GetKeyDown(plugin.DebugLogKey.Value))
            {
                plugin.Logger.LogInfo("Crosshair target: " + (_target != null ? Describe(_target, _targetClassification) : "none"));
                foreach (HighlightEntry entry in _entries)
                {
                    if (entry.GameObject != null)
                    {
                        plugin.Logger.LogInfo("Highlighted: " + Describe(entry.GameObject, entry.Classification));
                    }
                }
            }
        }

        /// <summary>
        /// The target is the first collider along the camera's view, so a nearer object such as
        /// the rock test object hides what is behind it.
        /// </summary>
        private void UpdateTarget(PeakObjectIdentifierPlugin plugin)
        {
            _target = null;
            Camera cam = Camera.main;
            if (!plugin.ShowCrosshairTarget.Value || cam == null)
            {
                return;
            }

            if (Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit hit, plugin.MaxDistance.Value))
            {
                _target = hit.collider.gameObject;
                _targetClassification = ObjectClassifier.Classify(_target);
            }
        }

        /// <summary>
        /// Rebuilds the highlighted set at once and restarts the scan timer, so a changed setting,
        /// colour or pattern shows without waiting for the interval. Colliders bigger than
        /// MaxColliderSize on any axis are skipped before classifying, which keeps terrain cheap.
        /// The nearest MaxHighlights objects are kept.
        /// </summary>
        public void ForceScan()
        {
            var plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null)
            {
                return;
            }

            _nextScan = Time.unscaledTime + plugin.ScanInterval.Value;
            _entries.Clear();

            Camera cam = Camera.main;
            if (cam == null || !plugin.EnableHighlight.Value || !plugin.AnyHighlightCategoryEnabled())
            {
                return;
            }

            Vector3 origin = cam.transform.position;
            var seen = new HashSet<GameObject>();
            var found = new List<(float Distance, GameObject GameObject, Classification Classification)>();

            foreach (Collider collider in Physics.OverlapSphere(origin, plugin.HighlightDistance.Value))
            {
                if (!seen.Add(collider.gameObject))
                {
                    continue;
                }

                Vector3 size = collider.bounds.size;
                if (Mathf.Max(size.x, Mathf.Max(size.y, size.z)) > plugin.MaxColliderSize.Value)
                {
                    continue;
                }

                Classification classification = ObjectClassifier.Classify(collider.gameObject);
                if (!plugin.IsCategoryEnabled(classification))
                {
                    continue;
                }

                found.Add(((collider.transform.position - origin).sqrMagnitude, collider.gameObject, classification));
            }

            found.Sort((a, b) => a.Distance.CompareTo(b.Distance));

            for (int i = 0; i < found.Count && i < plugin.MaxHighlights.Value; i++)
            {
                _entries.Add(new HighlightEntry(found[i].GameObject, found[i].Classification));
            }
        }

        public void SpawnFakeTest()
        {
            SpawnTestObject("PeakObjectIdentifier_FakeLuggage_Test", 4f, -1.5f);
        }

        public void SpawnHostileTest()
        {
            SpawnTestObject("PeakObjectIdentifier_HostileEnemy_Test", 4f, 1.5f);
        }

        /// <summary>
        /// The rock sits straight ahead and nearer than the other test objects, so it blocks the
        /// crosshair. Terrain is off by default, so it is hidden from the boxes unless turned on.
        /// </summary>
        public void SpawnRockTest()
        {
            SpawnTestObject("PeakObjectIdentifier_Rock_Test", 2.5f, 0f);
        }

        /// <summary>
        /// Puts a one-unit cube, with its collider, the given distance ahead of the camera and
        /// sideOffset to its right, then scans so that it is boxed at once.
        /// </summary>
        private void SpawnTestObject(string name, float distance, float sideOffset)
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }

            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.position = cam.transform.position + cam.transform.forward * distance + cam.transform.right * sideOffset;
            ForceScan();
        }

        private void OnGUI()
        {
            var plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null || !plugin.EnableMod.Value)
            {
                return;
            }

            Camera cam = Camera.main;
            if (cam != null && plugin.EnableHighlight.Value)
            {
                foreach (HighlightEntry entry in _entries)
                {
                    DrawBox(cam, entry, plugin);
                }
            }

            if (plugin.ShowCrosshairTarget.Value && _target != null)
            {
                GUI.color = plugin.GetColor(_targetClassification);
                GUI.Label(new Rect(Screen.width / 2f - 200f, plugin.TargetLabelY.Value, 400f, 30f), Describe(_target, _targetClassification));
            }

            if (cam != null && plugin.EnableMinimap.Value)
            {
                DrawMinimap(cam, plugin);
            }

            GUI.color = Color.white;
        }

        /// <summary>
        /// The box is the screen rectangle round the eight projected corners of the entry's
        /// bounds. An object with any corner behind the camera is not drawn, because such a corner
        /// projects mirrored. The fill goes first so the outline stays on top.
        /// </summary>
        private void DrawBox(Camera cam, HighlightEntry entry, PeakObjectIdentifierPlugin plugin)
        {
            if (entry.GameObject == null)
            {
                return;
            }

            Bounds bounds = entry.Bounds.Value;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;

            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(
                    (i & 1) == 0 ? bounds.min.x : bounds.max.x,
                    (i & 2) == 0 ? bounds.min.y : bounds.max.y,
                    (i & 4) == 0 ? bounds.min.z : bounds.max.z);
                Vector3 p = cam.WorldToScreenPoint(corner);
                if (p.z <= 0f)
                {
                    return;
                }

                minX = Mathf.Min(minX, p.x);
                maxX = Mathf.Max(maxX, p.x);
                minY = Mathf.Min(minY, p.y);
                maxY = Mathf.Max(maxY, p.y);
            }

            // Screen y grows upward from the bottom, GUI y downward from the top.
            float x = minX, y = Screen.height - maxY, w = maxX - minX, h = maxY - minY;
            float t = plugin.BoxThickness.Value;
            Classification classification = entry.Classification;

            if (plugin.Categories.TryGetValue(classification, out CategoryConfig category) && category.Fill.Value)
            {
                GUI.color = plugin.GetFillColor(classification);
                GUI.DrawTexture(new Rect(x, y, w, h), Texture2D.whiteTexture);
            }

            GUI.color = plugin.GetColor(classification);
            GUI.DrawTexture(new Rect(x, y, w, t), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(x, y + h - t, w, t), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(x, y, t, h), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(x + w - t, y, t, h), Texture2D.whiteTexture);

            if (plugin.ShowBoxLabels.Value)
            {
                GUI.Label(new Rect(x, y - 20f, 300f, 20f), Describe(entry.GameObject, classification));
            }
        }

        /// <summary>
        /// A square in the top-right corner with the camera at its centre and up as the camera's
        /// heading when RotateWithCamera is on, else as world +z. Offsets are taken on the ground
        /// plane, so height and the camera's pitch do not move the dots.
        /// </summary>
        private void DrawMinimap(Camera cam, PeakObjectIdentifierPlugin plugin)
        {
            float size = plugin.MinimapSize.Value;
            float range = plugin.MinimapRange.Value;
            var area = new Rect(Screen.width - size - 20f, 20f, size, size);

            GUI.color = new Color(0f, 0f, 0f, 0.5f);
            GUI.DrawTexture(area, Texture2D.whiteTexture);

            Vector3 forward = Flat(cam.transform.forward);
            Vector3 right = Flat(cam.transform.right);
            float scale = size * 0.5f / range;

            foreach (HighlightEntry entry in _entries)
            {
                if (entry.GameObject == null)
                {
                    continue;
                }

                Vector3 offset = entry.Bounds.Value.center - cam.transform.position;
                offset.y = 0f;
                if (offset.sqrMagnitude > range * range)
                {
                    continue;
                }

                float dx = plugin.MinimapRotate.Value ? Vector3.Dot(offset, right) : offset.x;
                float dz = plugin.MinimapRotate.Value ? Vector3.Dot(offset, forward) : offset.z;

                GUI.color = plugin.GetColor(entry.Classification);
                GUI.DrawTexture(new Rect(area.x + size * 0.5f + dx * scale - 3f, area.y + size * 0.5f - dz * scale - 3f, 6f, 6f), Texture2D.whiteTexture);
            }
        }

        private static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z).normalized;
        }

        private static string Describe(GameObject go, Classification classification)
        {
            return go.name + " [" + Utils.GetClassificationName(classification) + "]";
        }
    }
}
