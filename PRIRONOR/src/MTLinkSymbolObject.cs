using System;
using System.Drawing;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The symbol link colour choice of a window: a ribbon split button whose menu lists the link
	/// colours (a coloured pin each). Picking one raises BeforeManualUpdate, ValueChanged and
	/// AfterManualUpdate; SetValue sets the colour from code.
	/// </summary>
	public class MTLinkSymbolObject
	{
		private readonly RibbonSplitButton button;
		private MTLinkColor _value = MTLinkColor.None;

		public event LinkColorChangedEventHandler ValueChanged;
		public event LinkColorChangedEventHandler BeforeManualUpdate;
		public event LinkColorChangedEventHandler AfterManualUpdate;

		/// <summary>
		/// Whether the window takes the group's symbol as its own; a window that only sends its rows'
		/// symbols to the group (a portfolio, a log, the portfolio's Flip) picks its colour all the same.
		/// </summary>
		public bool ReceivesSymbol { get; }
		public bool IncludeOptionChoices { get; set; }
		public bool IncludeActiveWindow { get; set; }
		public bool LinkOptionSymbol { get; }

		public MTLinkSymbolObject(RibbonSplitButton button, bool receivesSymbol, bool includeOptionChoices, bool linkOptionSymbol)
		{
			this.button = button;
			ReceivesSymbol = receivesSymbol;
			IncludeOptionChoices = includeOptionChoices;
			LinkOptionSymbol = linkOptionSymbol;
			IncludeActiveWindow = !linkOptionSymbol;
			if (button != null)
			{
				button.Click += (s, e) => Pick(_value == MTLinkColor.None ? MTLinkColor.Blue : MTLinkColor.None);
			}
			Populate();
		}

		public MTLinkColor Value => _value;

		/// <summary>
		/// Rebuilds the menu of colours.
		/// </summary>
		public void Populate()
		{
			if (button == null) return;
			button.Items.Clear();
			for (MTLinkColor c = MTLinkColor.None; c <= MTLinkColor.LAST; c++)
			{
				if (c == MTLinkColor.Active && !IncludeActiveWindow) continue;
				MTLinkColor color = c;
				var item = new RibbonButton(c == MTLinkColor.None ? "No Link" : EnumUtil.GetEnumString(c), GetLinkImageStatic(c, false)) { Name = "link" + c };
				item.Click += (s, e) => Pick(color);
				button.Items.Add(item);
			}
			UpdateButton();
		}

		private void Pick(MTLinkColor value)
		{
			var args = new LinkColorChangedArgs(_value, value);
			BeforeManualUpdate?.Invoke(this, args);
			SetValue(value, true, true);
			AfterManualUpdate?.Invoke(this, args);
		}

		/// <summary>
		/// Sets the colour; updateButton shows it on the button, notify raises ValueChanged when it
		/// changed.
		/// </summary>
		public void SetValue(MTLinkColor value, bool updateButton = true, bool notify = false)
		{
			MTLinkColor old = _value;
			_value = value;
			if (updateButton) UpdateButton();
			if (notify && old != value) ValueChanged?.Invoke(this, new LinkColorChangedArgs(old, value));
		}

		private void UpdateButton()
		{
			if (button == null) return;
			button.SmallImage = GetLinkImageStatic(_value, false);
			button.ToolTip = _value == MTLinkColor.None ? "Symbol Link: none" : "Symbol Link: " + EnumUtil.GetEnumString(_value);
		}

		/// <summary>
		/// The pin of a link colour.
		/// </summary>
		public static Image GetLinkImageStatic(MTLinkColor color, bool large)
		{
			return MTUtil.GetColoredPin(MTUtil.GetLinkLightColor(color), MTUtil.GetLinkDarkColor(color), large);
		}
	}
}
