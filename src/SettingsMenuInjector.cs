/*
 * Adds a "Mods" tab to the game's settings screen and builds the panel that edits the plugin's
 * config entries. Update retries TryInject on an unscaled-time timer. TryInject picks the first
 * active canvas that passes a name filter and a keyword search, then asks a scored tree scan for
 * its button row. If a row is found, the tab button goes into it and a hidden panel is built on
 * the same canvas. TogglePanel can also build the panel on its own screen-space fallback canvas
 * when no settings canvas was found. While the panel is shown, UpdateCursor unlocks and shows the
 * cursor, and it restores the saved cursor state once the panel is hidden.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PeakObjectIdentifier
{
    public class SettingsMenuInjector : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the latest instance, so TogglePanel can be called from elsewhere without
        /// a reference.
        /// </summary>
        public static SettingsMenuInjector Instance { get; private set; }

        /// <summary>
        /// The settings canvas chosen by TryInject. TogglePanel uses it as the panel's parent, and
        /// it is cleared on every scene load.
        /// </summary>
        private Canvas _targetCanvas;
        /// <summary>
        /// Built only when TogglePanel runs with no target canvas. It is kept across scenes and
        /// created once.
        /// </summary>
        private Canvas _fallbackCanvas;

        private GameObject _modsTabButton;
        /// <summary>
        /// The single panel instance. CreateModsPanel returns early while this is set, so a second
        /// panel is never built beside it.
        /// </summary>
        private GameObject _modsPanel;

        /// <summary>
        /// Once true, Update stops scheduling attempts until the next scene load resets it.
        /// </summary>
        private bool _injected;
        private int _attempts;
        /// <summary>
        /// Unscaled time before which Update will not try again. A scene load does not reset it, so
        /// the first attempt in a new scene waits out any remaining interval.
        /// </summary>
        private float _nextInjectAttempt;

        /// <summary>
        /// True from the frame the panel opens until the frame it is seen closed. It guards the two
        /// saved cursor fields below.
        /// </summary>
        private bool _cursorSaved;
        private CursorLockMode _savedCursorLock;
        private bool _savedCursorVisible;

        private void Awake()
        {
            Instance = this;
            // Every scene load must reset the injection state, so the handler is attached here and
            // detached in OnDestroy.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Resets the per-scene search so the new scene's settings canvas gets a fresh set of
            // attempts. _modsPanel is not cleared here. If it was destroyed with the old scene,
            // Unity's overloaded null check reports it as null, and CreateModsPanel can build a
            // new one.
            ObjectClassifier.ClearCache();
            _injected = false;
            _attempts = 0;
            _targetCanvas = null;
            _modsTabButton = null;
        }

        private void Update()
        {
            // Runs before the plugin check, so the cursor is still managed when the plugin
            // instance is missing.
            UpdateCursor();

            var plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null)
            {
                return;
            }

            if (!plugin.AutoInjectSettingsTab.Value || _injected)
            {
                return;
            }

            int maxAttempts = plugin.MaxSettingsInjectAttempts.Value;
            // The attempt budget comes from config and is read every frame. With a maximum of 0 or
            // less, no attempt is ever made.
            if (_attempts >= maxAttempts)
            {
                return;
            }

            if (Time.unscaledTime < _nextInjectAttempt)
            {
                return;
            }

            // The interval is floored at one second. A configured 0.25 still spaces attempts 1 s
            // apart, and a configured 3 gives 3 s. The attempt is counted before TryInject runs,
            // so attempts that find nothing still use up the budget.
            float interval = Mathf.Max(1f, plugin.SettingsInjectInterval.Value);
            _nextInjectAttempt = Time.unscaledTime + interval;
            _attempts++;

            TryInject();
        }

        private void UpdateCursor()
        {
            // activeInHierarchy is false both when the panel itself is hidden and when its parent
            // canvas is inactive. Either case counts as closed.
            bool panelOpen = _modsPanel != null && _modsPanel.activeInHierarchy;

            if (panelOpen)
            {
                // The cursor state is captured only on the first open frame. Later frames would
                // otherwise read the unlocked state that this method set itself.
                if (!_cursorSaved)
                {
                    _savedCursorLock = Cursor.lockState;
                    _savedCursorVisible = Cursor.visible;
                    _cursorSaved = true;
                }

                // This is written again on every open frame, so game code that relocks the cursor
                // is overridden while the panel stays visible.
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else if (_cursorSaved)
            {
                // The saved state is restored once, and clearing the flag means the next open
                // saves afresh.
                Cursor.lockState = _savedCursorLock;
                Cursor.visible = _savedCursorVisible;
                _cursorSaved = false;
            }
        }

        /// <summary>
        /// Builds the panel on first use, then flips its visibility. When TryInject has already
        /// placed a panel on the settings canvas, this only toggles it.
        /// </summary>
        public void TogglePanel()
        {
            if (_modsPanel == null)
            {
                Transform parent;
                if (_targetCanvas != null)
                {
                    parent = _targetCanvas.transform;
                }
                else
                {
                    // Used when no settings canvas was found, so the panel is still reachable. The
                    // fallback canvas is created once and reused.
                    CreateFallbackCanvas();
                    parent = _fallbackCanvas.transform;
                }

                CreateModsPanel(parent);

                // A new panel starts hidden, as an injected one does, so the toggle below opens it
                // on the first press.
                if (_modsPanel != null)
                {
                    _modsPanel.SetActive(false);
                }
            }

            // CreateModsPanel builds nothing when the plugin instance is missing, so the panel may
            // still be null at this point.
            if (_modsPanel == null)
            {
                return;
            }

            _modsPanel.SetActive(!_modsPanel.activeSelf);
            if (_modsPanel.activeSelf)
            {
                // Bringing the opened panel to the end of its parent's children makes it draw over
                // its siblings.
                _modsPanel.transform.SetAsLastSibling();
            }
        }

        private void TryInject()
        {
            var plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null)
            {
                return;
            }

            Canvas[] canvases;
            try
            {
                // Only active canvases are returned. Any exception from the lookup makes this
                // attempt give up quietly, and Update schedules the next one.
                canvases = UnityEngine.Object.FindObjectsByType<Canvas>(
                    FindObjectsInactive.Exclude,
                    FindObjectsSortMode.None);
            }
            catch
            {
                return;
            }

            if (canvases == null || canvases.Length == 0)
            {
                return;
            }

            foreach (var canvas in canvases)
            {
                if (canvas == null || canvas.gameObject == null)
                {
                    continue;
                }

                // Skips canvases this code creates, such as the fallback canvas, whose names carry
                // this prefix.
                if (canvas.gameObject.name.Contains("PeakObjectIdentifier"))
                {
                    continue;
                }

                if (!IsLikelySettingsCanvas(canvas))
                {
                    continue;
                }

                // Passing the keyword test is not enough. The canvas also needs a button row that
                // scores at least 6, or the search moves on to the next canvas.
                var tabContainer = FindSettingsTabContainer(canvas.transform);
                if (tabContainer == null)
                {
                    continue;
                }

                // The first canvas that passes every check wins, and the loop stops at the return
                // below. The order of the canvas array is not sorted, so with several candidates
                // the choice is not fixed.
                _targetCanvas = canvas;

                CreateNewTabButton(tabContainer);
                // If a panel already exists, for example on the fallback canvas from an earlier
                // TogglePanel, CreateModsPanel keeps that one. The new tab then toggles the
                // existing panel.
                CreateModsPanel(canvas.transform);

                if (_modsPanel != null)
                {
                    _modsPanel.SetActive(false);
                }

                _injected = true;
                plugin.Logger?.LogInfo("Added Mods button to settings canvas: " + canvas.gameObject.name);
                return;
            }
        }

        /// <summary>
        /// A canvas qualifies when its own name has none of the excluded words and some transform
        /// in its upper tree has a settings-related name.
        /// </summary>
        private bool IsLikelySettingsCanvas(Canvas canvas)
        {
            if (canvas == null || canvas.gameObject == null)
            {
                return false;
            }

            string[] excludeKeywords =
            {
                "Popup", "Dialog", "Error", "Message", "Disconnect", "Photon",
                "Loading", "HUD", "Chat", "Tooltip", "Notification"
            };

            if (Utils.ContainsAny(canvas.gameObject.name, excludeKeywords))
            {
                return false;
            }

            // The node count is shared by reference across the whole recursive search, so 400 is a
            // budget for the entire canvas, not for each branch.
            int nodes = 0;
            return ContainsSettingsKeyword(canvas.transform, 0, ref nodes);
        }

        private bool ContainsSettingsKeyword(Transform t, int depth, ref int nodes)
        {
            // The root is at depth 0, so transforms down to depth 5 are checked. Because the limit
            // is tested before the increment, up to 401 nodes can be visited. The search is
            // depth-first and stops at the first matching name.
            if (t == null || depth > 5 || nodes > 400)
            {
                return false;
            }

            nodes++;

            string[] keywords =
            {
                "Settings", "Options", "Video", "Audio", "Graphics", "Display",
                "Sound", "Controls", "Keybinds", "Gameplay", "Accessibility",
                "Interface", "Input"
            };

            if (Utils.ContainsAny(t.name, keywords))
            {
                return true;
            }

            for (int i = 0; i < t.childCount; i++)
            {
                if (ContainsSettingsKeyword(t.GetChild(i), depth + 1, ref nodes))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the highest-scoring button row under root, or null when even the best score is
        /// below 6. For example, an unnamed layout with two plain buttons labeled with short words
        /// scores 1 + 1 = 2 and is rejected.
        /// </summary>
        private Transform FindSettingsTabContainer(Transform root)
        {
            Transform best = null;
            int bestScore = 0;
            int nodes = 0;
            ScanTransformForTabContainers(root, 0, ref nodes, ref best, ref bestScore);

            if (bestScore < 6)
            {
                return null;
            }

            return best;
        }

        /// <summary>
        /// Visits the tree in pre-order within depth 6 and a shared budget of 600 nodes. Only
        /// transforms with a LayoutGroup and at least two children are scored. A later candidate
        /// replaces the best only with a strictly higher score, so on a tie the first one found is
        /// kept.
        /// </summary>
        private void ScanTransformForTabContainers(Transform t, int depth, ref int nodes, ref Transform best, ref int bestScore)
        {
            if (t == null || depth > 6 || nodes > 600)
            {
                return;
            }

            nodes++;

            if (t.childCount >= 2 && t.GetComponent<LayoutGroup>() != null)
            {
                int score = EvaluateTabContainer(t);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = t;
                }
            }

            for (int i = 0; i < t.childCount; i++)
            {
                ScanTransformForTabContainers(t.GetChild(i), depth + 1, ref nodes, ref best, ref bestScore);
            }
        }

        /// <summary>
        /// Scoring: +3 for a tab-like container name, +3 for each child button whose label is a tab
        /// word, and +1 for each other short label. A further +4 is added when at least two labels
        /// are tab words, and +2 when a Tab, Category or Sidebar name holds at least two usable
        /// labels. For example, "TabBar" with buttons Video and Audio scores 3 + 3 + 3 + 4 + 2 =
        /// 15.
        /// </summary>
        private int EvaluateTabContainer(Transform t)
        {
            int score = 0;
            int selectableLabels = 0;
            int tabLabels = 0;

            string goName = t.name;
            string[] positiveNames = { "Tab", "Category", "Sidebar", "Pages" };

            if (Utils.ContainsAny(goName, positiveNames))
            {
                score += 3;
            }

            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);

                // Only children that carry a Button or Toggle themselves are counted. Buttons
                // nested deeper inside a child are not seen by this loop.
                if (child.GetComponent<Button>() == null && child.GetComponent<Toggle>() == null)
                {
                    continue;
                }

                string text = GetLabelText(child);
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                // Action words are checked before tab words, so a label that matches both is
                // dropped. Because "Mods" is on the action list, the injected tab does not add to
                // any score.
                if (IsActionLabel(text))
                {
                    continue;
                }

                selectableLabels++;

                if (IsTabLabel(text))
                {
                    tabLabels++;
                    score += 3;
                }
                else if (text.Length <= 24)
                {
                    // A label of up to 24 characters that is not a tab word still adds a point.
                    // Longer ones count only toward the two-label thresholds.
                    score += 1;
                }
            }

            if (selectableLabels >= 2 && tabLabels >= 2)
            {
                score += 4;
            }

            if (selectableLabels >= 2 && Utils.ContainsAny(goName, new[] { "Tab", "Category", "Sidebar" }))
            {
                score += 2;
            }

            return score;
        }

        /// <summary>
        /// Finds a label without a compile-time dependency on TextMeshPro. It looks first for a
        /// legacy Text anywhere below, including inactive children. If that fails, it looks for any
        /// component whose type name marks it as a TMP text, and reads that component's "text"
        /// property through reflection.
        /// </summary>
        private string GetLabelText(Transform selectable)
        {
            try
            {
                var text = selectable.GetComponentInChildren<Text>(true);
                if (text != null && !string.IsNullOrWhiteSpace(text.text))
                {
                    return text.text.Trim();
                }

                foreach (var comp in selectable.GetComponentsInChildren<Component>(true))
                {
                    if (comp == null)
                    {
                        continue;
                    }

                    var type = comp.GetType();
                    if (type.Name.Contains("TMP_Text") || type.Name.Contains("TextMeshPro"))
                    {
                        try
                        {
                            var prop = type.GetProperty("text");
                            // If no "text" property exists, prop is null and value becomes null,
                            // and the loop moves on to the next component.
                            string value = prop?.GetValue(comp, null) as string;
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                return value.Trim();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            // An empty result is also what any exception in the search produces.
            // EvaluateTabContainer treats it as an unlabeled child and skips it.
            return string.Empty;
        }

        private bool IsActionLabel(string label)
        {
            string[] actions =
            {
                "Host", "Play", "Quit", "Exit", "Resume", "Start", "Join", "Disconnect",
                "OK", "Okay", "Cancel", "Back", "Close", "Apply", "Return", "Continue",
                "Respawn", "Spawn", "Test", "Mods"
            };

            return Utils.ContainsAny(label, actions);
        }

        private bool IsTabLabel(string label)
        {
            string[] tabs =
            {
                "Video", "Audio", "Graphics", "Display", "Sound", "Music",
                "Controls", "Keybinds", "Bindings", "Input", "Gameplay",
                "General", "Accessibility", "Interface", "Settings", "Options",
                "Network", "Game", "Misc"
            };

            return Utils.ContainsAny(label, tabs);
        }

        /// <summary>
        /// Adds a tab button styled with the mod's own colors, not a copy of the game's tabs. Its
        /// LayoutElement gives the container's layout group a 150×36 preferred size to work with.
        /// </summary>
        private void CreateNewTabButton(Transform container)
        {
            if (container == null)
            {
                return;
            }

            GameObject tabGo = CreateUIObject(container, "PeakObjectIdentifier_ModsTab", Vector2.zero);

            Image tabImage = tabGo.AddComponent<Image>();
            tabImage.color = Utils.TabColor;

            Button tabButton = tabGo.AddComponent<Button>();
            tabButton.targetGraphic = tabImage;

            LayoutElement le = tabGo.AddComponent<LayoutElement>();
            le.preferredWidth = 150f;
            le.preferredHeight = 36f;

            GameObject textGo = CreateUIObject(tabGo.transform, "Text", Vector2.zero);
            StretchFull(textGo.GetComponent<RectTransform>(), 0f, 0f, 0f, 0f);

            Text text = textGo.AddComponent<Text>();
            text.text = "Mods";
            text.font = Utils.GameFont;
            text.fontSize = 18;
            text.color = Color.white;
            text.alignment = TextAnchor.MiddleCenter;
            text.fontStyle = FontStyle.Bold;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Truncate;

            // The tab only toggles the panel. Building and hiding the panel are handled by the
            // caller.
            tabButton.onClick.AddListener(() => TogglePanel());

            // Moving the tab to the end of the container places it after the game's existing tabs
            // in the layout order.
            tabGo.transform.SetAsLastSibling();
            _modsTabButton = tabGo;
        }

        /// <summary>
        /// Builds the full panel once and stores it in _modsPanel. It does nothing if the parent is
        /// null, a panel already exists, or the plugin instance is missing. Callers hide the result
        /// themselves.
        /// </summary>
        private void CreateModsPanel(Transform parent)
        {
            if (parent == null || _modsPanel != null)
            {
                return;
            }

            var plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null)
            {
                return;
            }

            _modsPanel = CreateUIObject(parent, "PeakObjectIdentifier_ModsPanel", Vector2.zero);
            RectTransform panelRt = _modsPanel.GetComponent<RectTransform>();
            // The panel fills its parent less a 120 px inset on the left and right and 80 px on
            // the top and bottom. On a 1920×1080 canvas that gives 1680×920.
            StretchFull(panelRt, 120f, 80f, 120f, 80f);

            Image panelImage = _modsPanel.AddComponent<Image>();
            panelImage.color = new Color(0.05f, 0.06f, 0.09f, 0.97f);
            panelImage.raycastTarget = true;

            VerticalLayoutGroup root = _modsPanel.AddComponent<VerticalLayoutGroup>();
            root.padding = new RectOffset(16, 16, 16, 16);
            root.spacing = 10f;
            // The root sizes each child to its preferred height, and the scroll area's
            // flexibleHeight takes the height that is left.
            root.childControlWidth = true;
            root.childControlHeight = true;
            root.childForceExpandWidth = true;
            root.childForceExpandHeight = false;

            GameObject header = CreateHorizontal(root.transform, "Header", 44f);
            CreateText(header.transform, "PEAK Object Identifier", 28, Color.white, TextAnchor.MiddleLeft, true, 0f, 1f);
            // The X button only hides the panel. It stays built and is reopened through
            // TogglePanel.
            CreateButton(header.transform, "X", new Color(0.65f, 0.15f, 0.15f, 1f), Color.white, () =>
            {
                _modsPanel.SetActive(false);
            }, 36f, 36f);

            CreateText(root.transform, "Client-side identification, highlighting, colors, and minimap.", 14, new Color(0.75f, 0.78f, 0.85f), TextAnchor.MiddleLeft, false, 0f, 0f);

            CreateSeparator(root.transform);

            // Every settings row below goes into the scroll content, not into root. Only the
            // header, subtitle, separators and footer sit directly in the panel's layout.
            CreateScrollArea(root.transform, out GameObject content);
            Transform scroll = content.transform;

            CreateSection(scroll, "General");
            CreateToggleRow(scroll, "Enable mod", plugin.EnableMod);
            CreateToggleRow(scroll, "Show object under crosshair", plugin.ShowCrosshairTarget);
            CreateToggleRow(scroll, "Enable highlight ESP", plugin.EnableHighlight);
            CreateToggleRow(scroll, "Show ESP labels", plugin.ShowBoxLabels);
            // Turning this off stops future injection attempts in Update. An already injected tab
            // stays in place.
            CreateToggleRow(scroll, "Auto inject settings button", plugin.AutoInjectSettingsTab);

            CreateSection(scroll, "Minimap");
            CreateToggleRow(scroll, "Enable minimap", plugin.EnableMinimap);
            CreateToggleRow(scroll, "Rotate minimap with camera", plugin.MinimapRotate);
            // The minimum and maximum passed here are applied by CreateFloatRow when the field is
            // committed.
            CreateFloatRow(scroll, "Minimap size", plugin.MinimapSize, 80f, 600f);
            CreateFloatRow(scroll, "Minimap range", plugin.MinimapRange, 10f, 500f);

            CreateSection(scroll, "Highlight Categories");
            CreateText(scroll, "Enable/disable categories, choose fill, and change colors.", 13, new Color(0.75f, 0.78f, 0.85f), TextAnchor.MiddleLeft, false, 0f, 0f);
            // One row is built for each classification in UiOrder. CreateCategoryRow skips a
            // classification that has no entry in Categories.
            foreach (Classification classification in PeakObjectIdentifierPlugin.UiOrder)
            {
                CreateCategoryRow(scroll, classification);
            }

            CreateSection(scroll, "Patterns");
            CreateText(scroll, "Comma-separated regex-like patterns. Priority: Fake Luggage > Esoteric > Special > Hostile Interactive > Hostile Uninteractive > Luggage > Normal > Terrain.", 13, new Color(0.75f, 0.78f, 0.85f), TextAnchor.MiddleLeft, false, 0f, 0f);
            foreach (Classification classification in PeakObjectIdentifierPlugin.UiOrder)
            {
                CreatePatternRow(scroll, classification);
            }

            CreateSection(scroll, "Testing");
            CreateButton(scroll, "Apply / Refresh", Utils.TabColor, Color.white, () =>
            {
                // Regexes are rebuilt before the rescan, so the scan uses the pattern text saved
                // most recently.
                plugin.RebuildRegexes();
                HighlighterController.Instance?.ForceScan();
            }, 0f, 34f);
            CreateButton(scroll, "Spawn fake luggage test object", new Color(0.25f, 0.25f, 0.3f, 1f), Color.white, () =>
            {
                HighlighterController.Instance?.SpawnFakeTest();
            }, 0f, 30f);
            CreateButton(scroll, "Spawn hostile interactive test object", new Color(0.25f, 0.25f, 0.3f, 1f), Color.white, () =>
            {
                HighlighterController.Instance?.SpawnHostileTest();
            }, 0f, 30f);
            CreateButton(scroll, "Spawn rock occluder", new Color(0.25f, 0.25f, 0.3f, 1f), Color.white, () =>
            {
                HighlighterController.Instance?.SpawnRockTest();
            }, 0f, 30f);

            CreateSeparator(root.transform);

            GameObject footer = CreateHorizontal(root.transform, "Footer", 28f);
            HorizontalLayoutGroup footerLayout = footer.GetComponent<HorizontalLayoutGroup>();
            footerLayout.childAlignment = TextAnchor.MiddleCenter;

            CreateText(footer.transform, "Made with \ud83d\udc9c by ", 16, Color.white, TextAnchor.MiddleCenter, false, 0f, 0f, Utils.GameFont);
            CreateText(footer.transform, "Example Studio", 16, Utils.TabColor, TextAnchor.MiddleCenter, true, 0f, 0f, Utils.CreditFont);

            // Moved to the end of its parent's children, so the panel draws above the canvas's
            // existing UI.
            _modsPanel.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Builds a vertical-only ScrollRect and returns its root, with the inner content object
        /// passed out for adding rows. The root's flexible height of 1 lets it fill the panel
        /// height left over by the fixed rows.
        /// </summary>
        private GameObject CreateScrollArea(Transform parent, out GameObject content)
        {
            GameObject scrollRoot = CreateUIObject(parent, "ScrollArea", Vector2.zero);
            LayoutElement rootLe = scrollRoot.AddComponent<LayoutElement>();
            rootLe.flexibleWidth = 1f;
            rootLe.flexibleHeight = 1f;

            Image rootImage = scrollRoot.AddComponent<Image>();
            rootImage.color = new Color(0f, 0f, 0f, 0.15f);

            ScrollRect scrollRect = scrollRoot.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.scrollSensitivity = 20f;

            GameObject viewport = CreateUIObject(scrollRoot.transform, "Viewport", Vector2.zero);
            StretchFull(viewport.GetComponent<RectTransform>(), 0f, 0f, 0f, 0f);
            Image viewportImage = viewport.AddComponent<Image>();
            viewportImage.color = new Color(1f, 1f, 1f, 0.05f);
            // The viewport's Image gives the Mask its shape. With showMaskGraphic off, only the
            // clipping applies and the image itself is not drawn.
            Mask mask = viewport.AddComponent<Mask>();
            mask.showMaskGraphic = false;

            GameObject contentGo = CreateUIObject(viewport.transform, "Content", Vector2.zero);
            RectTransform contentRt = contentGo.GetComponent<RectTransform>();
            // Content is anchored and pivoted at the top, so the ContentSizeFitter grows it
            // downward. Scrolling then moves it within the viewport starting from the first row.
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = Vector2.one;
            contentRt.pivot = new Vector2(0.5f, 1f);
            contentRt.offsetMin = Vector2.zero;
            contentRt.offsetMax = Vector2.zero;

            VerticalLayoutGroup contentLayout = contentGo.AddComponent<VerticalLayoutGroup>();
            contentLayout.padding = new RectOffset(4, 8, 4, 4);
            contentLayout.spacing = 8f;
            contentLayout.childControlWidth = true;
            contentLayout.childControlHeight = false;
            contentLayout.childForceExpandWidth = true;
            contentLayout.childForceExpandHeight = false;

            ContentSizeFitter fitter = contentGo.AddComponent<ContentSizeFitter>();
            // Content height follows the vertical layout's preferred height, so the scrollable
            // range grows as rows are added.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            scrollRect.viewport = viewport.GetComponent<RectTransform>();
            scrollRect.content = contentRt;

            content = contentGo;
            return scrollRoot;
        }

        private void CreateSection(Transform parent, string title)
        {
            CreateText(parent, title, 20, Utils.TabColor, TextAnchor.MiddleLeft, true, 0f, 0f);
            CreateSeparator(parent);
        }

        private GameObject CreateSeparator(Transform parent)
        {
            // A 2 px high rule in the tab color at 55% alpha. The LayoutElement height keeps the
            // layout groups from resizing it.
            GameObject sep = CreateUIObject(parent, "Separator", new Vector2(0f, 2f));
            Image image = sep.AddComponent<Image>();
            image.color = new Color(Utils.TabColor.r, Utils.TabColor.g, Utils.TabColor.b, 0.55f);
            LayoutElement le = sep.AddComponent<LayoutElement>();
            le.preferredHeight = 2f;
            return sep;
        }

        /// <summary>
        /// Builds one row per highlight category: a color swatch, a name, On and Fill toggles, and
        /// a hex color field. The toggle callbacks write to the category's config entries and ask
        /// the highlighter to rescan.
        /// </summary>
        private void CreateCategoryRow(Transform parent, Classification classification)
        {
            var plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null)
            {
                return;
            }

            // A classification with no category entry gets no row.
            if (!plugin.Categories.TryGetValue(classification, out var category))
            {
                return;
            }

            GameObject row = CreateHorizontal(parent, "Category_" + classification.ToString(), 34f);

            // Color swatch
            GameObject swatch = CreateUIObject(row.transform, "Swatch", new Vector2(18f, 18f));
            Image swatchImage = swatch.AddComponent<Image>();
            swatchImage.color = plugin.GetColor(classification);
            LayoutElement swatchLe = swatch.AddComponent<LayoutElement>();
            swatchLe.preferredWidth = 18f;
            swatchLe.preferredHeight = 18f;

            // Label
            Text label = CreateText(row.transform, Utils.GetClassificationName(classification), 16, plugin.GetColor(classification), TextAnchor.MiddleLeft, true, 240f, 1f);

            // Enabled toggle + label
            CreateToggleWithLabel(
                row.transform,
                category.Enabled.Value,
                value =>
                {
                    category.Enabled.Value = value;
                    HighlighterController.Instance?.ForceScan();
                },
                "On",
                80f);

            // Fill toggle + label
            CreateToggleWithLabel(
                row.transform,
                category.Fill.Value,
                value =>
                {
                    category.Fill.Value = value;
                    HighlighterController.Instance?.ForceScan();
                },
                "Fill",
                90f);

            // Hex input
            CreateInputField(
                row.transform,
                category.ColorHex.Value,
                value =>
                {
                    category.ColorHex.Value = value;
                    // The color is read back through GetColor, not taken from the typed text. The
                    // swatch and label therefore show whatever color the plugin derives from the
                    // stored hex value.
                    Color newColor = plugin.GetColor(classification);
                    swatchImage.color = newColor;
                    label.color = newColor;
                    HighlighterController.Instance?.ForceScan();
                },
                140f);
        }

        /// <summary>
        /// Each pattern row writes its text field straight to that classification's pattern entry.
        /// The change takes effect once the regexes are rebuilt in the same callback.
        /// </summary>
        private void CreatePatternRow(Transform parent, Classification classification)
        {
            var plugin = PeakObjectIdentifierPlugin.Instance;
            if (plugin == null)
            {
                return;
            }

            if (!plugin.Patterns.TryGetValue(classification, out var pattern))
            {
                return;
            }

            GameObject row = CreateHorizontal(parent, "Pattern_" + classification.ToString(), 30f);
            CreateText(row.transform, Utils.GetClassificationName(classification), 14, plugin.GetColor(classification), TextAnchor.MiddleLeft, true, 220f, 0f);

            CreateInputField(
                row.transform,
                pattern.Value,
                value =>
                {
                    pattern.Value = value;
                    plugin.RebuildRegexes();
                    HighlighterController.Instance?.ForceScan();
                },
                0f);
        }

        /// <summary>
        /// Builds a label and a text field for a float setting. The value is shown with up to two
        /// decimals, so 150.5 appears as "150.5" and 200 as "200".
        /// </summary>
        private void CreateFloatRow(Transform parent, string label, ConfigEntry<float> entry, float min, float max)
        {
            GameObject row = CreateHorizontal(parent, "Row_" + label, 30f);
            CreateText(row.transform, label, 15, Color.white, TextAnchor.MiddleLeft, false, 260f, 1f);

            CreateInputField(
                row.transform,
                entry.Value.ToString("0.##"),
                value =>
                {
                    // Parsing uses the current culture, as ToString above does. Committed input is
                    // clamped: with the size range of 80–600, "1000" is stored as 600. Text that
                    // does not parse leaves the entry as it was, but the rescan still runs.
                    if (float.TryParse(value, out float parsed))
                    {
                        entry.Value = Mathf.Clamp(parsed, min, max);
                    }

                    HighlighterController.Instance?.ForceScan();
                },
                120f);
        }

        /// <summary>
        /// Creates the overlay canvas only once. It sits at sorting order 9999 so it draws above
        /// the game's overlay canvases, scales against a 1920×1080 reference, and is kept across
        /// scene loads.
        /// </summary>
        private void CreateFallbackCanvas()
        {
            if (_fallbackCanvas != null)
            {
                return;
            }

            // A canvas without an EventSystem in the scene does not receive clicks, so one is made
            // sure of before the canvas exists.
            EnsureEventSystem();

            var go = new GameObject(
                "PeakObjectIdentifier_FallbackCanvas",
                typeof(RectTransform),
                typeof(Canvas),
                typeof(CanvasScaler),
                typeof(GraphicRaycaster));

            _fallbackCanvas = go.GetComponent<Canvas>();
            _fallbackCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            _fallbackCanvas.sortingOrder = 9999;

            var scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        /// <summary>
        /// Adds a persistent EventSystem with a StandaloneInputModule only when no active one is
        /// found. Any exception is ignored, which leaves the scene as it was.
        /// </summary>
        private void EnsureEventSystem()
        {
            try
            {
                var existing = UnityEngine.Object.FindObjectsByType<EventSystem>(
                    FindObjectsInactive.Exclude,
                    FindObjectsSortMode.None);

                if (existing != null && existing.Length > 0)
                {
                    return;
                }

                var go = new GameObject(
                    "PeakObjectIdentifier_EventSystem",
                    typeof(EventSystem),
                    typeof(StandaloneInputModule));
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates a row whose children get their widths from the layout and keep their own
        /// heights. The height is set both as the size and as the preferred height, so parent
        /// layouts size the row the same way whether or not they control height.
        /// </summary>
        private GameObject CreateHorizontal(Transform parent, string name, float preferredHeight)
        {
            GameObject go = CreateUIObject(parent, name, new Vector2(0f, preferredHeight));
            HorizontalLayoutGroup layout = go.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 8f;
            layout.childControlWidth = true;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;

            LayoutElement le = go.AddComponent<LayoutElement>();
            le.preferredHeight = preferredHeight;
            return go;
        }

        private void CreateToggleRow(Transform parent, string label, ConfigEntry<bool> entry)
        {
            GameObject row = CreateHorizontal(parent, "Row_" + label, 30f);
            CreateText(row.transform, label, 16, Color.white, TextAnchor.MiddleLeft, false, 0f, 1f);
            // Unlike the category toggles, these rows only write the config entry and do not
            // trigger a rescan.
            CreateToggle(row.transform, entry.Value, value => { entry.Value = value; });
        }

        /// <summary>
        /// Wraps a toggle and a small caption in a fixed-width group. The group does not control
        /// its children's sizes, so the 26 px toggle and the caption keep their own sizes.
        /// </summary>
        private GameObject CreateToggleWithLabel(Transform parent, bool initial, Action<bool> onChanged, string label, float width)
        {
            GameObject group = CreateUIObject(parent, "Toggle_" + label, new Vector2(width, 24f));
            HorizontalLayoutGroup layout = group.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 4f;
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;

            LayoutElement le = group.AddComponent<LayoutElement>();
            le.preferredWidth = width;

            CreateToggle(group.transform, initial, onChanged);
            CreateText(group.transform, label, 12, Color.white, TextAnchor.MiddleLeft, false, 0f, 0f);

            return group;
        }

        private GameObject CreateToggle(Transform parent, bool initial, Action<bool> onChanged)
        {
            GameObject go = CreateUIObject(parent, "Toggle", new Vector2(26f, 26f));

            Toggle toggle = go.AddComponent<Toggle>();

            GameObject background = CreateUIObject(go.transform, "Background", Vector2.zero);
            RectTransform bgRt = background.GetComponent<RectTransform>();
            StretchFull(bgRt, 0f, 0f, 0f, 0f);
            Image bgImage = background.AddComponent<Image>();
            bgImage.color = new Color(0.15f, 0.15f, 0.15f, 1f);

            GameObject checkmark = CreateUIObject(background.transform, "Checkmark", new Vector2(16f, 16f));
            RectTransform check = checkmark.GetComponent<RectTransform>();
            CenterRect(check, 16f, 16f);
            Image checkImage = checkmark.AddComponent<Image>();
            checkImage.color = Utils.TabColor;
            // The checkmark's active state is set by hand here and in the listener, so it is
            // hidden when the toggle is off.
            checkmark.SetActive(initial);

            toggle.targetGraphic = bgImage;
            toggle.graphic = checkImage;
            // isOn is set before the listener is added, so setting the starting value does not
            // call onChanged.
            toggle.isOn = initial;
            toggle.onValueChanged.AddListener(value =>
            {
                checkmark.SetActive(value);
                onChanged?.Invoke(value);
            });

            LayoutElement le = go.AddComponent<LayoutElement>();
            le.preferredWidth = 26f;
            le.preferredHeight = 26f;

            return go;
        }

        /// <summary>
        /// Creates an InputField whose callback runs on onEndEdit, that is, when editing is
        /// committed and not on every keystroke. A width above 0 fixes the preferred width, and 0
        /// or less makes the field flexible.
        /// </summary>
        private GameObject CreateInputField(Transform parent, string initial, Action<string> onEnd, float width)
        {
            GameObject go = CreateUIObject(parent, "InputField", new Vector2(width > 0f ? width : 0f, 28f));
            LayoutElement le = go.AddComponent<LayoutElement>();
            if (width > 0f)
            {
                le.preferredWidth = width;
            }
            else
            {
                le.flexibleWidth = 1f;
            }

            Image image = go.AddComponent<Image>();
            image.color = new Color(0.12f, 0.12f, 0.12f, 1f);

            GameObject textGo = CreateUIObject(go.transform, "Text", Vector2.zero);
            StretchFull(textGo.GetComponent<RectTransform>(), 6f, 2f, 6f, 2f);

            Text text = textGo.AddComponent<Text>();
            text.text = initial ?? string.Empty;
            text.font = Utils.GameFont;
            text.fontSize = 14;
            text.color = Color.white;
            text.alignment = TextAnchor.MiddleLeft;
            // Rich text is turned off, so typed values such as patterns are shown literally and
            // are not read as markup.
            text.supportRichText = false;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Truncate;

            InputField input = go.AddComponent<InputField>();
            input.targetGraphic = image;
            input.textComponent = text;
            input.text = initial ?? string.Empty;
            input.onEndEdit.AddListener(value => onEnd?.Invoke(value));

            return go;
        }

        /// <summary>
        /// A width of 0 or less makes the button stretch across the free row width, as the
        /// full-width buttons in the Testing section do. The height is always the preferred height.
        /// </summary>
        private GameObject CreateButton(Transform parent, string label, Color backgroundColor, Color textColor, Action onClick, float width, float height)
        {
            GameObject go = CreateUIObject(parent, "Button_" + label, new Vector2(width, height));

            Image image = go.AddComponent<Image>();
            image.color = backgroundColor;

            Button button = go.AddComponent<Button>();
            button.targetGraphic = image;

            LayoutElement le = go.AddComponent<LayoutElement>();
            le.preferredHeight = height;
            if (width > 0f)
            {
                le.preferredWidth = width;
            }
            else
            {
                le.flexibleWidth = 1f;
            }

            GameObject textGo = CreateUIObject(go.transform, "Text", Vector2.zero);
            StretchFull(textGo.GetComponent<RectTransform>(), 0f, 0f, 0f, 0f);

            Text text = textGo.AddComponent<Text>();
            text.text = label;
            text.font = Utils.GameFont;
            text.fontSize = 16;
            text.color = textColor;
            text.alignment = TextAnchor.MiddleCenter;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Truncate;

            button.onClick.AddListener(() => onClick?.Invoke());
            return go;
        }

        /// <summary>
        /// Each label is its own object with a LayoutElement. minWidth and flexibleWidth are set
        /// only when above 0, otherwise they keep their defaults. A null font falls back to the
        /// game font.
        /// </summary>
        private Text CreateText(Transform parent, string content, int fontSize, Color color, TextAnchor alignment, bool bold = false, float minWidth = 0f, float flexibleWidth = 0f, Font font = null)
        {
            GameObject go = CreateUIObject(parent, "Text", Vector2.zero);
            LayoutElement le = go.AddComponent<LayoutElement>();
            if (minWidth > 0f)
            {
                le.minWidth = minWidth;
            }
            if (flexibleWidth > 0f)
            {
                le.flexibleWidth = flexibleWidth;
            }

            Text text = go.AddComponent<Text>();
            text.text = content;
            text.font = font != null ? font : Utils.GameFont;
            text.fontSize = fontSize;
            text.color = color;
            text.alignment = alignment;
            text.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Truncate;
            return text;
        }

        /// <summary>
        /// Every UI object starts with a RectTransform. Passing false to SetParent keeps local
        /// values, so the object is placed in the parent's layout space and not at its old world
        /// position. A zero size leaves the default sizeDelta, so layout or StretchFull decides the
        /// size.
        /// </summary>
        private GameObject CreateUIObject(Transform parent, string name, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            if (parent != null)
            {
                rt.SetParent(parent, false);
            }

            if (size != Vector2.zero)
            {
                rt.sizeDelta = size;
            }

            return go;
        }

        /// <summary>
        /// Stretches the rect to its parent's edges, with each argument an inward inset in pixels.
        /// Right and top are negated because offsetMax is measured from the top-right corner.
        /// </summary>
        private void StretchFull(RectTransform rect, float left = 0f, float bottom = 0f, float right = 0f, float top = 0f)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(left, bottom);
            rect.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>
        /// Anchors the rect at the parent's center with a fixed size, which is how the checkmark
        /// stays centered in its background at any toggle size.
        /// </summary>
        private void CenterRect(RectTransform rect, float width, float height)
        {
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(width, height);
        }
    }
}
