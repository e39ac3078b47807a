using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Carbon.Core.Unity.Tests
{
    public class DebugMenuTests
    {
        /// <summary>
        /// Counts draws and Poke presses and records the delta of the last DoUpdate; -1 in
        /// LastDelta means DoUpdate has not been called.
        /// </summary>
        private class TestPanel : DebuggerServiceBase
        {
            private readonly string mName;
            public int Draws;
            public int Pokes;
            public float LastDelta = -1f;

            public TestPanel(string name) { mName = name; }

            public override string Name => mName;

            public override void DrawGUI()
            {
                Draws++;
                if (GUILayout.Button("Poke")) { Pokes++; }
            }

            public override void DoUpdate(float deltaTime) { LastDelta = deltaTime; }
        }

        /// <summary>
        /// A subclass is needed so window titles and type lookups can tell the two panels apart
        /// while both still match TestPanel.
        /// </summary>
        private sealed class OtherPanel : TestPanel
        {
            public OtherPanel(string name) : base(name) { }
        }

        /// <summary>
        /// Lets a test run any IMGUI code inside the frame's GUI pass.
        /// </summary>
        private sealed class Probe : IIMGUIObject
        {
            public Action Draw;
            public void DrawIMGUI() { Draw(); }
        }

        /// <summary>
        /// Returns null when no control recorded this frame matches both the kind and the text.
        /// </summary>
        private static StandInControl Drawn(string kind, string text) =>
            GUI.StandInDrawn.FirstOrDefault(c => c.Kind == kind && c.Text == text);

        private static void Queue(EventType type, Vector2 at) =>
            Event.StandInQueue(new Event { type = type, mousePosition = at });

        /// <summary>
        /// Slider values come back in the order the sliders were drawn.
        /// </summary>
        private static float[] SliderValues() =>
            GUI.StandInDrawn.Where(c => c.Kind == "HorizontalSlider").Select(c => (float)c.Value).ToArray();

        private static void AssertNear(float[] expected, float[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            // The values are compared to three decimal places.
            for (int i = 0; i < expected.Length; ++i) { Assert.Equal(expected[i], actual[i], 3); }
        }

        private static void AssertColour(Color expected, Color actual) =>
            AssertNear(new[] { expected.r, expected.g, expected.b, expected.a }, new[] { actual.r, actual.g, actual.b, actual.a });

        /// <summary>
        /// A click is a MouseDown and a MouseUp at one point; a single frame processes both.
        /// </summary>
        private static void Click(Vector2 at)
        {
            Queue(EventType.MouseDown, at);
            Queue(EventType.MouseUp, at);
            StandInPlayer.RunFrame();
        }

        [Fact]
        public void MenuOpensByClickListsPanelsAlphabeticallyTicksOpenOnesAndEscapeCloses()
        {
            var start = TestSupport.Boot();
            var debug = start.DebugService;
            var zeta = new TestPanel("Zeta");
            var alpha = new OtherPanel("Alpha");
            debug.RegisterDebugService(zeta);
            // Bind registers the panel just as RegisterDebugService does, as the listing below
            // shows.
            alpha.Bind(debug);

            // A click near the top-left corner at the default offset opens the menu and shows the
            // cursor.
            Click(new Vector2(10f, 10f));
            Assert.True(debug.IsOpen);
            Assert.True(Cursor.visible);
            var listed = GUI.StandInDrawn.Where(c => c.Kind == "Toggle").Select(c => c.Text).ToArray();
            // The header toggle comes first, then the panels sorted by Name; Zeta was registered
            // first but is listed last.
            Assert.Equal(new[] { "Debug Menu ◄", "Alpha", "Zeta" }, listed);

            Click(Drawn("Toggle", "Alpha").Rect.center);
            // A window title is the panel's Name, "##" and its type name, and only the toggled
            // panel gets a window.
            Assert.NotNull(Drawn("Window", "Alpha##OtherPanel"));
            Assert.Null(Drawn("Window", "Zeta##TestPanel"));
            Assert.True(alpha.Draws > 0);
            StandInPlayer.RunFrame();
            // Open panels receive DoUpdate with the unscaled frame delta, while the closed panel
            // keeps its -1.
            Assert.Equal(UnityEngine.Time.unscaledDeltaTime, alpha.LastDelta);
            Assert.Equal(-1f, zeta.LastDelta);

            // Escape held for one frame closes the menu, hides the cursor and removes the open
            // window.
            Input.StandInSetKey(KeyCode.Escape, true);
            StandInPlayer.RunFrame();
            Input.StandInSetKey(KeyCode.Escape, false);
            Assert.False(debug.IsOpen);
            Assert.False(Cursor.visible);
            Assert.Null(Drawn("Window", "Alpha##OtherPanel"));
            // The sentinel is reset to show that a panel left toggled on gets no update while the
            // menu is closed.
            alpha.LastDelta = -1f;
            StandInPlayer.RunFrame();
            Assert.Equal(-1f, alpha.LastDelta);
        }

        [Fact]
        public void PanelWindowControlsAndCloseButtonTakeClicks()
        {
            // The menu sits lower so that its list does not overlap the window's first rows.
            var start = TestSupport.Boot();
            var panel = new TestPanel("Panel");
            start.DebugService.RegisterDebugService(panel);
            // An offset of 500 moves the menu down, so the opening click is at y 510.
            start.DebugService.OffsetFromTop = 500;
            Click(new Vector2(10f, 510f));
            Click(Drawn("Toggle", "Panel").Rect.center);

            // The Poke button is drawn inside the panel's window by its DrawGUI.
            Click(Drawn("Button", "Poke").Rect.center);
            Assert.Equal(1, panel.Pokes);
            Click(Drawn("Button", "Close").Rect.center);
            Assert.Null(Drawn("Window", "Panel##TestPanel"));
            // The window's Close button also clears the panel's toggle in the menu list.
            Assert.False((bool)Drawn("Toggle", "Panel").Value);
        }

        [Fact]
        public void PanelsAreFoundByTypeAndDeregistered()
        {
            var start = TestSupport.Boot();
            var debug = start.DebugService;
            var first = new TestPanel("First");
            var other = new OtherPanel("Other");
            debug.RegisterDebugService(first);
            debug.RegisterDebugService(other);

            // Lookup by type matches subclasses: TestPanel finds first while it is registered and
            // other after first is removed.
            Assert.Same(other, debug.GetIDebuggerService<OtherPanel>());
            // All matching services come back in registration order.
            Assert.Equal(new IDebuggerService[] { first, other }, debug.GetAllIDebuggerServices<IDebuggerService>());

            Assert.Same(first, debug.GetIDebuggerService<TestPanel>());
            debug.DeregisterDebugService(first);
            Assert.Same(other, debug.GetIDebuggerService<TestPanel>());
            Assert.Equal(new IDebuggerService[] { other }, debug.GetAllIDebuggerServices<IDebuggerService>());
            // Unbind removes the panel just as DeregisterDebugService does.
            other.Unbind(debug);
            Assert.Null(debug.GetIDebuggerService<OtherPanel>());
            Assert.Empty(debug.GetAllIDebuggerServices<IDebuggerService>());
        }

        [Fact]
        public void ColourSelectorTurnsColourIntoSlidersAndBack()
        {
            var start = TestSupport.Boot();
            // An offset of 1000 moves the menu away so its controls do not overlap the probe's.
            start.DebugService.OffsetFromTop = 1000;
            var selector = new ColourSelectorIMGUI { SelectedColour = new Color(1f, 0.5f, 0f, 1f) };
            start.IMGUIService.Register(new Probe { Draw = () => selector.DoColourSelectorGUI() });
            StandInPlayer.RunFrame();

            // The hex text is RGBA, and 0.5 × 255 = 127.5 rounds to 0x80.
            Assert.NotNull(Drawn("TextField", "#FF8000FF"));
            // RGBA sliders run from 0 to 255 and show 127.5 unrounded.
            AssertNear(new[] { 255f, 127.5f, 0f, 255f }, SliderValues());

            // The green slider's left end is 0.
            var green = GUI.StandInDrawn.Where(c => c.Kind == "HorizontalSlider").ElementAt(1).Rect;
            // A click at the slider's left edge sets green to 0, leaving (1,0,0,1).
            Click(new Vector2(green.x, green.center.y));
            AssertColour(new Color(1f, 0f, 0f, 1f), selector.SelectedColour);

            selector.SelectedColour = new Color(1f, 0.5f, 0f, 0.5f);
            // In HSB mode there are three sliders; orange (1, 0.5, 0) reads as hue 30 with
            // saturation and brightness 100.
            Click(Drawn("Toggle", "HSB").Rect.center);
            AssertNear(new[] { 30f, 100f, 100f }, SliderValues());

            // A third along the hue slider is 120 degrees: green, with the alpha kept.
            var hue = GUI.StandInDrawn.First(c => c.Kind == "HorizontalSlider").Rect;
            Click(new Vector2(hue.x + hue.width / 3f, hue.center.y));
            AssertColour(new Color(0f, 1f, 0f, 0.5f), selector.SelectedColour);
        }

        [Fact]
        public void ColourSelectorReportsOnlyFramesThatChangedTheColour()
        {
            var start = TestSupport.Boot();
            start.DebugService.OffsetFromTop = 1000;
            var selector = new ColourSelectorIMGUI { SelectedColour = new Color(1f, 0.5f, 0f, 1f) };
            bool dirty = false;
            // The results are ORed across frames, so one frame that reports a change stays
            // recorded.
            start.IMGUIService.Register(new Probe { Draw = () => dirty |= selector.DoColourSelectorGUI() });
            StandInPlayer.RunFrame();
            // A frame with no input reports no change.
            Assert.False(dirty);

            var green = GUI.StandInDrawn.Where(c => c.Kind == "HorizontalSlider").ElementAt(1).Rect;
            Click(new Vector2(green.x, green.center.y));
            Assert.True(dirty);
        }

        [Fact]
        public void SliderComboParsesTypedTextOnBlurAndFormatsSliderMoves()
        {
            var start = TestSupport.Boot();
            start.DebugService.OffsetFromTop = 1000;
            // The combo starts with text "255", formats with "{0:0}" and has a slider range of 0
            // to 255.
            var combo = new SliderTextFieldCombo("255", "{0:0}", 0f, 255f);
            start.IMGUIService.Register(new Probe { Draw = () => combo.OnGUI() });
            StandInPlayer.RunFrame();
            Assert.Equal(255f, combo.FloatValue);
            var field = Drawn("TextField", "255").Rect;
            var slider = GUI.StandInDrawn.First(c => c.Kind == "HorizontalSlider").Rect;

            // Focus puts the raw value in the field; typed text is parsed when focus goes, and
            // unparsable text leaves the value.
            Queue(EventType.MouseDown, field.center);
            // Backspace removes the last digit and 'x' is appended, giving "25x".
            Event.StandInQueue(new Event { type = EventType.KeyDown, keyCode = KeyCode.Backspace });
            Event.StandInQueue(new Event { type = EventType.KeyDown, character = 'x' });
            StandInPlayer.RunFrame();
            Assert.NotNull(Drawn("TextField", "25x"));
            // Clicking elsewhere takes focus from the field; "25x" does not parse, so the value
            // stays 255.
            Click(new Vector2(field.center.x, 600f));
            Assert.Equal(255f, combo.FloatValue);
            Queue(EventType.MouseDown, field.center);
            // Typing appends to the raw text, making "2552", and the value does not change until
            // focus goes.
            Event.StandInQueue(new Event { type = EventType.KeyDown, character = '2' });
            StandInPlayer.RunFrame();
            Assert.Equal(255f, combo.FloatValue);
            Click(new Vector2(field.center.x, 600f));
            // On blur "2552" is parsed into the value as it stands.
            Assert.Equal(2552f, combo.FloatValue);

            Click(slider.center);
            // The slider's centre is halfway through 0 to 255, giving 127.5, which "{0:0}" shows
            // as "128".
            Assert.Equal(127.5f, combo.FloatValue);
            Assert.NotNull(Drawn("TextField", "128"));
        }

        [Fact]
        public void EditorOverlaysDrawAtTheMouse()
        {
            StandInPlayer.Reset();
            // The skin carries the two custom styles that the overlays look up by name.
            var skin = new GUISkin { customStyles = new[] { new GUIStyle { name = "LETooltip" }, new GUIStyle { name = "OutlinerDraggedObject" } } };
            EditorTooltipService.LevelEditorSkin = skin;
            EditorDragAndDropService.LevelEditorSkin = skin;
            var editor = new GameObject("Editor");
            editor.AddComponent<EditorTooltipService>();
            editor.AddComponent<EditorDragAndDropService>();
            // Input y counts from the bottom, so this places the mouse at GUI y 200.
            Input.StandInMousePosition = new UnityEngine.Vector3(100f, Screen.height - 200f, 0f);
            EditorTooltipService.CurrentTooltip = "Hint";
            EditorDragAndDropService.DraggedItemName = "A crate with a very long name that is cut";
            EditorDragAndDropService.IsDragging = true;
            StandInPlayer.RunFrame();

            // The tooltip box sits 20 right of and 20 below the mouse, at (120, 220), and is sized
            // 31 by 20 for "Hint".
            Assert.Equal(new Rect(120f, 220f, 31f, 20f), Drawn("Box", "Hint").Rect);
            var dragged = GUI.StandInDrawn.Single(c => c.Kind == "Box" && c.Text.EndsWith("..."));
            // The long name is cut and given "..." with three leading spaces.
            Assert.Equal("   A crate with a very long name that is...", dragged.Text);
            // The 300 by 30 drag box is centred on the mouse: 100 - 150 = -50 and 200 - 15 = 185.
            Assert.Equal(new Rect(-50f, 185f, 300f, 30f), dragged.Rect);

            // Releasing the mouse ends the drag.
            Queue(EventType.MouseUp, new Vector2(100f, 200f));
            StandInPlayer.RunFrame();
            Assert.False(EditorDragAndDropService.IsDragging);
            // The static tooltip is cleared so later tests do not draw it.
            EditorTooltipService.CurrentTooltip = null;
        }

        [Fact]
        public void EditorHooksPairContentAndRaisePlayModeHandlers()
        {
            StandInPlayer.Reset();
            var images = new[] { new Texture2D(4, 4), new Texture2D(8, 8) };
            // Each image is paired with a tooltip made from the matching element's text.
            var content = EditorToolHelper.GenerateContentArray(images, new[] { 3, 7 });
            Assert.Equal(new[] { "3", "7" }, content.Select(c => c.tooltip));
            Assert.Same(images[1], content[1].image);
            // Arrays of different lengths give null.
            Assert.Null(EditorToolHelper.GenerateContentArray(images, new[] { "only one" }));

            var heard = "";
            UnityEditorHelper.PlayModeStateChangeHandler handler = (playing, paused) => heard += playing + "/" + paused + ";";
            // The handler receives (playing, paused), and once it is removed it hears nothing.
            UnityEditorHelper.AddPlaymodeStateChangeHandler(handler);
            UnityEditorHelper.OnPlayModeStateChange(true, false);
            UnityEditorHelper.RemovePlaymodeStateChangeHandler(handler);
            UnityEditorHelper.OnPlayModeStateChange(false, true);
            Assert.Equal("True/False;", heard);
        }
    }
}
