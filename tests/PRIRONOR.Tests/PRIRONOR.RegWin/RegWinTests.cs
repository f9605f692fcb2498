/*
 * Tests RegWinManager's window registry, show-all and activation tracking, and MTThemes' theme
 * handling, on real WinForms windows. FakeApp supplies app-state flags such as InShutdown, which
 * ends the manager's caption thread; TestWin and ThemedWin are minimal managed windows, and
 * ThemedUC records the style it is told about. Both test classes share the WinForms collection, so
 * they run one at a time; each constructor installs a fresh FakeApp, and each Dispose closes the
 * windows it opened and then ends the caption thread. Windows register with a manager when shown,
 * so every test creates its manager before opening windows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using Xunit;
using VisualStyle = C1.Win.C1Ribbon.VisualStyle;

namespace PRIRONOR.Tests.RegWin
{
    public class FakeApp : IMainApp
    {
        /// <summary>
        /// All flags start false, so the manager sees a running app until EndCaptionThread sets
        /// InShutdown.
        /// </summary>
        public bool InStartup { get; set; }
        public bool InShutdown { get; set; }
        public bool InLayoutReload { get; set; }
        public bool InMinimizeAll { get; set; }
        public bool IsMinimizedAll { get; set; }
    }

    public class TestWin : MTManagedWindow
    {
        /// <summary>
        /// AllowAllShow true makes every TestWin take part in AllWindowsShow unless a test clears
        /// it.
        /// </summary>
        public TestWin(string text) { Text = text; AllowAllShow = true; }
    }

    public class ThemedUC : MTUserControlBase
    {
        /// <summary>
        /// Starts at a value other than Blue, so finding Blue here shows that OnVisualThemeChanged
        /// ran.
        /// </summary>
        public VisualStyle Told = (VisualStyle)99;
        public override void OnVisualThemeChanged(VisualStyle NewStyle) => Told = NewStyle;
    }

    // Windows are made and shown on the test's thread under Xvfb; the classes share static state.
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection { }

    [Collection("WinForms")]
    public class RegWinTests : IDisposable
    {
        /// <summary>
        /// Windows opened by this test; Dispose closes any that are not yet disposed.
        /// </summary>
        readonly List<Form> wins = new List<Form>();

        public RegWinTests() { RegWinManager.App = new FakeApp(); }

        public void Dispose()
        {
            foreach (var w in wins) if (!w.IsDisposed) w.Close();
            EndCaptionThread();
        }

        /// <summary>
        /// Show registers the window with the newest manager, and DoEvents lets the window handle
        /// its pending messages before the test checks any state.
        /// </summary>
        T Open<T>(T w) where T : Form
        {
            wins.Add(w);
            w.Show();
            Application.DoEvents();
            return w;
        }

        // Under a window manager a shown window is activated, which starts the manager's caption thread;
        // it runs until the app shuts down, and would log into later tests.
        internal static void EndCaptionThread()
        {
            // Pending messages are handled first, so any activation that would start the thread
            // has happened before shutdown is flagged.
            Application.DoEvents();
            ((FakeApp)RegWinManager.App).InShutdown = true;
            // The thread is a private instance field, read from the manager held by
            // MTManagedWindow.RegWinManager; the Join is bounded at five seconds and skipped when
            // no thread was started.
            var thread = typeof(RegWinManager).GetField("_fixWinCaptionsThread", BindingFlags.NonPublic | BindingFlags.Instance);
            (thread.GetValue(MTManagedWindow.RegWinManager) as System.Threading.Thread)?.Join(5000);
        }

        [Fact]
        public void Registry_AddsShownWindows_RemovesThemOnClose()
        {
            var mgr = new RegWinManager();
            var changes = new List<RegWinChangedEventArgs>();
            mgr.Changed += (s, e) => changes.Add(e);

            // Each Open registers one window and raises Changed, so three windows give three
            // events in opening order.
            var a = Open(new TestWin("A")); var b = Open(new TestWin("B")); var c = Open(new TestWin("C"));
            Assert.Equal(3, mgr.ShownCount());
            // A registered window is found both by its WinID and by its native Handle.
            Assert.Same(b, mgr.GetRegWindow(b.WinID).Win);
            Assert.Same(c, mgr.GetRegWindow(c.Handle).Win);
            Assert.Equal(new[] { a.WinID, b.WinID, c.WinID }, changes.Select(e => e.WinID));

            // Closing unregisters the window once its messages are pumped, and the Removed event
            // still carries the closed window's ID and type.
            a.Close(); Application.DoEvents();
            Assert.Equal(2, mgr.Count());
            Assert.Null(mgr.GetRegWindow(a.WinID));
            Assert.Equal(RegWinChangeType.Removed, changes.Last().ChangeType);
            Assert.Equal(a.WinID, changes.Last().WinID);
            Assert.Equal(typeof(TestWin), changes.Last().WinType);

            mgr.UnregisterWindow(0);            // no window has ID 0: nothing happens
            Assert.Equal(2, mgr.Count());
        }

        [Fact]
        public void ShowAll_RestoresHiddenAndMinimizedWindows_ThatTakePart()
        {
            var mgr = new RegWinManager();
            var a = Open(new TestWin("A")); var b = Open(new TestWin("B")); var c = Open(new TestWin("C"));
            // c opts out of show-all and stays hidden; a is hidden but takes part, so it is shown
            // again.
            c.AllowAllShow = false;
            a.Hide(); c.Hide(); Application.DoEvents();

            mgr.AllWindowsShow(IntPtr.Zero, RestoreMinimized: true);
            Assert.True(a.Visible);
            Assert.True(b.Visible);
            Assert.False(c.Visible);
            Assert.NotEqual(FormWindowState.Minimized, a.WindowState);
        }

        // Needs a window manager in the display (see README): bare Xvfb never activates or minimizes a form.
        [Fact]
        public void ActivatedWindow_IsTrackedAsActive_MinimizeAndRestoreFollow()
        {
            MTManagedWindow active = null;
            // The first callback records the window the manager reports as activated; PumpUntil
            // then waits until it has been called.
            var mgr = new RegWinManager(w => active = w, () => active = null);
            var (a, b, c) = (new TestWin("A"), new TestWin("B"), new TestWin("C"));
            // Both flags are set before Open, so they are in effect when the window is first shown
            // and activated.
            foreach (var w in new[] { a, b, c }) { w.EnableAppHandling = true; w.AllowCustActivateHandling = true; Open(w); }
            foreach (var w in new[] { a, b })
            {
                w.Activate();
                Assert.True(PumpUntil(() => active == w));
            }

            // The minimize is seen only after messages are pumped; the manager's entry must then
            // report IsMinimized, and show-all with RestoreMinimized clears it.
            c.WindowState = FormWindowState.Minimized;
            Assert.True(PumpUntil(() => c.LastWindowState == FormWindowState.Minimized));
            Assert.True(mgr.GetRegWindow(c.WinID).Win.IsMinimized);
            mgr.AllWindowsShow(IntPtr.Zero, RestoreMinimized: true);
            Assert.True(PumpUntil(() => !mgr.GetRegWindow(c.WinID).Win.IsMinimized));
            Assert.Equal(3, mgr.ShownCount());
        }

        static bool PumpUntil(Func<bool> done)
        {
            // Pumps messages every 20 ms until done holds or five seconds pass, then returns
            // done's final value, so a success at the deadline still counts.
            for (var end = DateTime.UtcNow.AddSeconds(5); !done() && DateTime.UtcNow < end; System.Threading.Thread.Sleep(20))
                Application.DoEvents();
            return done();
        }
    }

    [Collection("WinForms")]
    public class ThemeTests : IDisposable
    {
        const VisualStyle Blue = (VisualStyle)5, Silver = (VisualStyle)6;
        static readonly object initLock = new object();
        static bool inited;
        readonly List<Form> wins = new List<Form>();

        public ThemeTests()
        {
            RegWinManager.App = new FakeApp();
            new RegWinManager();                 // windows register with the latest manager
            // MTThemes is static and loads its theme directory once, so only the first ThemeTests
            // instance writes the files and calls Initialize, under the lock.
            lock (initLock)
            {
                if (inited) return;
                string dir = Path.Combine(Path.GetTempPath(), "regwin_themes_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                // Three files: one complete with the MT_ prefix, one with the prefix but no
                // Containers ForeColor, and one complete without the prefix; only the first is
                // expected in the theme list.
                File.WriteAllText(Path.Combine(dir, "Theme_Night.c1theme"), ThemeXml("MT_Deep_Night", true));
                File.WriteAllText(Path.Combine(dir, "Theme_Broken.c1theme"), ThemeXml("MT_Broken", false));
                File.WriteAllText(Path.Combine(dir, "Theme_Other.c1theme"), ThemeXml("Other_Look", true));
                MTThemes.Initialize(dir);
                inited = true;
            }
        }

        public void Dispose()
        {
            foreach (var w in wins) if (!w.IsDisposed) w.Close();
            RegWinTests.EndCaptionThread();
        }

        // A theme file as the stand-in reads it; "complete" false leaves out the colours every theme needs.
        static string ThemeXml(string name, bool complete) =>
            $@"<Theme Name=""{name}"">
  <WinForms><Containers>{(complete ? "<ForeColor>#E0E0E0</ForeColor>" : "")}<BackColor>#202830</BackColor></Containers>
    <Labels><LinkLabel><LinkColor>#60A0FF</LinkColor></LinkLabel></Labels></WinForms>
  <BaseThemeProperties><Menus><BackColor>#303030</BackColor><ItemForeColor>#F0F0F0</ItemForeColor><Hot><Background>#505050</Background></Hot></Menus></BaseThemeProperties>
  <C1Input><C1NumericEdit><Default><ForeColor>#FFFFFF</ForeColor><Background>#101010</Background></Default></C1NumericEdit>
    <C1Button><Default><ForeColor>#FFFFFF</ForeColor><Background>#404040</Background></Default><Hot><ForeColor>#000000</ForeColor><Background>#C0A040</Background></Hot>
      <HotPressed><ForeColor>#000000</ForeColor><Background>#E0C060</Background></HotPressed></C1Button></C1Input>
</Theme>";

        /// <summary>
        /// Holds one control of each kind the theme code recolours, so one window checks label,
        /// text box, combo, check button, user control and grid together.
        /// </summary>
        class ThemedWin : TestWin
        {
            public readonly Label Label = new Label();
            public readonly TextBox Box = new TextBox();
            public readonly MTThemedComboBox Combo = new MTThemedComboBox();
            public readonly MTCheckButton Button = new MTCheckButton();
            public readonly ThemedUC UC = new ThemedUC();
            public readonly C1.Win.C1FlexGrid.C1FlexGrid Grid = new C1.Win.C1FlexGrid.C1FlexGrid();
            public ThemedWin(string text) : base(text)
            {
                Controls.AddRange(new Control[] { Label, Box, Combo, Button, UC, Grid });
            }
        }

        [Fact]
        public void CheckButton_DrawsItsLabelInsideTheButton()
        {
            // The button is 120 × 30, so its centre is at (60, 15).
            using (var button = new MTCheckButton { Size = new Size(120, 30), Text = "Buy" })
            {
                // OnPaint is protected, so it is called by reflection to draw straight into a
                // bitmap without showing the button.
                Bitmap Paint(string text)
                {
                    button.Text = text;
                    var bmp = new Bitmap(button.Width, button.Height);
                    using (var g = Graphics.FromImage(bmp))
                    using (var e = new PaintEventArgs(g, new Rectangle(Point.Empty, button.Size)))
                        typeof(MTCheckButton).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { e });
                    return bmp;
                }
                using (Bitmap blank = Paint(""), label = Paint("Buy"))
                {
                    // Pixels that differ between the blank and the labelled render belong to the
                    // label, and their bounding box gives its position.
                    var xs = new List<int>();
                    var ys = new List<int>();
                    for (int x = 0; x < blank.Width; x++)
                        for (int y = 0; y < blank.Height; y++)
                            if (blank.GetPixel(x, y) != label.GetPixel(x, y)) { xs.Add(x); ys.Add(y); }
                    Assert.NotEmpty(xs);
                    // centred in the button
                    Assert.InRange((xs.Min() + xs.Max()) / 2, 55, 65);
                    Assert.InRange((ys.Min() + ys.Max()) / 2, 11, 19);
                }
            }
        }

        [Fact]
        public void ThemeList_HasBuiltInsAndCompleteMTThemeFilesOnly()
        {
            // Deep Night is the only entry that comes from a file, listed under the file's name
            // MT_Deep_Night; Theme_Broken and Other_Look are left out.
            var names = MTThemes.GetThemeList().Select(kv => kv.Value).ToList();
            Assert.Equal(new[] { "Blue", "Dark", "Deep Night", "Silver" }, names);
            VisualStyle night = MTThemes.GetStyleFromThemeName("Deep Night");
            Assert.True(MTThemes.IsTheme(night));
            Assert.True(MTThemes.IsDark(night));
            Assert.Equal("Night", MTThemes.GetGridSchemeFromStyle(night));
            // ButtonHotColor comes from the file's C1Button Hot Background, #C0A040.
            Assert.Equal(ColorTranslator.FromHtml("#C0A040"), MTThemes.GetColor(night, Theme_Color.ButtonHotColor));
        }

        [Fact]
        public void SwitchingStyleOrTheme_RecolorsTheControlsOfEachWindow()
        {
            // AppVisualStyle is set before the windows open, so both start in Blue.
            MTRibbonForm.AppVisualStyle = Blue;
            var w1 = Open(new ThemedWin("one"));
            var w2 = Open(new ThemedWin("two"));
            foreach (var w in new[] { w1, w2 })
            {
                Assert.Equal(Color.FromArgb(207, 221, 238), w.Label.BackColor);
                Assert.Equal(Color.FromArgb(43, 82, 160), w.Label.ForeColor);
                Assert.Equal(Color.White, w.Box.BackColor);
                Assert.Equal(Color.Blue, w.Combo.MTBackSelect);
                Assert.Equal(Blue, w.UC.Told);
                Assert.Equal(C1.Win.C1FlexGrid.VisualStyle.Office2010Blue, w.Grid.VisualStyle);
                Assert.NotNull(w.Grid.Glyphs[C1.Win.C1FlexGrid.GlyphEnum.Collapsed]);   // made from the part's resources
                Assert.False(w.IsThemed);
            }

            VisualStyle night = MTThemes.GetStyleFromThemeName("Deep Night");
            // Setting a file theme on w1 applies the file's colours: Containers BackColor to the
            // label, the C1NumericEdit default background to the text box, and the menu Hot
            // background and item fore colour to the combo selection.
            w1.VisualStyleOrTheme = night;
            Assert.True(w1.IsThemed);
            Assert.Equal("MT_Deep_Night", w1.ThemeController.Theme);
            Assert.Equal(ColorTranslator.FromHtml("#202830"), w1.Label.BackColor);
            Assert.Equal(ColorTranslator.FromHtml("#101010"), w1.Box.BackColor);
            Assert.Equal(ColorTranslator.FromHtml("#505050"), w1.Combo.MTBackSelect);
            Assert.Equal(ColorTranslator.FromHtml("#F0F0F0"), w1.Combo.MTForeSelect);   // the menu item colour
            Assert.Equal(C1.Win.C1FlexGrid.VisualStyle.Office2010Silver, w1.Grid.VisualStyle);
            Assert.Equal(Color.FromArgb(207, 221, 238), w2.Label.BackColor);   // the other window keeps its style

            w1.LockStyleOrTheme();               // a locked window ignores later switches
            w1.VisualStyleOrTheme = Silver;
            Assert.Equal(night, w1.VisualStyleOrTheme);
            w2.VisualStyleOrTheme = Silver;
            // Switching to the built-in Silver style recolours the label and leaves no theme,
            // which the controller reports as "(none)".
            Assert.Equal(Color.FromArgb(233, 237, 241), w2.Label.BackColor);
            Assert.Equal("(none)", w2.ThemeController.Theme);
        }

        /// <summary>
        /// Same helper as in RegWinTests, kept in each class because each class owns its own list
        /// of windows.
        /// </summary>
        T Open<T>(T w) where T : Form
        {
            wins.Add(w);
            w.Show();
            Application.DoEvents();
            return w;
        }
    }
}
