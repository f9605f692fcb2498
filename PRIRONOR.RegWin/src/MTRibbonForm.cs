/*
 * A ribbon form base class that switches a window between the plain Office2010 visual styles and
 * C1 themes applied through a C1ThemeController. Assigning VisualStyleOrTheme is the entry point:
 * the setter filters the value through the DONOTTHEME flags and the override lock, then
 * SwitchToStyleOrTheme walks the control tree to set library styles (SwitchTheControl), colours
 * (SwitchColors), user-control notifications (DoUserControls) and tooltips (SwitchComponents), and
 * finally adjusts the bounds for the change in window shadow. AppVisualStyle, SettingsVisualStyle,
 * IsATheme and CurrentThemeName are static and shared by all forms, while the grid check-glyph
 * caches are per thread and guarded by FlexGridGlyphsLock. OnLoad runs InitThemeHandling once, and
 * resizing a themed form is bracketed by OnResizeBegin and OnResizeEnd through ActionTimer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Command;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1InputPanel;
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Themes;
using PRIRONOR.Util;
using RegWin.Properties;
using static PRIRONOR.Util.MTErrorObj;
using VisualStyle = C1.Win.C1Ribbon.VisualStyle;

namespace PRIRONOR.RegWin
{
    public partial class MTRibbonForm : C1RibbonForm
    {
	/// <summary>
	/// Backing field for AppVisualStyle. It is written only through that property, so IsATheme,
	/// Win.UseThemedOffsets and SettingsVisualStyle follow it.
	/// </summary>
	private static VisualStyle _appVisualStyle;
	/// <summary>
	/// Style used by settings windows. Each assignment to AppVisualStyle overwrites it with the app
	/// style.
	/// </summary>
	public static VisualStyle SettingsVisualStyle;

	public static VisualStyle DONOTTHEMEVisualStyle = VisualStyle.Office2010Silver;

	// marks a style that has not been applied yet
	private const VisualStyle UnsetVisualStyle = (VisualStyle)99;

	/// <summary>
	/// Set only when a top-level form with no direct C1Ribbon child switches to a theme. Switching
	/// to a non-theme style detaches its Form and Skin.
	/// </summary>
	private SkinForm skinform = null;
	private AiSkin skin = null;
	public C1ThemeController ThemeController;

	/// <summary>
	/// When an override returns true, the VisualStyleOrTheme setter turns any theme value into
	/// Office2010Silver. With ALWAYSSILVER also true, every value becomes Office2010Silver.
	/// </summary>
	public virtual bool DONOTTHEME => false;

	/// <summary>
	/// When an override returns true, the VisualStyleOrTheme setter returns at once and the form
	/// keeps its style.
	/// </summary>
	public virtual bool DONOTTHEMEATALL => false;

	public bool ALWAYSSILVER = false;
	/// <summary>
	/// A control whose Name is in this list gets the "(none)" theme in SetTheme, even if its tag
	/// starts with "DONT" or "NoTheme".
	/// </summary>
	public List<String> ExcludedFromTheme = null;


	/// <summary>
	/// Per-thread copies of the grid's original check glyphs, indexed by (int)VisualStyle. Each
	/// thread allocates 100 slots on its first call to StaticKludgeTotalStyleForGrid.
	/// </summary>
	[ThreadStatic]
	private static Image[] OrigFlexGridChecked = null;
	[ThreadStatic]
	private static Image[] OrigFlexGridUnchecked = null;
	public static object FlexGridGlyphsLock = new object();
	DateTime LastResize = DateTime.MinValue;
	bool IsResizing = false; // this works for moving, there are no resize begins
	/// <summary>
	/// Runs at a 500 ms interval. OnResize restarts it on every themed resize, so its first tick
	/// comes 500 ms after the last resize and ends the resize.
	/// </summary>
	private System.Windows.Forms.Timer ActionTimer;
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// Clears the flag and stops the timer before raising OnResizeEnd. This gives one end per
	/// begin, and later ticks do nothing.
	/// </summary>
	private void CheckResizing()
	    {
	    if (IsResizing)
		{
		IsResizing = false;
		ActionTimer.Enabled = false;
		OnResizeEnd(new EventArgs());
		}
	    }

	void ActionTimer_Tick(Object sender, EventArgs e)
	    {

	    CheckResizing();

	    }

	/// <summary>
	/// InitializeComponent runs under MTManagedWindow.C1Lock when UseC1Lock is on. The finally
	/// block releases the lock even if initialisation throws.
	/// </summary>
	public MTRibbonForm()
	    {
	    bool useLock = MTManagedWindow.UseC1Lock;
	    if (useLock)
		Monitor.Enter(MTManagedWindow.C1Lock);
	    try
		{
		InitializeComponent();
		}
	    finally
		{
		if (useLock)
		    Monitor.Exit(MTManagedWindow.C1Lock);
		}
	    }

	/// <summary>
	/// Applies the same rule as SwitchComponents but takes the style as a parameter. Non-theme
	/// styles get black text on a gradient. Themes get a flat background in the theme's colours,
	/// with the border matching the text colour.
	/// </summary>
	public static void ColorToolTip(C1SuperTooltip tip, VisualStyle style)
	    {
	    if (!IsTheme(style))
		{
		tip.ForeColor = Color.Black;
		tip.BackgroundGradient = BackgroundGradient.Gradient;
		}
	    else
		{
		tip.BackgroundGradient = BackgroundGradient.None;
		tip.BackColor = MTThemes.GetColor(style, Theme_Color.GeneralBackColor);
		tip.ForeColor = MTThemes.GetColor(style, Theme_Color.GeneralForeColor);
		tip.BorderColor = tip.ForeColor;
		}
	    }

	// force an object to have a theme also.
	public void SetTheme(Object obj, bool ForceIt = false)
	    {
	    // These controls are skipped together with any children they hold.
	    if (obj is PictureBox || obj is VScrollBar || obj is HScrollBar) return;
	    if (obj is System.Windows.Forms.Control)
		{
		System.Windows.Forms.Control c1 = obj as System.Windows.Forms.Control;
		// A missing or non-string tag counts as empty, which leads to "(default)".
		string tag = (c1.Tag != null && c1.Tag is string) ? c1.Tag as String : "";

		// The target is "(none)" for a name in ExcludedFromTheme or a tag starting with "NoTheme",
		// and "(default)" otherwise. A tag starting with "DONT" returns at once, so neither the
		// control nor its children are visited.
		String DefinedStyleOrTheme = "(none)";
		try
		    {
		    if (ExcludedFromTheme != null && ExcludedFromTheme.Contains(c1.Name))
			DefinedStyleOrTheme = "(none)";
		    else
			{
			if (tag.StartsWith("DONT"))
			    return; // completely skip
			else if (!tag.StartsWith("NoTheme"))
			    DefinedStyleOrTheme = "(default)";
			}

		    // ForceIt first resets the control to "(none)". The comparison below then sees a
		    // difference and applies "(default)" again, even if that was already stored.
		    if (ForceIt)
			{
			if (C1ThemeController.IsObjectThemeable(c1))
			    ThemeController.SetTheme(c1, "(none)");
			}
		    // SetTheme is called only when the stored theme differs from the target, and only for
		    // controls the controller can theme.
		    if(ThemeController.GetTheme(c1) != DefinedStyleOrTheme)
			if (C1ThemeController.IsObjectThemeable(c1))
			    ThemeController.SetTheme(c1, DefinedStyleOrTheme);
		    }
		catch (Exception)
		    {
		    }
		// Exceptions above are swallowed, so one failing control does not stop the walk. Children
		// are visited without ForceIt, and nested forms are left out.
		foreach (System.Windows.Forms.Control c0 in ((c1.Controls as System.Windows.Forms.Layout.ArrangedElementCollection)))
		    {
		    if (!(c0 is System.Windows.Forms.Form))
			SetTheme(c0);
		    }
		}

	    }

	/// <summary>
	/// Walks up the Parent chain, starting with the control itself. Returns null if no ancestor is
	/// an MTRibbonForm.
	/// </summary>
	public static MTRibbonForm FindMTRibbonFormParent(Control control)
	    {
	    Control c0 = control;
	    while (c0 != null && !(c0 is MTRibbonForm))
		c0 = c0.Parent;
	    if (c0 == null)
		return null;
	    return c0 as MTRibbonForm;
	    }


	/// <summary>
	/// Same walk as FindMTRibbonFormParent, but it stops at the first Form of any kind.
	/// </summary>
	public static System.Windows.Forms.Form FindFormParent(Control control)
	    {
	    Control c0 = control;
	    while (c0 != null && !(c0 is System.Windows.Forms.Form))
		c0 = c0.Parent;
	    if (c0 == null)
		return null;
	    return c0 as System.Windows.Forms.Form;
	    }

	// some obscure images are adjusted to make their outline visible in themes (white letter images)
	public static bool ShouldBrightenImageInSettings
	    {
	    get
		{
		// Reads SettingsVisualStyle. A theme whose ShouldWhitenIcons colour is not Color.Empty
		// asks for icons to be brightened.
		if (!IsTheme(SettingsVisualStyle))
		    return false;
		Color co = MTThemes.GetColor(SettingsVisualStyle, Theme_Color.ShouldWhitenIcons);
		return (co != Color.Empty);
		}
	    }

	public static bool ShouldBrightenImage
	    {
	    get
		{
		// Reads the app-wide IsATheme and MTThemes' current colours, not the settings style.
		if (!IsATheme)
		    return false;
		Color co = MTThemes.GetColor(Theme_Color.ShouldWhitenIcons);
		return (co != Color.Empty);
		}
	    }

	/// <summary>
	/// Only themed forms synthesise begin and end events. The first resize raises OnResizeBegin and
	/// starts the timer. Each later resize disables and re-enables the timer, which restarts its
	/// 500 ms countdown.
	/// </summary>
	protected override void OnResize(System.EventArgs e)
	    {
	    try
		{
		base.OnResize(e);

		// if the control has a theme, windows are constantly refreshed

		if (IsThemed)
		    {
		    if (!IsResizing)
			{
			IsResizing = true;
			OnResizeBegin(new EventArgs());
			ActionTimer.Enabled = true;
			}
		    else
			{
			ActionTimer.Enabled = false;
			ActionTimer.Enabled = true;

			}
		    }
		}
	    catch (System.ObjectDisposedException ode)
		{
		// Disposed forms are logged at Medium severity and null references at High severity with
		// the form size. Neither is rethrown, so a resize never throws out of here.
		var m = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Shutdown
		    , null, null, ode, $"MTRibbonForm.OnResize ({GetType()})");
		MTError.AddError(m);
		}
	    catch (System.NullReferenceException nre)
		{
		var m = new MTErrorObj(ErrorTypes.Error, Severities.High, Actions.Shutdown
		    , null, null, nre, $"MTRibbonForm.OnResize ({GetType()}) this.Size={this.Size}");
		MTError.AddError(m);
		}
	    }

	/// <summary>
	/// Setting this updates static state shared by every form: IsATheme, Win.UseThemedOffsets and
	/// SettingsVisualStyle.
	/// </summary>
	public static VisualStyle AppVisualStyle
	    {
	    get
		{
		return _appVisualStyle;
		}
	    set
		{
		_appVisualStyle = value;
		IsATheme = IsTheme(_appVisualStyle);
		Win.UseThemedOffsets = IsATheme;
		// set this only at initialization
		SettingsVisualStyle = _appVisualStyle;
		}
	    }

	bool _isSettingsWindow = false;
        
	// whenever we switch windows, this will need to be updated.
	// if settings, use the settings style, else
	// if application appVisualStyle
	public bool IsSettingsWindow
	       {
	   get
	       {
	       return _isSettingsWindow;
	       }
	   // Recomputes the static IsATheme from either the settings style or the app style. The last
	   // window to set this decides IsATheme for all forms.
	   set
	       {
	       _isSettingsWindow = value;
	       if (value)
		   IsATheme = IsTheme(SettingsVisualStyle);
	       else
		   IsATheme = IsTheme(_appVisualStyle);
	       }
	   }


	/// <summary>
	/// Starts at the unset marker, which IsTheme treats as a non-theme. A form's first switch to a
	/// theme therefore counts as a theme/non-theme change, and its bounds are adjusted.
	/// </summary>
	VisualStyle PreviousVisualStyle = UnsetVisualStyle;

	protected override void OnLoad(EventArgs e)
	    {
	    base.OnLoad(e);
	    // Runs only once per form. Assigning Custom is ignored by the setter, so the style is
	    // actually applied in InitThemeHandling.
	    if (!InitThemeHandlingDone)
		{
		// In the designer nothing is themed, and InitThemeHandlingDone stays false.
		if (DesignTimeHelper.IsInDesignMode) { return; }
		VisualStyleOrTheme = VisualStyle.Custom;
		InitThemeHandling();
		}
	    }

	public bool InitThemeHandlingDone = false;

	/// <summary>
	/// Themes the form's control tree, then any child forms, because SetTheme's recursion skips
	/// forms. It then assigns the form's style, which triggers a full switch only if that style
	/// differs from the stored one.
	/// </summary>
	public void InitThemeHandling()
	    {
	    SetTheme(this);
	    foreach (System.Windows.Forms.Control c0 in ((Controls as System.Windows.Forms.Layout.ArrangedElementCollection)))
		{
		if (c0 is System.Windows.Forms.Form)
		    SetTheme(c0);
		}

	    try
		{
		VisualStyleOrTheme = IsSettingsWindow ? SettingsVisualStyle : AppVisualStyle;

		}
	    catch (InvalidOperationException ioe)
		{
		MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Shutdown
		    , null, null, ioe, null);
		Thread.Sleep(50);
		VisualStyleOrTheme = IsSettingsWindow ? SettingsVisualStyle : AppVisualStyle;
		}
	    InitThemeHandlingDone = true;
	    }

	public C1Theme CurrentTheme
	    {
	    get
		{
		return MTThemes.GetTheme(VisualStyleOrTheme);
		}
	    }

	/// <summary>
	/// Per-form counterpart of the static IsATheme. The VisualStyleOrTheme setter updates it before
	/// the switch runs.
	/// </summary>
	public bool IsThemed
	    {
	    get; private set;
	    }

	public static bool IsATheme { get; private set; }

	/// <summary>
	/// Uses MTThemes' current colours rather than a given style. Normal, EmptyArea and Highlight
	/// are recoloured.
	/// </summary>
	public static void SetGridForTheme(C1FlexGrid Grid)
	    {
	    Grid.Styles.Normal.BackColor = MTThemes.GetColor(Theme_Color.GeneralBackColor);
	    Grid.Styles.Normal.ForeColor = MTThemes.GetColor(Theme_Color.GeneralForeColor);
	    Grid.Styles.EmptyArea.BackColor = MTThemes.GetColor(Theme_Color.GeneralBackColor);
	    Grid.Styles.Highlight.BackColor = MTThemes.GetColor(Theme_Color.ComboBackSelected);
	    Grid.Styles.Highlight.ForeColor = MTThemes.GetColor(Theme_Color.ComboForeSelected);
	    }


	/// <summary>
	/// Does nothing if the child has no MTRibbonForm ancestor. Under a theme, a controller still
	/// set to "(none)" first gets CurrentThemeName, so that "(default)" resolves to a real theme.
	/// Any exception is ignored.
	/// </summary>
	public static void ThemeTheControl(Control child, Object what)
	    {
	    var win = FindMTRibbonFormParent(child);
	    if (win != null)
		{
		try
		    {
		    if (IsATheme)
			{
			if (win.ThemeController.Theme == "(none)")
			    win.ThemeController.Theme = CurrentThemeName;
			win.ThemeController.SetTheme(what, "(default)");
			}
		    else
			win.ThemeController.SetTheme(what, "(none)");
		    }
		catch (Exception)
		    {
		    }
		}
	    }

	/// <summary>
	/// Custom stands for AppVisualStyle. GrandTotal, Subtotal0 and Subtotal1 get the same rule.
	/// Under a theme, only a black-on-black style is changed, to black on silver. Under a non-theme
	/// style, the style's general colours are applied.
	/// </summary>
	public static void StaticKludgeTotalStyleForGrid(C1FlexGrid Grid
		, VisualStyle style = VisualStyle.Custom)
	    {
	    if (style == VisualStyle.Custom)
		style = AppVisualStyle;

	    CellStyle ct = Grid.Styles[CellStyleEnum.GrandTotal];

	    // this is to remove as much as possible the entire "Silver" thingie, since mixing and mismatches cause issues
	    if (IsTheme(style))
		{
		if (ct.BackColor == Color.Black && ct.BackColor == ct.ForeColor)
		    {
		    ct.ForeColor = Color.Black;
		    ct.BackColor = Color.Silver;
		    }
		}
	    else
		{
		ct.BackColor = MTThemes.GetColor(style, Theme_Color.GeneralBackColor);
		ct.ForeColor = MTThemes.GetColor(style, Theme_Color.GeneralForeColor);
		}
	    ct = Grid.Styles[CellStyleEnum.Subtotal0];
	    if (IsTheme(style))
		{
		if (ct.BackColor == Color.Black && ct.BackColor == ct.ForeColor)
		    {
		    ct.ForeColor = Color.Black;
		    ct.BackColor = Color.Silver;
		    }
		}
	    else
		{
		ct.BackColor = MTThemes.GetColor(style, Theme_Color.GeneralBackColor);
		ct.ForeColor = MTThemes.GetColor(style, Theme_Color.GeneralForeColor);
		}
	    ct = Grid.Styles[CellStyleEnum.Subtotal1];
	    if (IsTheme(style))
		{
		if (ct.BackColor == Color.Black && ct.BackColor == ct.ForeColor)
		    {
		    ct.ForeColor = Color.Black;
		    ct.BackColor = Color.Silver;
		    }
		}
	    else
		{
		ct.BackColor = MTThemes.GetColor(style, Theme_Color.GeneralBackColor);
		ct.ForeColor = MTThemes.GetColor(style, Theme_Color.GeneralForeColor);
		}

	    // Allocated per thread on first use. Both arrays are created together.
	    if (OrigFlexGridChecked == null)
		{
		OrigFlexGridChecked = new Image[100];
		OrigFlexGridUnchecked = new Image[100];
		}

	    CellStyle cell;
	    lock (FlexGridGlyphsLock)
		{

		// Under a theme, the grid's current glyphs are saved once per style index before being
		// replaced. A dark background, with brightness below 0.3, gets the black-theme glyph
		// images. A back colour of brightness 0.2 swaps them; one of 0.5 keeps the library glyphs.
		if (IsTheme(style))
		    {
		    // make glyphs (check marks) be white or black
		    Color col = MTThemes.GetColor(style, Theme_Color.GeneralBackColor);
		    if (OrigFlexGridChecked[(int)style] == null)
			{
			OrigFlexGridChecked[(int)style] = new Bitmap(Grid.Glyphs[GlyphEnum.Checked]);
			}
		    if (OrigFlexGridUnchecked[(int)style] == null)
			{
			OrigFlexGridUnchecked[(int)style] = new Bitmap(Grid.Glyphs[GlyphEnum.Unchecked]);
			}
		    if (col.GetBrightness() < 0.3)
			{
			Bitmap gl = new Bitmap(Resources.flexchecked_blacktheme);
			Grid.Glyphs[GlyphEnum.Checked] = gl;

			gl = new Bitmap(Resources.flexunchecked_blacktheme);
			Grid.Glyphs[GlyphEnum.Unchecked] = gl;
			}
		    }
		else
		    {
		    // Under a non-theme style, the glyph saved for this style is restored. Failing that,
		    // the first glyph saved for any style is used. If none was saved, the grid's glyphs
		    // are left as they are.
		    if (OrigFlexGridChecked[(int)style] != null)
			{
			Grid.Glyphs[GlyphEnum.Checked] = new Bitmap(OrigFlexGridChecked[(int)style]);
			}
		    else
			{
			for (int i = 0; i < OrigFlexGridChecked.Length; i++)
			    {
			    if (OrigFlexGridChecked[i] != null)
				{
				Grid.Glyphs[GlyphEnum.Checked] = new Bitmap(OrigFlexGridChecked[i]);
				break;
				}
			    }
			}
		    if (OrigFlexGridUnchecked[(int)style] != null)
			{
			Grid.Glyphs[GlyphEnum.Unchecked] = new Bitmap(OrigFlexGridUnchecked[(int)style]);
			}
		    else
			{
			for (int i = 0; i < OrigFlexGridChecked.Length; i++)
			    {
			    if (OrigFlexGridUnchecked[i] != null)
				{
				Grid.Glyphs[GlyphEnum.Unchecked] = new Bitmap(OrigFlexGridUnchecked[i]);
				break;
				}
			    }


			}
		    }
		}
	    // Runs after the colours above, since ResetGridGlyphs reads the grid's styles. EmptyArea
	    // is then matched to Normal's background.
	    ResetGridGlyphs(Grid);
	    cell = Grid.Styles[CellStyleEnum.EmptyArea];
	    cell.BackColor = Grid.Styles.Normal.BackColor;
	    
	    }

	/// <summary>
	/// Applies the static version with this form's current style.
	/// </summary>
	public void KludgeTotalStyleForGrid(C1FlexGrid Grid, bool IsSettings = false)
	    {
	    StaticKludgeTotalStyleForGrid(Grid, VisualStyleOrTheme);
	    }


	/// <summary>
	/// Depth-first: children are handled before their parent's OnVisualThemeChanged. Input panels
	/// and everything inside them are not visited.
	/// </summary>
	public static void DoUserControls(Control _main, Control _ctrl, VisualStyle newstyle)
	    {
	    
	    // Do not actually do anything if this is going to a different window. Should never happen
	    if (_ctrl is MTRibbonForm && !(_main == _ctrl)) return;
	    if (!(_ctrl is C1.Win.C1InputPanel.C1InputPanel))
		{
		foreach (Control cx in _ctrl.Controls)
		    DoUserControls(_main, cx, newstyle);

		if (_ctrl is MTUserControlBase)
		    {
		    (_ctrl as MTUserControlBase).OnVisualThemeChanged(newstyle);
		    }
		}


	    }

	/// <summary>
	/// Reads a field named "components" declared on the control's runtime type. Type.GetField does
	/// not return private fields of base classes. Returns an empty sequence when the field is
	/// missing or null.
	/// </summary>
	public static IEnumerable<System.ComponentModel.Component> GetComponents(System.Windows.Forms.Control c)
	    {
	    var fi = c.GetType().GetField("components", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
	    var components = fi?.GetValue(c) as IContainer;
	    if (components != null)
		{
                return components.Components.OfType<System.ComponentModel.Component>();
		}
	    return Enumerable.Empty<Component>();
	    }

	/// <summary>
	/// The glyph colour comes from the "CollapseGlyph" style if it exists, otherwise from Normal's
	/// text colour. Rebuilding it from R, G and B makes it opaque, so (128,255,0,0) becomes
	/// (255,255,0,0).
	/// </summary>
	public static void ResetGridGlyphs(C1FlexGrid Grid)
	    {
	    var fgnf = (Grid.Styles["CollapseGlyph"] == null) ? Grid.Styles.Normal.ForeColor
		: Grid.Styles["CollapseGlyph"].ForeColor;
	    fgnf = Color.FromArgb(fgnf.R, fgnf.G, fgnf.B);

	    Bitmap bm1 = new Bitmap(Resources.treenodearrowright);
	    bm1 = (Bitmap)bm1.ChangeColor(Color.Black, fgnf);

	    Bitmap bm;
	    // The expanded arrow points down when subtotals sit above the data, and up otherwise.
	    // Black pixels in both arrows take the glyph colour.
	    if (Grid.SubtotalPosition == SubtotalPositionEnum.AboveData)
		bm = new Bitmap(Resources.treenodearrowdown);
	    else
		bm = new Bitmap(Resources.treenodearrowup);
	    bm = (Bitmap)bm.ChangeColor(Color.Black, fgnf);

	    lock (FlexGridGlyphsLock)
		{
		Grid.Glyphs[GlyphEnum.Collapsed] = null;
		Grid.Glyphs[GlyphEnum.Collapsed] = bm1;

		Grid.Glyphs[GlyphEnum.Expanded] = null;
		Grid.Glyphs[GlyphEnum.Expanded] = bm;
		}

	    // Tree line settings are changed under C1Lock when UseC1Lock is on, as in the constructor.
	    bool useLock = MTManagedWindow.UseC1Lock;
	    if (useLock)
		Monitor.Enter(MTManagedWindow.C1Lock);
	    try
		{
		Grid.Tree.LineColor = fgnf;
		Grid.Tree.LineStyle = DashStyle.Dot;
		}
	    finally
		{
		if (useLock)
		    Monitor.Exit(MTManagedWindow.C1Lock);
		}


	    }

	/// <summary>
	/// Updated only after a form successfully applies a theme. ThemeTheControl uses it for
	/// controllers still set to "(none)".
	/// </summary>
	public static string CurrentThemeName = "";

	/// <summary>
	/// Originals of ribbon item images, keyed "s-" or "l-" plus the item name. Each is captured the
	/// first time ChangeButton touches that item, so items with the same name share one entry.
	/// </summary>
	Dictionary<string, Image> btimages = new Dictionary<string, Image>();


	private VisualStyle _visualStyleOrTheme = VisualStyle.Office2007Silver;

	object StyleLock = new object();

	// when set, the theme of the form is locked
	public VisualStyle? OverrideVisualStyleOrTheme = null;

	/// <summary>
	/// Freezes the form on its current style. From then on the setter ignores every assignment,
	/// including ForceReapplyVisualStyleOrTheme, until the field is set back to null.
	/// </summary>
	public void LockStyleOrTheme()
	    {
	    OverrideVisualStyleOrTheme = VisualStyleOrTheme;
	    }

	public bool VisualStyleLocked { get { return OverrideVisualStyleOrTheme != null; } }

	/// <summary>
	/// Storing Custom makes the setter's inequality test pass, so the full switch runs even for the
	/// same style. If the setter returns early, because of DONOTTHEMEATALL, the lock or a Custom
	/// value, the stored style stays Custom.
	/// </summary>
	public void ForceReapplyVisualStyleOrTheme(VisualStyle newone)
	    {
	    // annul the current style
	    _visualStyleOrTheme = VisualStyle.Custom;
	    // set it one way
	    VisualStyleOrTheme = newone;
	    }

	/// <summary>
	/// Everything except Custom, the unset marker and the three Office2010 styles counts as a
	/// theme. For example, Office2007Blue gives true and Office2010Blue gives false.
	/// </summary>
	public static bool IsTheme(VisualStyle style)
	    {
	    return (style != VisualStyle.Custom
		&& style != UnsetVisualStyle
		&& style != VisualStyle.Office2010Blue
		&& style != VisualStyle.Office2010Black
		&& style != VisualStyle.Office2010Silver
		);
	    }

	public VisualStyle VisualStyleOrTheme
	    {
	    get
		{
		return _visualStyleOrTheme;
		}
	    // The order of checks is: map to silver, ignore completely, ignore Custom, respect the
	    // lock. Only then, under StyleLock and only for a changed value, are the field and
	    // IsThemed stored before SwitchToStyleOrTheme runs.
	    set
		{
		if (DONOTTHEME)
		    if (IsTheme(value) || ALWAYSSILVER)
			value = VisualStyle.Office2010Silver;

		if (DONOTTHEMEATALL) return;
		if (value == VisualStyle.Custom)
		    return;

		// those windows thare are more dynamic have a lock that prevents the
		// automatic overwriting of the window theme
		if (OverrideVisualStyleOrTheme != null)
		    return;

		lock (StyleLock)
		    {
		    if (value != _visualStyleOrTheme)
			{
			var was = _visualStyleOrTheme;

			_visualStyleOrTheme = value;
			IsThemed = IsTheme(_visualStyleOrTheme);
			SwitchToStyleOrTheme(this, value);
			if (MTLogging.Level(0) && Debugger.IsAttached)
			    Trace.WriteLine("11111 Switching " + Name + " from " + MTThemes.GetThemeNameFromStyle(was) + " to " + MTThemes.GetThemeNameFromStyle(value));
			}
		    }
		}
	    }

	/// <summary>
	/// Carries the target control and style by ref through the recursive helpers.
	/// </summary>
	private struct StyleSwitchState
	{
	    public Control ctrl;
	    public VisualStyle NewStyle;
	}

	/// <summary>
	/// An MTRibbonForm gets the full sequence, including hooks, theme controller, ribbon images,
	/// tooltips and bounds. Any other control only gets its colours and user-control notifications.
	/// </summary>
	public static void SwitchToStyleOrTheme(Control ctrl, VisualStyle NewStyle)
	    {
	    var args = new StyleSwitchState { ctrl = ctrl, NewStyle = NewStyle };

	    Control ctrl0 = args.ctrl;
	    if (ctrl0 is MTRibbonForm)
		{
		MTRibbonForm ribbonform = ctrl0 as MTRibbonForm;
		// Hook called before any change is made.
		ribbonform.OnBeforeChangingVisualStyle(args.NewStyle);
		}

	    if (MTLogging.Level(0) && Debugger.IsAttached)
		Trace.WriteLine("======== SwitchToStyleOrTheme: win=" + args.ctrl.Name);

	    Color ForeColor = MTThemes.GetColor(args.NewStyle, Theme_Color.GeneralForeColor);
	    Color BackColor = MTThemes.GetColor(args.NewStyle, Theme_Color.GeneralBackColor);
	    Color InputForeColor = MTThemes.GetColor(args.NewStyle, Theme_Color.InputForeColor);
	    Color InputBackColor = MTThemes.GetColor(args.NewStyle, Theme_Color.InputBackColor);


	    if (ctrl0 is MTRibbonForm)
		{
		MTRibbonForm form = ctrl0 as MTRibbonForm;
		// this is because if you go from/to themed windows, window shadows change to rounded/non-rounded corners
		// which changes window size (because the shadow is positioned diferently). To compensate, we change
		// the window size. Note that this is ignored (saved) only when switching between themed/non themed.
		Rectangle prevbounds = form.Bounds;

		var theme = MTThemes.GetTheme(args.NewStyle);
		// Non-theme path: the controller is cleared to "(none)" with up to 5 attempts, each
		// failure logged. The skin is detached and the form's own VisualStyle is set. Library
		// styles, colours and user controls follow, and ribbon group images are removed.
		if (!MTThemes.IsTheme(args.NewStyle))
		    {
		    for (int retry = 0; retry < 5; retry++)
			{
			try
			    {
			    form.ThemeController.Theme = "(none)";
			    }
			catch (Exception ex)
			    {
			    MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Shutdown
				, $"Exception {ex.Message} while setting theme to (none).", null, ex, null);
			    continue;
			    }
			break;
			}
		    if (form.skinform != null)
			{
			form.skinform.Form = null;
			form.skinform.Skin = null;
			}

		    form.VisualStyle = args.NewStyle;

		    SwitchTheControl(form, form, args.NewStyle, ref args);
		    SwitchColors(args.ctrl, args.ctrl, ForeColor, BackColor, InputForeColor, InputBackColor, args.NewStyle);
		    DoUserControls(args.ctrl, args.ctrl, args.NewStyle);

		    // clear the custom group images for themes
		    foreach (object m in ((form.Controls as System.Windows.Forms.Layout.ArrangedElementCollection)))
			{
			if (m is C1.Win.C1Ribbon.C1Ribbon)
			    {
			    C1.Win.C1Ribbon.C1Ribbon ribbon = m as C1.Win.C1Ribbon.C1Ribbon;
			    foreach (RibbonTab rt in ribbon.Tabs)
				{
				foreach (RibbonGroup rg in rt.Groups)
				    {
				    rg.Image = null;
				    }
				}
			    break;
			    }
			}
		    }
		else
		    {
		    // Theme path: the form's VisualStyle becomes Custom, and the group images of the first
		    // C1Ribbon among the form's direct children are set to the arrow resource.
		    form.VisualStyle = VisualStyle.Custom;

		    bool add = false;
		    foreach (object m in ((form.Controls as System.Windows.Forms.Layout.ArrangedElementCollection)))
			{
			if (m is C1.Win.C1Ribbon.C1Ribbon)
			    {
			    add = true;
			    C1.Win.C1Ribbon.C1Ribbon ribbon = m as C1.Win.C1Ribbon.C1Ribbon;
			    foreach (RibbonTab rt in ribbon.Tabs)
				{
				foreach (RibbonGroup rg in rt.Groups)
				    {
				    rg.Image = new Bitmap(Resources.group_arrow);
				    }
				}
			    break;
			    }
			}



		    SwitchTheControl(form, form, args.NewStyle, ref args);
		    SwitchColors(args.ctrl, args.ctrl, ForeColor, BackColor, InputForeColor, InputBackColor, args.NewStyle);

		    // moved out to here from inside "if c1ribbon" so that it happens for logon window also (which doesn't have ribbon)

		    for (int retry = 0; retry < 5; retry++)
			{
			// Up to 5 attempts. A TargetInvocationException logs its inner exception.
			// CurrentThemeName changes only when setting the theme succeeds.
			try
			    {
			    form.ThemeController.Theme = theme.Name;
			    CurrentThemeName = theme.Name;
			    }
			catch (System.Reflection.TargetInvocationException te)
			    {
			    MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Shutdown
				, $"Invocation Exception {te.Message} while setting theme to {theme.Name} - inner exception follows."
				, null, te.InnerException, null);
			    continue;
			    }
			catch (Exception ex)
			    {
			    MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Shutdown
				, $"Exception {ex.Message} while setting theme to {theme.Name}.", null, ex, null);
			    continue;
			    }
			break;
			}

		    // User controls are notified after the controller has the new theme.
		    DoUserControls(args.ctrl, args.ctrl, args.NewStyle);

		    // can only be done after the theme controller assigns a theme

		    // the theme controller sets a theme for the control and its children.
		    // there does not seem to be actually an adverse effect for the form
		    // theming itself, but we need a skin in some cases!! this is for non-MTRibbonForm
		    if (!add && form.Parent == null)
			{
			form.skinform = new SkinForm();
			form.skin = new AiSkin();
			form.skin.Theme = theme;
			form.skinform.Skin = form.skin;
			form.skinform.Form = form;
			}
		    }


		SwitchComponents(form, ref args);

		// end with the bounds, since changes in VisualStyle will trigger when bounds change
		if (form.WindowState == FormWindowState.Normal)
		    {
		    if (MTThemes.IsTheme(form.PreviousVisualStyle) != MTThemes.IsTheme(args.NewStyle))
			{
			Rectangle was = prevbounds;
			Rectangle bounds;
			if (MTThemes.IsTheme(args.NewStyle))
			    {
			    bounds = Win.WinShadowGetOffsetRect(prevbounds, true);
			    }
			else
			    {
			    bounds = Win.WinShadowGetNoOffsetRect(prevbounds, true);
			    }
			try
			    {
			    form.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			    }
			catch (Exception ex)
			    {
			    var m = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex
				, string.Format("SwitchToStyleOrTheme SetBounds error changing bounds from {0} TO {1}", was, bounds));
			    }
			}
		    }

		// MAKE SURE YOU USE PREVIOUSVISUALSTYLE
		form.PreviousVisualStyle = args.NewStyle;
		// Hook called last, after the bounds and PreviousVisualStyle have been updated.
		form.OnVisualThemeChanged(args.NewStyle);
		}
	    else
		{
		SwitchColors(args.ctrl, args.ctrl, ForeColor, BackColor, InputForeColor, InputBackColor, args.NewStyle);
		DoUserControls(args.ctrl, args.ctrl, args.NewStyle);
		}
	    }

	protected virtual void OnBeforeChangingVisualStyle(VisualStyle NewStyle)
	    {
	    }

	protected virtual void OnVisualThemeChanged(VisualStyle NewStyle)
	    {
	    }

	/// <summary>
	/// Gives the C1 controls under ctrl the library style matching the new style (the Office2010
	/// styles map directly, themes fall back to Silver and are drawn by the theme controller).
	/// Other forms met on the way are left to their own switch.
	/// </summary>
	private static void SwitchTheControl(Control form, Control ctrl, VisualStyle newstyle, ref StyleSwitchState args)
	    {
	    if (ctrl is MTRibbonForm && ctrl != form) return;
	    // Grids get their library style and then the total-row and glyph adjustments.
	    // MTThemedComboBox is left out here because SwitchColors recolours it.
	    if (ctrl is C1FlexGrid)
		{
		C1FlexGrid grid = ctrl as C1FlexGrid;
		grid.VisualStyle = FlexGridVisualStyle(newstyle);
		StaticKludgeTotalStyleForGrid(grid, newstyle);
		}
	    else if (ctrl is C1Combo && !(ctrl is MTThemedComboBox))
		(ctrl as C1Combo).VisualStyle = ListVisualStyle(newstyle);
	    else if (ctrl is C1.Win.C1InputPanel.C1InputPanel)
		(ctrl as C1.Win.C1InputPanel.C1InputPanel).VisualStyle = InputPanelVisualStyle(newstyle);
	    else if (ctrl is C1TextBox)
		(ctrl as C1TextBox).VisualStyle = InputVisualStyle(newstyle);
	    else if (ctrl is C1Button)
		(ctrl as C1Button).VisualStyle = InputVisualStyle(newstyle);
	    else if (ctrl is C1CheckBox)
		(ctrl as C1CheckBox).VisualStyle = InputVisualStyle(newstyle);
	    else if (ctrl is C1SplitContainer)
		(ctrl as C1SplitContainer).VisualStyle = SplitContainerVisualStyle(newstyle);

	    foreach (Control c0 in ctrl.Controls)
		SwitchTheControl(form, c0, newstyle, ref args);
	    }

	/// <summary>
	/// Colours _ctrl and its children with the style's colours: input boxes get the input colours,
	/// themed combos, check buttons and context menus recolour themselves, everything else takes the
	/// general colours. A tag starting with "DONT" skips a control and its children, as in SetTheme;
	/// one starting with "NoTheme" keeps the control's own colours (a colour picker's swatch) and
	/// its children are still visited;
	/// other forms are left to their own switch.
	/// </summary>
	public static void SwitchColors(Control _main, Control _ctrl, Color ForeColor, Color BackColor, Color InputForeColor, Color InputBackColor, VisualStyle newstyle)
	    {
	    if (_ctrl is MTRibbonForm && _ctrl != _main) return;
	    if (_ctrl.Tag is string && (_ctrl.Tag as string).StartsWith("DONT")) return;

	    // Themed combos and check buttons are tested first, so they never take the plain input or
	    // general colours.
	    if (_ctrl is MTThemedComboBox)
		(_ctrl as MTThemedComboBox).Recolor(newstyle);
	    else if (_ctrl is MTCheckButton)
		(_ctrl as MTCheckButton).InitColorsFromTheme();
	    else if (_ctrl is TextBoxBase || _ctrl is NumericUpDown || _ctrl is ComboBox || _ctrl is ListBox)
		{
		_ctrl.ForeColor = InputForeColor;
		_ctrl.BackColor = InputBackColor;
		}
	    else if (!(_ctrl is C1FlexGrid) && !(_ctrl.Tag is string && (_ctrl.Tag as string).StartsWith("NoTheme")))
		{
		_ctrl.ForeColor = ForeColor;
		_ctrl.BackColor = BackColor;
		if (_ctrl is LinkLabel)
		    (_ctrl as LinkLabel).LinkColor = MTThemes.GetColor(newstyle, Theme_Color.LinkLabelForeColor);
		}
	    // Context menus are skinned even on controls tagged "NoTheme".
	    if (_ctrl.ContextMenuStrip is MTThemedContextMenu)
		(_ctrl.ContextMenuStrip as MTThemedContextMenu).SkinIt();

	    foreach (Control cx in _ctrl.Controls)
		SwitchColors(_main, cx, ForeColor, BackColor, InputForeColor, InputBackColor, newstyle);
	    }

	/// <summary>
	/// Recolours the tooltips in each control's own components container. The branch is chosen by
	/// the static IsATheme, while the colours come from args.NewStyle.
	/// </summary>
	private static void SwitchComponents(Control form, ref StyleSwitchState args)
	    {

	    var de = GetComponents(form);
	    foreach (var x in de)
		{
		if (x is C1.Win.C1SuperTooltip.C1SuperTooltip)
		    {
		    C1SuperTooltip tip = (C1.Win.C1SuperTooltip.C1SuperTooltip)x;
		    if (MTLogging.Level(0) && Debugger.IsAttached)
			Trace.WriteLine("33333 comp in " + args.ctrl.Name);
		    if (!IsATheme)
			{
			tip.ForeColor = Color.Black;
			tip.BackgroundGradient = BackgroundGradient.Gradient;
			}
		    else
			{
			tip.BackgroundGradient = BackgroundGradient.None;
			tip.BackColor = MTThemes.GetColor(args.NewStyle, Theme_Color.GeneralBackColor);
			tip.ForeColor = MTThemes.GetColor(args.NewStyle, Theme_Color.GeneralForeColor);
			tip.BorderColor = tip.ForeColor;
			}
		    }
		}

	    // Recurses into every child, nested forms included.
	    foreach (Control c0 in ((form.Controls as System.Windows.Forms.Layout.ArrangedElementCollection)))
		SwitchComponents(c0, ref args);
	    }

	/// <summary>
	/// Inputs for ChangeButton: the two fade checks, the theme they receive, and whether to restore
	/// the originals.
	/// </summary>
	private struct ButtonFadeState
	    {
	    public ShouldFade checksmall;
	    public C1Theme Theme;
	    public MTRibbonForm ci; // control instance for shouldfade
	    public bool LeaveAlone;
	    public ShouldFade checklarge;
	    }

	/// <summary>
	/// The return value picks the image change: 0 leaves the image alone, -1 makes a negative, 99
	/// recolours black to white, and any other value is the fade amount passed to
	/// MTThemes.FadeImage.
	/// </summary>
	public delegate double ShouldFade(C1Theme Theme, RibbonItem item);

	/// <summary>
	/// Every change starts from the captured original, so repeated switches do not compound;
	/// LeaveAlone restores the original. A replaced small image is disposed only if its Tag is a
	/// string other than "ORIG", that is, an image this method made. A check value of 0.5 gives
	/// FadeImage(original, White, 0.5).
	/// </summary>
	private void ChangeButton(RibbonItem item, ref ButtonFadeState args)
	    {
	    var checksmallicon = args.checksmall(args.Theme, item);
	    if (checksmallicon != 0)
		{
		Image old_SmallImage;
		string name = "s-" + item.Name;
		if (!btimages.TryGetValue(name, out old_SmallImage))
		    {
		    old_SmallImage = item.SmallImage;
		    if (old_SmallImage != null)
			old_SmallImage.Tag = "ORIG";
		    btimages.Add(name, old_SmallImage);
		    }

		if (args.LeaveAlone || old_SmallImage == null)
		    item.SmallImage = old_SmallImage;
		else
		    {
		    if (checksmallicon == -1)
			{
			Image disposeit = item.SmallImage;
			Image i2 = old_SmallImage.Negative();

			i2.Tag = "NEG";
			item.SmallImage = i2;
			if (disposeit.Tag is string && (string)disposeit.Tag != "ORIG")
			    disposeit.Dispose();
			}
		    else if (checksmallicon == 99)
			{
			Image disposeit = item.SmallImage;
			Image i2 = old_SmallImage.ChangeColor(Color.Black, Color.White);
			i2.Tag = "FADE";
			item.SmallImage = i2;

			if (disposeit.Tag is string && (string)disposeit.Tag != "ORIG")
			    disposeit.Dispose();
			}
		    else
			{
			Image disposeit = item.SmallImage;
			Image i2 = MTThemes.FadeImage(old_SmallImage, Color.White, checksmallicon);
			i2.Tag = "WHITE";
			item.SmallImage = i2;
			if (disposeit.Tag is string && (string)disposeit.Tag != "ORIG")
			    disposeit.Dispose();
			}
		    }
		}

	    var checklargeicon = args.checklarge(args.Theme, item);
	    if (checklargeicon != 0)
		{
		Image old_LargeImage;
		string name = "l-" + item.Name;
		// Large images use the same codes as small images. Only the negative case disposes the
		// image it replaces.
		if (!btimages.TryGetValue(name, out old_LargeImage))
		    {
		    old_LargeImage = item.LargeImage;
		    btimages.Add(name, old_LargeImage);
		    }

		if (args.LeaveAlone || old_LargeImage == null)
		    item.LargeImage = old_LargeImage;
		else if (checklargeicon == 99)
		    item.LargeImage = old_LargeImage.ChangeColor(Color.Black, Color.White);
		else if (checklargeicon == -1)
		    {
		    Image disposeit = item.LargeImage;
		    Image i2 = old_LargeImage.Negative();
		    i2.Tag = "NEG";
		    item.LargeImage = i2;
		    if (disposeit.Tag is string && (string)disposeit.Tag != "ORIG")
			disposeit.Dispose();

		    }
		else
		    item.LargeImage = MTThemes.FadeImage(old_LargeImage, Color.White, checklargeicon);
		}
	    }


	/// <summary>
	/// Each of these mappers passes the three Office2010 styles through by name. Every other style,
	/// themes included, becomes Office2010Silver, and the theme controller draws over it.
	/// </summary>
	public static C1.Win.C1InputPanel.VisualStyle InputPanelVisualStyle(VisualStyle ribbonVisualStyle)
	    {
	    switch (ribbonVisualStyle)
		{
		case VisualStyle.Office2010Blue:
		    return C1.Win.C1InputPanel.VisualStyle.Office2010Blue;
		case VisualStyle.Office2010Black:
		    return C1.Win.C1InputPanel.VisualStyle.Office2010Black;
		case VisualStyle.Office2010Silver:
		    return C1.Win.C1InputPanel.VisualStyle.Office2010Silver;
		default:
		    return C1.Win.C1InputPanel.VisualStyle.Office2010Silver;
		}
	    }


	public static C1.Win.C1Command.VisualStyle CommandVisualStyle(VisualStyle ribbonVisualStyle)
	    {
	    switch (ribbonVisualStyle)
		{
		case VisualStyle.Office2010Blue:
		    return C1.Win.C1Command.VisualStyle.Office2010Blue;
		case VisualStyle.Office2010Black:
		    return C1.Win.C1Command.VisualStyle.Office2010Black;
		case VisualStyle.Office2010Silver:
		    return C1.Win.C1Command.VisualStyle.Office2010Silver;
		default:
		    return C1.Win.C1Command.VisualStyle.Office2010Silver;
		}
	    }

	public static C1.Win.C1Input.VisualStyle InputVisualStyle(VisualStyle ribbonVisualStyle)
	    {
	    switch (ribbonVisualStyle)
		{
		case VisualStyle.Office2010Blue:
		    return C1.Win.C1Input.VisualStyle.Office2010Blue;
		case VisualStyle.Office2010Black:
		    return C1.Win.C1Input.VisualStyle.Office2010Black;
		case VisualStyle.Office2010Silver:
		    return C1.Win.C1Input.VisualStyle.Office2010Silver;
		default:
		    return C1.Win.C1Input.VisualStyle.Office2010Silver;
		}
	    }

	public static C1.Win.C1FlexGrid.VisualStyle FlexGridVisualStyle(VisualStyle ribbonVisualStyle)
	    {
	    switch (ribbonVisualStyle)
		{
		case VisualStyle.Office2010Blue:
		    return C1.Win.C1FlexGrid.VisualStyle.Office2010Blue;
		case VisualStyle.Office2010Black:
		    return C1.Win.C1FlexGrid.VisualStyle.Office2010Black;
		case VisualStyle.Office2010Silver:
		    return C1.Win.C1FlexGrid.VisualStyle.Office2010Silver;
		default:
		    return C1.Win.C1FlexGrid.VisualStyle.Office2010Silver;
		}
	    }


	public static C1.Win.C1List.VisualStyle ListVisualStyle(VisualStyle ribbonVisualStyle)
	    {
	    switch (ribbonVisualStyle)
		{
		case VisualStyle.Office2010Blue:
		    return C1.Win.C1List.VisualStyle.Office2010Blue;
		case VisualStyle.Office2010Black:
		    return C1.Win.C1List.VisualStyle.Office2010Black;
		case VisualStyle.Office2010Silver:
		    return C1.Win.C1List.VisualStyle.Office2010Silver;
		default:
		    return C1.Win.C1List.VisualStyle.Office2010Silver;
		}
	    }


	public static C1.Win.C1SplitContainer.VisualStyle SplitContainerVisualStyle(VisualStyle ribbonVisualStyle)
	    {
	    switch (ribbonVisualStyle)
		{
		case VisualStyle.Office2010Blue:
		    return C1.Win.C1SplitContainer.VisualStyle.Office2010Blue;
		case VisualStyle.Office2010Black:
		    return C1.Win.C1SplitContainer.VisualStyle.Office2010Black;
		case VisualStyle.Office2010Silver:
		    return C1.Win.C1SplitContainer.VisualStyle.Office2010Silver;
		default:
		    return C1.Win.C1SplitContainer.VisualStyle.Office2010Silver;
		}
	    }


	/// <summary>
	/// Uses this form's current style, not the app-wide one.
	/// </summary>
	public C1.Win.C1Command.VisualStyle TopicBarVisualStyle()
	    {
	    return CommandVisualStyle(this.VisualStyleOrTheme);
	    }


	/// <summary>
	/// Errors during disposal are logged at High severity and not rethrown.
	/// </summary>
	protected override void Dispose(bool disposing)
	    {
	    try
		{
		if (disposing && (components != null))
		    {
		    components.Dispose();
		    }
		base.Dispose(disposing);
		}
	    catch (Exception ex)
		{
		var m = new MTErrorObj(ErrorTypes.Error, Severities.High, Actions.Shutdown
		    , "Disposing MTRibbonForm", null, ex, null);
		MTError.AddError(m);
		}
	    }


	#region Windows Form Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
	    components = new System.ComponentModel.Container();
	    this.ThemeController = new C1.Win.C1Themes.C1ThemeController();
	    this.ActionTimer = new System.Windows.Forms.Timer(this.components);
	    ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
	    this.SuspendLayout();
	    // 
	    // ActionTimer
	    // 
	    this.ActionTimer.Interval = 500;
	    this.ActionTimer.Tick += new System.EventHandler(this.ActionTimer_Tick);
	    // 
	    // MTRibbonForm
	    // 
	    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	    this.ClientSize = new System.Drawing.Size(800, 450);
	    this.Name = "MTRibbonForm";
	    this.Text = "MTRibbonForm";
	    ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
	    this.ResumeLayout(false);

	}

	#endregion
    }
}
