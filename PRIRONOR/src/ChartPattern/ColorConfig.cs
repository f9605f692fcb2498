/*
 * Per-element chart colours, with the brushes and font that are built from them. Each IQXPColor
 * holds up to two named colours and their defaults, and turns them into GDI brushes through
 * InitBrushesAndPens. IQXPColorSet keeps one IQXPColor per index constant: its constructor calls
 * DefaultColors, which builds every entry and records its defaults. Brushes, pens and the font are
 * never serialized, so InitBrushesAndPens or InitAll must rebuild the brushes from the stored
 * colours.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using PRIRONOR.Util;
using Newtonsoft.Json;

namespace PRIRONOR.ChartPattern
{
  [Serializable]
  public class IQXPColor
  {
    /// <summary>
    /// Each constant is both an index into IQXPColorSet.Items and a Which value; TOTAL (13) is the
    /// item count and the array length.
    /// </summary>
    public const int Back = 0;
    public const int Lines = 1;
    public const int Symbol = 2;
    public const int Price = 3;
    public const int Bid = 4;
    public const int Ask = 5;
    public const int Change = 6;
    public const int ChangePer = 7;
    public const int Tick = 8;
    public const int TradeVol = 9;
    public const int Volume = 10;
    public const int HighLowLabels = 11;
    public const int HighLow = 12;
    public const int TOTAL = 13;

    /// <summary>
    /// Two slots: Names[1] is set only when the constructor gets a second name.
    /// </summary>
    public string[] Names;

    [NonSerialized]
    [XmlIgnore]
    [JsonIgnore]
    public Brush[] Brushes;

    [NonSerialized]
    [XmlIgnore]
    [JsonIgnore]
    public Pen[] Pens;

    [NonSerialized]
    [XmlIgnore]
    [JsonIgnore]
    public Font Font;

    /// <summary>
    /// Two slots: index 0 is the main colour, and index 1 is the alternate one, such as the bottom
    /// background, the negative change or the low.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public Color[] Colors { get; set; }

    /// <summary>
    /// XML sees each colour slot as its own element, converted through XmlColor; the setter creates
    /// a two-slot array if none exists yet.
    /// </summary>
    [XmlElement(Type = typeof(XmlColor))]
    public Color XMLColors0
    {
      get { return Colors[0]; }
      set { if (Colors == null) Colors = new Color[2]; Colors[0] = value; }
    }
    [XmlElement(Type = typeof(XmlColor))]
    public Color XMLColors1
    {
      get { return Colors[1]; }
      set { if (Colors == null) Colors = new Color[2]; Colors[1] = value; }
    }
    [XmlIgnore]
    [JsonIgnore]
    public Color[] DefColors { get; set; }

    [XmlElement(Type = typeof(XmlColor))]
    public Color XMLDefColors0
    {
      get { return DefColors[0]; }
      set { if (DefColors == null) DefColors = new Color[2]; DefColors[0] = value; }
    }
    [XmlElement(Type = typeof(XmlColor))]
    public Color XMLDefColors1
    {
      get { return DefColors[1]; }
      set { if (DefColors == null) DefColors = new Color[2]; DefColors[1] = value; }
    }

    [NonSerialized]
    [XmlIgnore]
    [JsonIgnore]
    public double SaveVar1, SaveVar2, SaveVar3;

    public string Hint;
    public int Which;

    /// <summary>
    /// Nulls each slot after disposing it, so a second call disposes nothing twice. When the arrays
    /// are null, as NonSerialized fields are after binary deserialization, it creates empty
    /// two-slot arrays so InitBrushesAndPens can fill them.
    /// </summary>
    public void DisposeBrushesAndPens()
    {
      if (Brushes != null)
      {
        if (Brushes[0] != null) Brushes[0].Dispose();
        if (Brushes[1] != null) Brushes[1].Dispose();
        Brushes[0] = null; Brushes[1] = null;
      }
      else
        Brushes = new Brush[2];

      if (Pens != null)
      {
        if (Pens[0] != null) Pens[0].Dispose();
        if (Pens[1] != null) Pens[1].Dispose();
        Pens[0] = null; Pens[1] = null;
      }
      else
        Pens = new Pen[2];
    }

    public void DisposeFont()
    {
      // Font is set to null whether or not a font existed.
      if (Font != null) Font.Dispose(); Font = null;
    }

    public RectangleF[] Detect = new RectangleF[6];
    public IQXPColor()
    {
      Brushes = new Brush[2];
      Pens = new Pen[2];
      Names = new string[2];
      Colors = new Color[2];
      DefColors = new Color[2];
    }
    /// <summary>
    /// The second colour is stored only with a second name, and then _second must have a value. A
    /// null hint falls back to _name, while "" keeps the hint empty. Brushes are built at once.
    /// </summary>
    public IQXPColor(int _which, string _name, Color _col, string _secondname = null,
                    Color? _second = null, string _hint = null) : this()
    {
      Which = _which;
      Colors[0] = _col; Names[0] = _name;
      if (_secondname != null)
      { Names[1] = _secondname; Colors[1] = _second.Value; }
      if (_hint != null) Hint = _hint; else Hint = _name;

      InitBrushesAndPens();
    }

    /// <summary>
    /// The finalizer releases any GDI brushes, pens and font still held.
    /// </summary>
    ~IQXPColor()
    {
      DisposeBrushesAndPens();
      DisposeFont();
    }

    /// <summary>
    /// Uses the smaller of the size that FontSizeToFit returns for S in R and MaxFontSize; for
    /// example, a fit of 14 with a cap of 12 gives 12. The default cap of 999 leaves the fitted
    /// size in place.
    /// </summary>
    public void SetFontSize(Graphics G, Font orig, Rectangle R, string S, float MaxFontSize = 999)
    {
      float FontSize = Math.Min(S.FontSizeToFit(G, orig, R),
                                MaxFontSize);
      DisposeFont();

      Font = new Font(orig.Name, FontSize, orig.Style);
    }

    /// <summary>
    /// Back and Tick get no brush, and Change, ChangePer and HighLow get one brush per colour slot.
    /// Every other index gets a brush for slot 0 only. Pens stay null.
    /// </summary>
    public void InitBrushesAndPens()
    {
      DisposeBrushesAndPens();
      switch (Which)
      {
        case IQXPColor.Back:
        case IQXPColor.Tick:
          break;

        case IQXPColor.Change:
        case IQXPColor.ChangePer:
        case IQXPColor.HighLow:
          Brushes[0] = new SolidBrush(Colors[0]);
          Brushes[1] = new SolidBrush(Colors[1]);
          break;

        default:
          Brushes[0] = new SolidBrush(Colors[0]);
          break;
      }
    }

    public string Name => Names[0];

    public Color Col => Colors[0];
  }

  /// ======================================================================
  [Serializable]
  public class IQXPColorSet
  {
    /// <summary>
    /// Replaces every item with a fresh one, which rebuilds its brushes. The loop below needs each
    /// index below TOTAL to be assigned here. For single-colour items Colors[1] is default(Color),
    /// so DefColors[1] is as well.
    /// </summary>
    public void DefaultColors()
    {
      Items[IQXPColor.Back] = new IQXPColor(IQXPColor.Back, "Background Top", Color.DarkCyan, "Background Bottom", Color.Black, "");
      Items[IQXPColor.Lines] = new IQXPColor(IQXPColor.Lines, "Lines", Color.White, null, null, "");
      Items[IQXPColor.Symbol] = new IQXPColor(IQXPColor.Symbol, "Symbol", Color.White);
      Items[IQXPColor.Price] = new IQXPColor(IQXPColor.Price, "Price", Color.White);
      Items[IQXPColor.Bid] = new IQXPColor(IQXPColor.Bid, "Bid", Color.Red);
      Items[IQXPColor.Ask] = new IQXPColor(IQXPColor.Ask, "Ask", Color.Lime);
      Items[IQXPColor.Change] = new IQXPColor(IQXPColor.Change, "Change - Positive", Color.Lime, "Change - Negative", Color.Red, "Change");
      Items[IQXPColor.ChangePer] = new IQXPColor(IQXPColor.ChangePer, "Change % - Positive", Color.Lime, "Change % - Negative", Color.Red, "Change %");
      Items[IQXPColor.Tick] = new IQXPColor(IQXPColor.Tick, "Tick", Color.Gray, null, null, "At Bid or Ask");
      Items[IQXPColor.TradeVol] = new IQXPColor(IQXPColor.TradeVol, "Trade Volume", Color.White);
      Items[IQXPColor.Volume] = new IQXPColor(IQXPColor.Volume, "Total Volume", Color.White);
      Items[IQXPColor.HighLowLabels] = new IQXPColor(IQXPColor.HighLowLabels, "High/Low Labels", Color.Gray);
      Items[IQXPColor.HighLow] = new IQXPColor(IQXPColor.HighLow, "High", Color.White, "Low", Color.White, "High/Low");

      for (int i = 0; i < IQXPColor.TOTAL; i++)
      {
        Items[i].DefColors[0] = Items[i].Colors[0];
        Items[i].DefColors[1] = Items[i].Colors[1];
      }
    }

    public IQXPColor[] Items = new IQXPColor[IQXPColor.TOTAL];

    public IQXPColorSet()
    {
      DefaultColors();
    }

    /// <summary>
    /// Throws if any slot of Items is null.
    /// </summary>
    public void InitAll()
    { foreach (IQXPColor C in Items) C.InitBrushesAndPens(); }
  }
}
