/*
 * Builds and serves the application's colour themes. Initialize fills four static dictionaries
 * keyed by C1Ribbon VisualStyle values, first with three hand-made colour sets. It then registers
 * every Theme_*.c1theme file in the data folder and derives a colour set for each usable C1 theme.
 * The lookup methods read those dictionaries, so they give Color.Empty, null or style 0 until
 * Initialize has run. The nested renderer and colour table pull menu colours from a loaded C1Theme
 * through GetThemeColor and GetThemeBackColor, and two image helpers return recoloured copies of
 * 32-bit ARGB bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PRIRONOR.Util;


namespace PRIRONOR.RegWin {
	public static partial class MTThemes {
		/// <summary>
		/// Display name for every selectable style: the three built-in sets plus each file theme
		/// accepted by Initialize. GetStyleFromThemeName searches its values and GetThemeList sorts
		/// them.
		/// </summary>
		static Dictionary<C1.Win.C1Ribbon.VisualStyle, string> ThemeNames = new Dictionary<C1.Win.C1Ribbon.VisualStyle, string>();
		/// <summary>
		/// Holds "Night" only for file themes whose display name IsDark reports as dark. Built-in
		/// styles never get an entry, so GetGridSchemeFromStyle returns null for them.
		/// </summary>
		static Dictionary<C1.Win.C1Ribbon.VisualStyle, string> GridSchemes = new Dictionary<C1.Win.C1Ribbon.VisualStyle, string>();
		/// <summary>
		/// Colour sets per style: the three built-in styles, each accepted file theme, and style 3,
		/// which is stored as the same Silver object.
		/// </summary>
		static Dictionary<C1.Win.C1Ribbon.VisualStyle, ThemeColorSet> ThemeColors = new Dictionary<C1.Win.C1Ribbon.VisualStyle, ThemeColorSet>();
		/// <summary>
		/// Loaded C1 themes, present only for file-theme styles, so GetTheme returns null for the
		/// built-in ones.
		/// </summary>
		static Dictionary<C1.Win.C1Ribbon.VisualStyle, C1.Win.C1Themes.C1Theme> Themes = new Dictionary<C1.Win.C1Ribbon.VisualStyle, C1.Win.C1Themes.C1Theme>();
		static bool IsDev = false;
		/// <summary>
		/// Read only inside Initialize's theme loop, so it must be set before the first Initialize
		/// call to let themes without the MT_ prefix through.
		/// </summary>
		public static bool AllowNonMTThemes { get; set; } = false;
		public const string THEMENAME_Prefix = "MT_";
		public static void Initialize(string DataPath) {
			// A repeat call returns at once when Themes already has entries, leaving the
			// dictionaries as they are.
			if (Themes.Count > 0) return;

			// do here to avoid circular reference between classes at the level of static initializers

			string nm;
			ThemeColorSet clr = null;
			IsDev = Debugger.IsAttached;

			nm = "Dark";
			// Built-in sets sit under the fixed style numbers 4, 5 and 6; styles for file themes
			// are numbered upward from 8 further down.
			C1.Win.C1Ribbon.VisualStyle sty = (C1.Win.C1Ribbon.VisualStyle)4;
			ThemeNames.Add(sty, nm);
			clr = new ThemeColorSet();
			clr.Set(Theme_Color.GeneralForeColor, Color.FromArgb(239, 239, 239));
			clr.Set(Theme_Color.DiffBackColor, Color.FromArgb(139, 139, 139).Fade(Color.Black, 0.15));
			clr.Set(Theme_Color.GeneralBackColor, Color.FromArgb(139, 139, 139));
			clr.Set(Theme_Color.ComboBack, Color.White);
			clr.Set(Theme_Color.ComboFore, Color.Black);
			clr.Set(Theme_Color.ComboBackSelected, Color.Silver);
			clr.Set(Theme_Color.ComboForeSelected, Color.Black);
			clr.Set(Theme_Color.LinkLabelForeColor, Color.Blue);
			clr.Set(Theme_Color.InputForeColor, Color.Black);
			clr.Set(Theme_Color.InputBackColor, Color.White);
			// Button colours copy values set just above through Get, so these lines must stay
			// after GeneralBackColor and GeneralForeColor are set.
			clr.Set(Theme_Color.ButtonBackColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.ButtonForeColor, clr.Get(Theme_Color.GeneralForeColor));
			clr.Set(Theme_Color.ButtonBorderColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.ButtonHotColor, Color.FromArgb(236, 211, 129));
			clr.Set(Theme_Color.ButtonHotForeColor, Color.Black);
			clr.Set(Theme_Color.ButtonCheckedBackColor, Color.FromArgb(255, 239, 185));
			clr.Set(Theme_Color.ButtonCheckedBackColor2, Color.FromArgb(255, 255, 0));
			clr.Set(Theme_Color.ButtonCheckedForeColor, Color.Black);
			clr.Set(Theme_Color.ButtonCheckedBorderColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.DetailedChartBack, Color.FromArgb(80, 80, 80));
			clr.Set(Theme_Color.DetailedChartLine, Color.Yellow);
			clr.Set(Theme_Color.DetailedChartVertAxisFont, Color.Yellow);
			clr.Set(Theme_Color.DetailedChartGrad1, Color.Yellow.Fade(Color.FromArgb(80, 80, 80), 0.6));
			clr.Set(Theme_Color.DetailedChartGrad2, Color.Yellow.Fade(Color.FromArgb(80, 80, 80), 0.9));
			clr.Set(Theme_Color.TabBackColor, Color.FromArgb(90, 90, 90));
			clr.Set(Theme_Color.TabForeColor, Color.White);
			clr.Set(Theme_Color.TabBackSelectedColor, Color.White);
			clr.Set(Theme_Color.TabForeSelectedColor, Color.Black);
			clr.Set(Theme_Color.TabHoverColor, Color.Silver);
			clr.Set(Theme_Color.TabHoverTextColor, Color.Black);
			// GetBrightness is the HSL lightness from 0 to 1; for the grey (139,139,139) it is
			// (139+139)/2/255 ≈ 0.545. So icons are not whitened (above 0.3), RedColor takes the
			// pale (255,160,160) and GreenColor Lime. The white ComboBack (1.0) gives Color.Red
			// and Color.Green in menus.
			clr.Set(Theme_Color.ShouldWhitenIcons, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() <= 0.3 ? Color.White : Color.Empty);
			clr.Set(Theme_Color.RedColorInMenu, clr.Get(Theme_Color.ComboBack).GetBrightness() < 0.65 ? Color.FromArgb(255, 150, 150) : Color.Red);
			clr.Set(Theme_Color.GreenColorInMenu, clr.Get(Theme_Color.ComboBack).GetBrightness() <= 0.65 ? Color.Lime : Color.Green);
			clr.Set(Theme_Color.RedColor, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() < 0.6 ? Color.FromArgb(255, 160, 160) : Color.Red);
			clr.Set(Theme_Color.GreenColor, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() <= 0.6 ? Color.Lime : Color.Green);
			clr.Set(Theme_Color.ErrorTooltipRedBackColor, Color.White.Fade(Color.Red, 0.9));
			clr.Set(Theme_Color.ErrorTooltipGreenBackColor, Color.White.Fade(Color.Green, 0.7));

			ThemeColors.Add(sty, clr);

			nm = "Blue";
			sty = (C1.Win.C1Ribbon.VisualStyle)5;
			ThemeNames.Add(sty, nm);
			clr = new ThemeColorSet();
			clr.Set(Theme_Color.GeneralForeColor, Color.FromArgb(43, 82, 160));
			clr.Set(Theme_Color.DiffBackColor, Color.FromArgb(207, 221, 238).Fade(Color.Black, 0.15));
			clr.Set(Theme_Color.GeneralBackColor, Color.FromArgb(207, 221, 238));
			clr.Set(Theme_Color.ComboBack, Color.White);
			clr.Set(Theme_Color.ComboFore, Color.Black);
			clr.Set(Theme_Color.ComboBackSelected, Color.Blue);
			clr.Set(Theme_Color.ComboForeSelected, Color.White);
			clr.Set(Theme_Color.LinkLabelForeColor, Color.Blue);
			clr.Set(Theme_Color.InputForeColor, Color.Black);
			clr.Set(Theme_Color.InputBackColor, Color.White);
			clr.Set(Theme_Color.ButtonBackColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.ButtonForeColor, clr.Get(Theme_Color.GeneralForeColor));
			clr.Set(Theme_Color.ButtonBorderColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.ButtonHotColor, Color.FromArgb(236, 211, 129));
			clr.Set(Theme_Color.ButtonHotForeColor, Color.Black);
			clr.Set(Theme_Color.ButtonCheckedBackColor, Color.FromArgb(255, 239, 185));
			clr.Set(Theme_Color.ButtonCheckedBackColor2, Color.FromArgb(255, 255, 0));
			clr.Set(Theme_Color.ButtonCheckedForeColor, Color.Black);
			clr.Set(Theme_Color.ButtonCheckedBorderColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.DetailedChartBack, clr.Get(Theme_Color.GeneralBackColor).Fade(Color.Black, 0.1));
			clr.Set(Theme_Color.DetailedChartLine, Color.White);
			clr.Set(Theme_Color.DetailedChartVertAxisFont, Color.Black);
			clr.Set(Theme_Color.DetailedChartGrad1, Color.FromArgb(51, 102, 153).Fade(Color.White, 0.3));
			clr.Set(Theme_Color.DetailedChartGrad2, Color.FromArgb(51, 102, 153).Fade(Color.Black, 0.3));
			clr.Set(Theme_Color.TabBackColor, Color.Silver);
			clr.Set(Theme_Color.TabForeColor, Color.Black);
			clr.Set(Theme_Color.TabBackSelectedColor, Color.Black);
			clr.Set(Theme_Color.TabForeSelectedColor, Color.White);
			clr.Set(Theme_Color.TabHoverColor, Color.Gray);
			clr.Set(Theme_Color.TabHoverTextColor, Color.Black);
			// For the back colour (207,221,238) brightness is (238+207)/2/255 ≈ 0.87, above every
			// threshold here, so icons stay as they are and the plain Color.Red and Color.Green
			// are used.
			clr.Set(Theme_Color.ShouldWhitenIcons, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() <= 0.3 ? Color.White : Color.Empty);
			clr.Set(Theme_Color.RedColorInMenu, clr.Get(Theme_Color.ComboBack).GetBrightness() < 0.65 ? Color.FromArgb(255, 59, 68) : Color.Red);
			clr.Set(Theme_Color.GreenColorInMenu, clr.Get(Theme_Color.ComboBack).GetBrightness() <= 0.65 ? Color.Lime : Color.Green);
			clr.Set(Theme_Color.RedColor, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() < 0.6 ? Color.FromArgb(255, 80, 85) : Color.Red);
			clr.Set(Theme_Color.GreenColor, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() <= 0.6 ? Color.Lime : Color.Green);
			clr.Set(Theme_Color.ErrorTooltipRedBackColor, Color.White.Fade(Color.Red, 0.9));
			clr.Set(Theme_Color.ErrorTooltipGreenBackColor, Color.White.Fade(Color.Green, 0.7));

			ThemeColors.Add(sty, clr);

			nm = "Silver";
			sty = (C1.Win.C1Ribbon.VisualStyle)6;
			ThemeNames.Add(sty, nm);
			clr = new ThemeColorSet();
			clr.Set(Theme_Color.GeneralForeColor, Color.Black);
			clr.Set(Theme_Color.GeneralBackColor, Color.FromArgb(233, 237, 241));
			clr.Set(Theme_Color.DiffBackColor, Color.FromArgb(233, 237, 241).Fade(Color.Black, 0.15));
			clr.Set(Theme_Color.ComboBack, Color.White);
			clr.Set(Theme_Color.ComboFore, Color.Black);
			clr.Set(Theme_Color.ComboBackSelected, Color.Silver);
			clr.Set(Theme_Color.ComboForeSelected, Color.Black);
			clr.Set(Theme_Color.LinkLabelForeColor, Color.Blue);
			clr.Set(Theme_Color.InputForeColor, Color.Black);
			clr.Set(Theme_Color.InputBackColor, Color.White);
			clr.Set(Theme_Color.ButtonBackColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.ButtonForeColor, clr.Get(Theme_Color.GeneralForeColor));
			clr.Set(Theme_Color.ButtonBorderColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.ButtonHotColor, Color.FromArgb(236, 211, 129));
			clr.Set(Theme_Color.ButtonHotForeColor, Color.Black);
			clr.Set(Theme_Color.ButtonCheckedBackColor, Color.FromArgb(255, 239, 185));
			clr.Set(Theme_Color.ButtonCheckedBackColor2, Color.FromArgb(255, 255, 0));
			clr.Set(Theme_Color.ButtonCheckedForeColor, Color.Black);
			clr.Set(Theme_Color.ButtonCheckedBorderColor, clr.Get(Theme_Color.GeneralBackColor));
			clr.Set(Theme_Color.DetailedChartBack, clr.Get(Theme_Color.GeneralBackColor).Fade(Color.Black, 0.1));
			clr.Set(Theme_Color.DetailedChartLine, Color.White);
			clr.Set(Theme_Color.DetailedChartVertAxisFont, Color.Black);
			clr.Set(Theme_Color.DetailedChartGrad1, Color.FromArgb(51, 102, 153).Fade(Color.White, 0.3));
			clr.Set(Theme_Color.DetailedChartGrad2, Color.FromArgb(51, 102, 153).Fade(Color.Black, 0.3));
			clr.Set(Theme_Color.TabBackColor, Color.Silver);
			clr.Set(Theme_Color.TabForeColor, Color.Black);
			clr.Set(Theme_Color.TabBackSelectedColor, Color.Black);
			clr.Set(Theme_Color.TabForeSelectedColor, Color.White);
			clr.Set(Theme_Color.TabHoverColor, Color.Gray);
			clr.Set(Theme_Color.TabHoverTextColor, Color.Black);
			clr.Set(Theme_Color.ShouldWhitenIcons, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() <= 0.3 ? Color.White : Color.Empty);
			clr.Set(Theme_Color.RedColorInMenu, clr.Get(Theme_Color.ComboBack).GetBrightness() < 0.65 ? Color.FromArgb(255, 59, 68) : Color.Red);
			clr.Set(Theme_Color.GreenColorInMenu, clr.Get(Theme_Color.ComboBack).GetBrightness() <= 0.65 ? Color.Lime : Color.Green);
			clr.Set(Theme_Color.RedColor, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() < 0.6 ? Color.FromArgb(255, 80, 85) : Color.Red);
			clr.Set(Theme_Color.GreenColor, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() <= 0.6 ? Color.Lime : Color.Green);
			clr.Set(Theme_Color.ErrorTooltipRedBackColor, Color.White.Fade(Color.Red, 0.9));
			clr.Set(Theme_Color.ErrorTooltipGreenBackColor, Color.White.Fade(Color.Green, 0.7));

			ThemeColors.Add(sty, clr);
			// Style 3 reuses the Silver set object itself rather than a copy, so any change made
			// through one key shows under the other.
			ThemeColors.Add((C1.Win.C1Ribbon.VisualStyle)3, clr);

			// Only files directly in DataPath matching Theme_*.c1theme are registered. GetFiles
			// throws for a missing or invalid folder, and that exception leaves Initialize after
			// the built-in sets have already been added.
			string[] trgs = System.IO.Directory.GetFiles(DataPath, "Theme_*.c1theme", System.IO.SearchOption.TopDirectoryOnly);
			for (int i = 0; i < trgs.Length; i++) {
				try {
					// Each file is registered in its own try, so one bad file does not stop the
					// rest.
					C1.Win.C1Themes.C1ThemeController.RegisterTheme(trgs[i]);
				}
				catch (Exception Ex) {
					// A failure is passed over only when the file path contains "Blue" and the
					// message contains "not found". Any other failure is queued through
					// MTError.AddError as a medium-severity error marked to be shown to the user,
					// with the file path in its context text.
					if ((trgs[i]?.Contains("Blue") ?? false) && (Ex.Message?.Contains("not found") ?? false)) {
						// Don't worry. This is the case for at least one theme on a 2nd machine
					}
					else {
						MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, Ex, "MTThemes.Initialize " + trgs[i]);
						MTError.AddError(err);
					}
				}
			}

			// Counter for file-theme styles; it is incremented before each add, so the first
			// accepted theme gets 8, the next 9, and so on.
			sty = (C1.Win.C1Ribbon.VisualStyle)7;
			// GetThemes lists every theme name the controller knows, so the prefix test below
			// decides which ones become selectable.
			string[] names = C1.Win.C1Themes.C1ThemeController.GetThemes();
			foreach (string name in names) {
				// The display name is built by ReplaceAll on the MT_ prefix and on underscores.
				// Names without the prefix are dropped unless AllowNonMTThemes is true, in which
				// case they get an "x - " lead.
				nm = name.ReplaceAll(THEMENAME_Prefix, "").ReplaceAll("_", " ");
				if (!name.StartsWith(THEMENAME_Prefix)) {
					if (!AllowNonMTThemes) continue;
					nm = "x - " + nm;
				}
				C1.Win.C1Themes.C1Theme thme = C1.Win.C1Themes.C1ThemeController.GetThemeByName(name, false);
				// A listed name for which GetThemeByName gives null is skipped before any
				// dictionary is touched.
				if (thme == null) continue;

				// Skips any theme whose display name is already taken, including the built-in
				// "Dark", "Blue" and "Silver". A file theme with one of those names is never
				// added, and of two same-named themes the first wins.
				if (ThemeNames.Values.Contains(nm)) continue;   // only add it once

				// The counter moves before colours are read, so a theme that later fails still
				// uses up its number. If the theme at 8 fails, the next accepted theme is 9 and 8
				// stays unused.
				sty = (C1.Win.C1Ribbon.VisualStyle)(sty + 1);
				ThemeNames.Add(sty, nm);
				Themes.Add(sty, thme);
				// Dark detection runs on the display name, so the "x - " lead does not change the
				// result.
				if (IsDark(nm)) GridSchemes.Add(sty, "Night");

				clr = new ThemeColorSet();
				bool works = true;
				// Every colour read is inside this try, and ThemeColors.Add is its last step. A
				// failure at any point leaves ThemeColors without the style, and the cleanup below
				// removes its other entries.
				try {
					clr.Set(Theme_Color.GeneralForeColor, thme.GetColor("WinForms\\Containers\\ForeColor"));
					clr.Set(Theme_Color.GeneralBackColor, thme.GetColor("WinForms\\Containers\\BackColor"));
					clr.Set(Theme_Color.DiffBackColor, thme.GetColor("WinForms\\Containers\\BackColor").Fade(Color.White, 0.1));
					// Menu colours try the base-properties path first and the C1CommandMenu path
					// second, via the helpers at the end of the class.
					clr.Set(Theme_Color.ComboBack, GetThemeColor(thme, "BaseThemeProperties\\Menus\\BackColor", "C1Command\\C1CommandMenu\\Bar\\BackColor"));
					clr.Set(Theme_Color.ComboFore, GetThemeColor(thme, "BaseThemeProperties\\Menus\\ItemForeColor", "C1Command\\C1CommandMenu\\Item\\Default\\ForeColor"));
					clr.Set(Theme_Color.ComboBackSelected, GetThemeBackColor(thme, "BaseThemeProperties\\Menus\\Hot", "C1Command\\C1CommandMenu\\Item\\Hot\\Background"));
					clr.Set(Theme_Color.ComboForeSelected, GetThemeBackColor(thme, "BaseThemeProperties\\Menus\\ItemForeColor", "C1Command\\C1CommandMenu\\Item\\Hot\\ForeColor"));
					clr.Set(Theme_Color.RadioButtonSelected, Color.FromArgb(110, 110, 110));
					clr.Set(Theme_Color.LinkLabelForeColor, thme.GetColor("WinForms\\Labels\\LinkLabel\\LinkColor"));
					clr.Set(Theme_Color.InputForeColor, thme.GetColor("C1Input\\C1NumericEdit\\Default\\ForeColor"));
					clr.Set(Theme_Color.InputBackColor, GetThemeBackColor(thme, "C1Input\\C1NumericEdit\\Default\\Background"));
					clr.Set(Theme_Color.ButtonBackColor, clr.Get(Theme_Color.GeneralBackColor));
					clr.Set(Theme_Color.ButtonForeColor, clr.Get(Theme_Color.GeneralForeColor));
					clr.Set(Theme_Color.ButtonBorderColor, clr.Get(Theme_Color.GeneralBackColor));
					clr.Set(Theme_Color.ButtonHotColor, GetThemeBackColor(thme, "C1Input\\C1Button\\Hot\\Background"));
					clr.Set(Theme_Color.ButtonHotForeColor, GetThemeBackColor(thme, "C1Input\\C1Button\\Hot\\ForeColor"));
					// Checked-button colours start from the hot button background. Below 0.4
					// brightness it is faded toward white, above 0.7 toward black, and
					// ButtonCheckedBackColor is then derived from the adjusted colour.
					Color clrchk = GetThemeBackColor(thme, "C1Input\\C1Button\\Hot\\Background");
					clr.Set(Theme_Color.ButtonCheckedBackColor2, clrchk);
					if (clrchk.GetBrightness() < 0.4) {
						clrchk = clrchk.Fade(Color.White, 0.4);
						clr.Set(Theme_Color.ButtonCheckedBackColor2, clrchk);
						clr.Set(Theme_Color.ButtonCheckedBackColor, clrchk.Fade(Color.White, 0.9));
					}
					if (clrchk.GetBrightness() > 0.7) {
						clrchk = clrchk.Fade(Color.Black, 0.3);
						clr.Set(Theme_Color.ButtonCheckedBackColor2, clrchk);
						clr.Set(Theme_Color.ButtonCheckedBackColor, clrchk.Fade(Color.Black, 0.5));
					}
					else clr.Set(Theme_Color.ButtonCheckedBackColor, clrchk.Fade(Color.White, 0.6));
					// The checked fore colour follows the final checked back colour: black when
					// its brightness is above 0.5, white otherwise.
					clrchk = clr.Get(Theme_Color.ButtonCheckedBackColor);
					if (clrchk.GetBrightness() > 0.5) clr.Set(Theme_Color.ButtonCheckedForeColor, Color.Black);
					else clr.Set(Theme_Color.ButtonCheckedForeColor, Color.White);
					clr.Set(Theme_Color.ButtonCheckedBorderColor, clr.Get(Theme_Color.GeneralBackColor));
					clr.Set(Theme_Color.DetailedChartBack, Color.Black);
					clr.Set(Theme_Color.DetailedChartLine, Color.FromArgb(0, 210, 236));
					clr.Set(Theme_Color.DetailedChartVertAxisFont, Color.FromArgb(0, 210, 236));
					clr.Set(Theme_Color.DetailedChartGrad1, Color.FromArgb(20, 75, 75));
					clr.Set(Theme_Color.DetailedChartGrad2, Color.FromArgb(17, 23, 24));
					clr.Set(Theme_Color.TabForeColor, thme.GetColor("C1Input\\C1Button\\Default\\ForeColor"));
					clr.Set(Theme_Color.TabBackColor, GetThemeBackColor(thme, "C1Input\\C1Button\\Default\\Background"));
					clr.Set(Theme_Color.TabForeSelectedColor, thme.GetColor("C1Input\\C1Button\\HotPressed\\ForeColor"));
					clr.Set(Theme_Color.TabBackSelectedColor, GetThemeBackColor(thme, "C1Input\\C1Button\\HotPressed\\Background"));
					clr.Set(Theme_Color.TabHoverColor, GetThemeBackColor(thme, "C1Input\\C1Button\\Hot\\Background"));
					clr.Set(Theme_Color.TabHoverTextColor, thme.GetColor("C1Input\\C1Button\\Hot\\ForeColor"));
					// File themes whiten icons at back brightness up to 0.45, a looser threshold
					// than the 0.3 used for the built-in sets.
					clr.Set(Theme_Color.ShouldWhitenIcons, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() <= 0.45 ? Color.White : Color.Empty);
					clr.Set(Theme_Color.RedColorInMenu, clr.Get(Theme_Color.ComboBack).GetBrightness() < 0.65 ? Color.FromArgb(255, 59, 68) : Color.Red);
					clr.Set(Theme_Color.GreenColorInMenu, clr.Get(Theme_Color.ComboBack).GetBrightness() <= 0.65 ? Color.Lime : Color.Green);
					clr.Set(Theme_Color.RedColor, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() < 0.6 ? Color.FromArgb(255, 59, 68) : Color.Red);
					clr.Set(Theme_Color.GreenColor, clr.Get(Theme_Color.GeneralBackColor).GetBrightness() <= 0.6 ? Color.Lime : Color.Green);
					clr.Set(Theme_Color.ErrorTooltipRedBackColor, Color.White.Fade(Color.Red, 0.9));
					clr.Set(Theme_Color.ErrorTooltipGreenBackColor, Color.White.Fade(Color.Green, 0.7));
					ThemeColors.Add(sty, clr);
				}
				catch (Exception) {
					works = false;
				}
				// Rollback for a theme whose colours could not be read. Remove on a missing key,
				// such as GridSchemes for a light theme, just returns false.
				if (!works) {
					ThemeNames.Remove(sty);
					Themes.Remove(sty);
					GridSchemes.Remove(sty);
				}
			}

		}
		/// <summary>
		/// Words matched in a theme name to call it dark; the match below ignores case.
		/// </summary>
		private static readonly string[] darkNames = new string[] { "DARK", "NIGHT", "BLACK", "EVENING" };
		public static bool IsDark(string themeName) {
			// Null, empty or blank names are never dark.
			if (string.IsNullOrWhiteSpace(themeName)) return false;
			// Contains here is the overload taking the darkNames array, with invariant,
			// case-insensitive comparison.
			if (themeName.Contains(darkNames, StringComparison.InvariantCultureIgnoreCase)) return true;
			return false;
		}
		/// <summary>
		/// Unknown styles give a null name, which the string overload treats as not dark.
		/// </summary>
		public static bool IsDark(C1.Win.C1Ribbon.VisualStyle style) {
			string nm = GetThemeNameFromStyle(style);
			return IsDark(nm);
		}
		public static Color GetColor(C1.Win.C1Ribbon.VisualStyle style, Theme_Color which) {
			// Falls back to the set for MTRibbonForm.AppVisualStyle when the given style has none,
			// and to Color.Empty when that has none either. What Get returns for a colour the set
			// never had depends on ThemeColorSet.
			if (ThemeColors.TryGetValue(style, out ThemeColorSet clrs)) {
				return clrs.Get(which);
			}
			else if (ThemeColors.TryGetValue(MTRibbonForm.AppVisualStyle, out clrs)) {
				return clrs.Get(which);
			}
			return Color.Empty;
		}
		public static Color GetColor(Theme_Color which) {
			// Color.Empty when ThemeColors has no set for MTRibbonForm.AppVisualStyle, as before
			// Initialize.
			if (ThemeColors.TryGetValue(MTRibbonForm.AppVisualStyle, out ThemeColorSet clrs)) {
				return clrs.Get(which);
			}
			return Color.Empty;
		}
		public static List<KeyValuePair<C1.Win.C1Ribbon.VisualStyle, string>> GetThemeList() {
			// Returns a new list sorted by display name with the default string comparer, so
			// callers can change it without touching ThemeNames.
			return (ThemeNames.ToList().OrderBy(X => X.Value)).ToList();
		}
		/// <summary>
		/// ToolStrip renderer that paints check marks, item text and arrows in the colours of a
		/// loaded C1 theme; everything else comes from the colour table passed to the base class.
		/// </summary>
		public class MTToolStripRenderer : ToolStripProfessionalRenderer {
			C1.Win.C1Themes.C1Theme theme;
			Color Back;
			Color Fore;
			Color HighBack;
			Color PressBack;
			public MTToolStripRenderer(ProfessionalColorTable colortable, C1.Win.C1Ribbon.VisualStyle fromstyle) : base(colortable) {
				// GetTheme returns null for styles not loaded from theme files, and the lookups
				// below call into the theme, so fromstyle must be a file-theme style.
				theme = MTThemes.GetTheme(fromstyle);
				Fore = MTThemes.GetThemeColor(theme, "BaseThemeProperties\\Menus\\ItemForeColor", "C1Command\\C1CommandMenu\\Item\\Default\\ForeColor");
				Back = MTThemes.GetThemeColor(theme, "BaseThemeProperties\\Menus\\BackColor", "C1Command\\C1CommandMenu\\Bar\\BackColor");
				HighBack = MTThemes.GetThemeBackColor(theme, "BaseThemeProperties\\Menus\\Hot", "C1Command\\C1CommandMenu\\Item\\Hot\\Background");
				// PressBack falls back to the hot colour when the theme has no pressed menu
				// background.
				PressBack = MTThemes.GetThemeBackColor(theme, "BaseThemeProperties\\Menus\\Pressed");
				if (PressBack == Color.Empty) PressBack = HighBack;
			}
			protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e) {
				var g = e.Graphics;
				// The check box is drawn at fixed coordinates (3,1), size 19 by 19, regardless of
				// the event's image rectangle, in the hot colour while the item is selected.
				Color clr = e.Item.Selected ? HighBack : Back;
				using (SolidBrush brsh = new SolidBrush(clr)) {
					g.FillRectangle(brsh, new Rectangle(3, 1, 19, 19));
				}
				using (Pen p = new Pen(Fore, 1f)) {
					// Two three-point lines one pixel apart vertically give a tick two pixels
					// thick, from (10,9) down to (12,11) and up to (16,7).
					g.DrawLines(p, new Point[] { new Point(10, 9), new Point(12, 11), new Point(16, 7) });
					g.DrawLines(p, new Point[] { new Point(10, 10), new Point(12, 12), new Point(16, 8) });
				}
			}
			protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e) {
				// Items whose text colour equals the app's RedColorInMenu keep it; all other text
				// takes the theme's menu fore colour. Color equality also compares whether a
				// colour is a named one, so Color.Red and FromArgb(255,0,0) differ and the item
				// must be given this same value.
				if (e.TextColor != MTThemes.GetColor(Theme_Color.RedColorInMenu)) e.TextColor = Fore;
				base.OnRenderItemText(e);
			}
			protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e) {
				// Submenu arrows always use the theme's menu fore colour.
				e.ArrowColor = Fore;
				base.OnRenderArrow(e);
			}
		}
		/// <summary>
		/// Colour table that turns menu selection, pressed items, borders, drop-down back and image
		/// margin into single colours from a loaded C1 theme. fromstyle needs a loaded theme for
		/// the same reason as in MTToolStripRenderer.
		/// </summary>
		public class CustomMenuColors : ProfessionalColorTable {
			C1.Win.C1Themes.C1Theme theme;
			Color Back;
			Color Fore;
			Color HighBack;
			Color PressBack;
			Color ImageBar;
			public CustomMenuColors(C1.Win.C1Ribbon.VisualStyle fromstyle) {
				theme = MTThemes.GetTheme(fromstyle);
				Fore = MTThemes.GetThemeColor(theme, "BaseThemeProperties\\Menus\\ItemForeColor", "C1Command\\C1CommandMenu\\Item\\Default\\ForeColor");
				Back = MTThemes.GetThemeColor(theme, "BaseThemeProperties\\Menus\\BackColor", "C1Command\\C1CommandMenu\\Bar\\BackColor");
				HighBack = MTThemes.GetThemeBackColor(theme, "BaseThemeProperties\\Menus\\Hot", "C1Command\\C1CommandMenu\\Item\\Hot\\Background");
				PressBack = MTThemes.GetThemeBackColor(theme, "BaseThemeProperties\\Menus\\Pressed");
				if (PressBack == Color.Empty) PressBack = HighBack;
				ImageBar = MTThemes.GetThemeColor(theme, "BaseThemeProperties\\Menus\\ImageBarColor", "C1Command\\C1CommandMenu\\Bar\\ImageBarColor");
			}
			/// <summary>
			/// Begin and end of each gradient return the same colour, so selected and pressed items
			/// are filled flat.
			/// </summary>
			public override Color MenuItemSelectedGradientBegin {
				get { return HighBack; }
			}
			public override Color MenuItemSelectedGradientEnd {
				get { return HighBack; }
			}
			public override Color MenuItemBorder {
				// Borders are drawn in the menu back colour, so they blend into the background.
				get { return Back; }
			}
			public override Color ToolStripBorder {
				get { return Back; }
			}
			public override Color MenuItemPressedGradientBegin {
				get { return HighBack; }
			}
			public override Color MenuItemPressedGradientEnd {
				get { return HighBack; }
			}
			public override Color ToolStripDropDownBackground {
				get { return Back; }
			}
			/// <summary>
			/// The image margin gradient collapses to the ImageBar colour across all three stops.
			/// </summary>
			public override Color ImageMarginGradientBegin {
				get { return ImageBar; }
			}
			public override Color ImageMarginGradientMiddle {
				get { return ImageBar; }
			}
			public override Color ImageMarginGradientEnd {
				get { return ImageBar; }
			}
			public override Color MenuItemSelected {
				get { return HighBack; }
			}
		}
		public static Image RecolorImageToBW(Image image) {
			if (image == null) return null;
			// Works on a clone so the caller's image is not changed; the clone is what is
			// returned.
			Bitmap img = (Bitmap)image.Clone();
			System.Drawing.Imaging.BitmapData imgData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, img.PixelFormat);
			// Only 32-bit ARGB sources are processed; any other format returns the original image.
			if (image.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb) return image;
			IntPtr imgFirstPixel = imgData.Scan0;
			// Width*Height*4 bytes covers the locked pixels because a 32-bit row is exactly
			// Width*4 bytes.
			int imgBuffSize = img.Width * img.Height * 4;
			byte[] imagePixels = new byte[imgBuffSize];
			Marshal.Copy(imgFirstPixel, imagePixels, 0, imgBuffSize);
			// Format32bppArgb stores each pixel as B, G, R, A in memory, hence offsets 0, 1 and 2.
			// Each colour byte becomes the truncated mean, e.g. R 200, G 100, B 30 gives 330/3 =
			// 110, and alpha at offset 3 is left alone.
			for (int counter = 0; counter < imagePixels.Length; counter += 4) {
				//don't change alpha values
				byte valR = imagePixels[counter + 2];
				byte valG = imagePixels[counter + 1];
				byte valB = imagePixels[counter + 0];
				byte valBW = (byte)((valR + valG + valB) / 3);
				imagePixels[counter + 0] = valBW;
				imagePixels[counter + 1] = valBW;
				imagePixels[counter + 2] = valBW;
			}
			// Copies the grey bytes back before UnlockBits commits them to the clone.
			Marshal.Copy(imagePixels, 0, imgFirstPixel, imgBuffSize);
			img.UnlockBits(imgData);
			return img;
		}
		public static Image FadeImage(Image image, Color toColor, double proportion) {
			if (image == null) return null;
			// Works on a clone, as in RecolorImageToBW, and returns it.
			Bitmap img = (Bitmap)image.Clone();
			System.Drawing.Imaging.BitmapData imgData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, img.PixelFormat);
			// Non-32-bit images come back as the original, unchanged.
			if (image.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb) return image;
			IntPtr imgFirstPixel = imgData.Scan0;
			int imgBuffSize = img.Width * img.Height * 4;
			byte[] imagePixels = new byte[imgBuffSize];
			Marshal.Copy(imgFirstPixel, imagePixels, 0, imgBuffSize);
			for (int counter = 0; counter < imagePixels.Length; counter += 4) {
				//don't change alpha values
				byte valR = imagePixels[counter + 2];
				byte valG = imagePixels[counter + 1];
				byte valB = imagePixels[counter + 0];
				// Each channel moves the given fraction of the way to the target: v +
				// round((target − v) × proportion), clamped to 0–255. For example, R 100 toward
				// 200 with 0.25 gives 100 + 25 = 125. Proportion 0 leaves the pixel, 1 gives the
				// target, and Math.Round rounds halves to even.
				valR = (byte)Math.Max(0, Math.Min(255, valR + (int)Math.Round((toColor.R - valR) * proportion)));
				valG = (byte)Math.Max(0, Math.Min(255, valG + (int)Math.Round((toColor.G - valG) * proportion)));
				valB = (byte)Math.Max(0, Math.Min(255, valB + (int)Math.Round((toColor.B - valB) * proportion)));
				// Written back in B, G, R order at offsets 0–2, keeping alpha at offset 3.
				imagePixels[counter + 2] = valR;
				imagePixels[counter + 1] = valG;
				imagePixels[counter + 0] = valB;
			}
			Marshal.Copy(imagePixels, 0, imgFirstPixel, imgBuffSize);
			img.UnlockBits(imgData);
			return img;
		}
		public static bool IsTheme(C1.Win.C1Ribbon.VisualStyle style) {
			return MTRibbonForm.IsTheme(style);
		}
		public static string GetThemeNameFromStyle(C1.Win.C1Ribbon.VisualStyle style) {
			// null when the style has no display name.
			if (ThemeNames.TryGetValue(style, out string nm)) return nm;
			return null;
		}
		public static C1.Win.C1Ribbon.VisualStyle GetStyleFromThemeName(string name) {
			// Exact, case-sensitive match on display name. With no match, FirstOrDefault gives a
			// default pair whose key is style 0, and style 0, which Initialize never assigns, is
			// what signals "not found".
			KeyValuePair<C1.Win.C1Ribbon.VisualStyle, string> kv = ThemeNames.FirstOrDefault(X => X.Value == name);
			if (kv.Value == name) return kv.Key;
			return (C1.Win.C1Ribbon.VisualStyle)0;
		}
		public static string GetGridSchemeFromStyle(C1.Win.C1Ribbon.VisualStyle style) {
			// Only dark file themes have an entry; everything else gives null.
			if (GridSchemes.TryGetValue(style, out string nm)) return nm;
			return null;
		}
		public static C1.Win.C1Themes.C1Theme GetTheme(C1.Win.C1Ribbon.VisualStyle value) {
			// null for built-in styles and unknown values.
			if (Themes.TryGetValue(value, out C1.Win.C1Themes.C1Theme thme)) return thme;
			return null;
		}
		/// <summary>
		/// A background is a colour at the path itself or a brush below it ("Background", or the
		/// first gradient colour "Color1"); the alternate path is tried the same way. Color.Empty
		/// when neither has one.
		/// </summary>
		public static Color GetThemeBackColor(C1.Win.C1Themes.C1Theme theme, string Path, string AltPath = null) {
			foreach (string p in new[] { Path, AltPath }) {
				if (string.IsNullOrEmpty(p)) continue;
				// Path is fully tried before AltPath. For each, the path itself is checked, then
				// its "\Background" child, then "\Color1", and a null or empty AltPath is skipped.
				foreach (string q in new[] { p, p + "\\Background", p + "\\Color1" })
					if (theme.HasValue(q)) return theme.GetColor(q);
			}
			return Color.Empty;
		}
		public static Color GetThemeColor(C1.Win.C1Themes.C1Theme theme, string Path, string AltPath = null) {
			// Path is checked with HasValue, but AltPath is read straight away without that check,
			// so a missing alternate gives whatever C1Theme.GetColor returns for an absent path.
			// With no AltPath the result is Color.Empty.
			if (theme.HasValue(Path)) return theme.GetColor(Path);
			if (!string.IsNullOrEmpty(AltPath)) return theme.GetColor(AltPath);
			return Color.Empty;
		}

	}

}
