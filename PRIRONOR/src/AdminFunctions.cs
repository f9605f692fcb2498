/*
 * Data types that describe paintbar rules. Each PaintbarRule compares two sides with an operator;
 * a side can be indicator XML text, a candle field name, an exposed property name, a number or a
 * candle pattern. The rule also holds two-element arrays of colors, shapes, alerts, scan results
 * and stop flags. Colors and rules are compared and copied by serializing them with Serializer,
 * and indicator definitions parse their XML lazily. Authorization checks find the indicator by
 * searching the side text for its IndID tag.
 */
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System;

using System.Globalization;
using System.Linq;
using System.Xml.Serialization;



namespace PRIRONOR {        
  /// <summary>
  /// Holds the line and column span of a whole function and of its body. A position is treated as
  /// unset whenever line1 is 0, so a default instance counts as Empty.
  /// </summary>
  [Serializable]
  internal struct FunctionPositionInCode {

    public int 
      line1,
      col1,
      line2,
      col2,
      bodyline1,
      bodycol1,
      bodyline2,
      bodycol2;

    /// <summary>
    /// The first four arguments fill the outer span and the last four fill the body span, in the
    /// same line, column, line, column order.
    /// </summary>
    public FunctionPositionInCode(int _l1, int _c1, int _l2, int _c2, int _bl1, int _bc1, int _bl2, int _bc2) {
      line1 = _l1;
      col1  = _c1;
      line2 = _l2;
      col2  = _c2;

      bodyline1 = _bl1;
      bodycol1  = _bc1;
      bodyline2 = _bl2;
      bodycol2  = _bc2;
    }

    public Boolean Empty {
      get {
        return line1 == 0; 
      }
    }
    
  };

  /// <summary>
  /// Pairs a variable name with an indicator XML definition and caches the parsed CIndXML.
  /// </summary>
  [Serializable]
  public class PaintbarIndicatorDefinition {

    public string VarName;
    string _def;
    CIndXML _indxml;

    public string Def {
      get {
        return _def;
      }
      // Clearing the cache here makes the next IndXML read parse the new text instead of returning
      // the old object.
      set {
        _def = value;
        _indxml = null;
      }
    }
    public PaintbarIndicatorDefinition() { }

    /// <summary>
    /// Def is assigned before the null check because the fallback name reads IndXML, which parses
    /// Def. For example, IndID "RSI" and ValueName "Value" give "RSI_Value", which is then passed
    /// through CreateValidIdentifier.
    /// </summary>
    public PaintbarIndicatorDefinition(string _varname, string _xml) {
      VarName = _varname;
      Def     = _xml;
      if (VarName == null) {
        VarName = IndXML.IndID + "_" + IndXML.ValueName;
        VarName = MTUtil.CreateValidIdentifier(VarName);
      }
    }

    /// <summary>
    /// Parses Def on first access and reuses the result until Def is assigned again.
    /// </summary>
    public CIndXML IndXML {
      get {
        if (_indxml == null) {
          _indxml = Serializer.Deserialize<CIndXML>(Def, false);
        }
        return _indxml;
      }
    }

    /// <summary>
    /// Returns an empty string when the indicator type is authorized; otherwise it returns that
    /// type's access ID.
    /// </summary>
    public string IsUnauthorized() {
      return Indicator.IsAuthorized(IndXML.IndType) ? "" : Indicator.GetAuthAccessID(IndXML.IndType);
    }


  };

  [Serializable]
  public class PaintbarColor {

    /// <summary>
    /// The enum is kept out of XML, and the color is stored through XMLColorValue as a long.
    /// </summary>
    [XmlIgnore]
    public MTColor color;
    public string ExposedName;

    public long XMLColorValue {
      get{
        return (long)color;
      }
      set{
        color = (MTColor)value;
      }
    }

    public PaintbarColor() { }

    public PaintbarColor(MTColor _color, string _name) {
      color = _color;
      ExposedName = _name;
    }

    /// <summary>
    /// Two colors match when their serialized text is identical, so both the color value and
    /// ExposedName must agree.
    /// </summary>
    public Boolean Equals(PaintbarColor Another) {
      var s1 = Serializer.Serialize(this, false, false);
      var s2 = Serializer.Serialize(Another, false, false);
      return s1 == s2;
    }

  };

  [Serializable]
  public class PaintbarAlert {

    public string ExposedName;
    public string Message;

    public PaintbarAlert() { }

    public PaintbarAlert(string _name, string _mess) {
      Message = _mess;
      ExposedName = _name;
    }

    /// <summary>
    /// Returns this same instance when the message is empty or lacks the placeholder. Otherwise it
    /// builds a new alert with the same name, for example "Price {p}" with "{p}" and "10" giving
    /// "Price 10".
    /// </summary>
    public PaintbarAlert NewPaintbarAlert(string PlaceHolder, string Replacement) {
      if(String.IsNullOrEmpty(Message) || !Message.Contains(PlaceHolder))
        return this;
      else return new PaintbarAlert(ExposedName, Message.ReplaceAll(PlaceHolder, Replacement));
    }

  };

  [Serializable]
  public class PaintbarRule {

    /// <summary>
    /// Every two-element array in the rule is read with the same index i (0 or 1) as Side in the
    /// loops below.
    /// </summary>
    public String[] Side = new String[] { "", "" };
    public CandlePatternSelection CandlePattern = null;

    public int[] ScanResult {
      get{ 
        //A lot (but not all) of the places were we were using a numeric value for these, need to represent an empty value 
        //should now be and returning an empty string instead.
        //So until we update all of those places, its safest just to return null.
        return null;
      }
      // The setter accepts numeric results and treats 0 as no result. For example, {5, 0} sets
      // ScanResultSet[0] and stores "5" in ScanTextResult[0], and leaves side 1 untouched.
      set{
        if(value == null || value.Length == 0)
          return;
        if(value[0] != 0){
          ScanResultSet[0] = true;
          ScanTextResult[0] = value[0].ToString(CultureInfo.InvariantCulture);
        }
        if(value.Length> 1){
          if(value[1] != 0){
            ScanResultSet[1] = true;
            ScanTextResult[1] = value[1].ToString(CultureInfo.InvariantCulture);
          }          
        }
      }
    }

    public String[] ScanTextResult { 
      get{
        return _scanTextResult;
      }
      // Stores the array, then sets ScanResultSet[0] when the first entry is not blank.
      set{
        _scanTextResult = value;
        if(value == null || value.Length == 0)
          return;
        if(!String.IsNullOrWhiteSpace(value[0]))
          ScanResultSet[0] = true;
        if(value.Length > 1){
          if(!String.IsNullOrWhiteSpace(value[0]))
            ScanTextResult[1] = value[1];
        }
      }
    }
    public int[] Index = new int[2];              // index for those rules that scroll back ones and twos etc.
    public PaintBarComparison Operator = PaintBarComparison.Greater;
    public PaintbarColor[] SetColor = new PaintbarColor[2];
    public PaintbarBase.PBShape[] SetShape = new PaintbarBase.PBShape[] {
                                                                        PaintbarBase.PBShape.Ignore, PaintbarBase.PBShape.Ignore
                                                                        };
    public PaintbarAlert[] TriggerAlert = new PaintbarAlert[2];
    public Boolean[] ScanResultSet = new Boolean[2];
    public String[] _scanTextResult = new String[] {"", ""};
    public Boolean[] AndStop = new Boolean[2];
    public Boolean NeedsCandles = false;
    public Boolean HasCandlePatterns = false;

    #region Public Methods

    private Boolean EquivalentCIndXML(string XML1, string XML2) {

      CIndXML CIndXML1 = Serializer.Deserialize<CIndXML>(XML1, false);
      CIndXML CIndXML2 = Serializer.Deserialize<CIndXML>(XML2, false);
      return CIndXML1.Equals(CIndXML2);

    }
    
    /// <summary>
    /// Reports a result when either flag is set or either text entry is non-empty, so
    /// ScanTextResult needs two entries.
    /// </summary>
    public Boolean HasScanResult() {
      return ScanResultSet[0] || ScanResultSet[1] || !String.IsNullOrEmpty(ScanTextResult[0]) || !String.IsNullOrEmpty(ScanTextResult[1]);
    }

    /// <summary>
    /// Classifies each side and, as a side effect, recomputes NeedsCandles and HasCandlePatterns.
    /// An early false return leaves these flags only partly computed.
    /// </summary>
    public Boolean IsValid() {

      Boolean[] sIsMTColor = new Boolean[2];
      Boolean[] sIsCompatibleNumber = new Boolean[2];
      Boolean[] sIsSetVariable = new Boolean[2];
      
      HasCandlePatterns = false;
      NeedsCandles = false;
      
      for (int i = 0; i < 2; i++) {
        // Sides that name these IndIDs together with a "<ParVal>1:0" entry are rejected outright.
        if (Side[i].Contains("<IndID>VWAPHist") && Side[i].Contains("<ParVal>1:0"))
          return false;
        if (Side[i].Contains("<IndID>VWAPBandsHist") && Side[i].Contains("<ParVal>1:0"))
          return false;

        if (Side[i].Contains("<CIndXML")) {
          NeedsCandles = true;
          sIsMTColor[i] = true;
                    string s = Side[i];
          // The offset 7 skips the seven characters of "<IndID>", and the ID runs to the next '<'.
          // For example, "<IndID>RSI</IndID>" yields "RSI".
          int start = s.IndexOf("<IndID>") + 7;
          int end = s.IndexOf("<", start);
          s = s.Substring(start, end - start);

          Type tp = Indicator.GetIndicatorType(s);
          if (!Indicator.IsAuthorized(tp)) return false;

        }
        else if (Side[i] == "Open" || Side[i] == "Close" || Side[i] == "High" || Side[i] == "Low" || Side[i] == "BarVolume" || Side[i] == "Timestamp" || Side[i] == "TimestampEnd") {
          NeedsCandles = true;
          sIsMTColor[i] = true;
        }
        else if (Side[i] == "CandleSizeInSec") {
          // This overrides any true value set by the other side. With side 0 "Close" and side 1
          // "CandleSizeInSec", NeedsCandles ends up false.
          NeedsCandles = false;
          sIsMTColor[i] = false;
        }
        else if (SymbolData.ExposedPaintbarProperties.Contains(Side[i])) {
          sIsSetVariable[i] = true;
        }        
        else if (double.TryParse(Side[i], NumberStyles.Float, CultureInfo.InvariantCulture, out _)) {
          sIsCompatibleNumber[i] = true;
        }
        else if (Side[i] == "CandlePattern") HasCandlePatterns = true;
        else {
          return false;
        }
      }


      // For cross operators, side 0 must not be a constant number or an exposed property.
      if (Operator == PaintBarComparison.Cross || Operator == PaintBarComparison.CrossDown || Operator == PaintBarComparison.CrossUp) {


        if (sIsCompatibleNumber[0] || sIsSetVariable[0])
          return false;
        
      }

      return true;

    }

    /// <summary>
    /// Returns true as soon as either side's indicator type is not authorized.
    /// </summary>
    public Boolean IsUnauthorized(){
      for(Int32 i=0; i<2; i++){
        if(Side[i].Contains("<CIndXML")){
          string s = Side[i];
          int start = s.IndexOf("<IndID>") + 7;
          int end = s.IndexOf("<", start);
          s = s.Substring(start, end - start);

          Type tp = Indicator.GetIndicatorType(s);
          if(!Indicator.IsAuthorized(tp)){
            return true;
          }
        }
      }
      return false;
    }
    
    /// <summary>
    /// Joins the access IDs of both indicator sides, each followed by "|". For example, two sides
    /// give "A|B|", and none give "".
    /// </summary>
    public string Unauthorizable() {
      String m = "";
      for (Int32 i = 0; i < 2; i++) {
        if (Side[i].Contains("<CIndXML")) {
          string s = Side[i];
          int start = s.IndexOf("<IndID>") + 7;
          int end = s.IndexOf("<", start);
          s = s.Substring(start, end - start);

          Type tp = Indicator.GetIndicatorType(s);
          s = Indicator.GetAuthAccessID(tp);
          if (!String.IsNullOrEmpty(s)) {
            m += Indicator.GetAuthAccessID(tp) + "|";
          }
        }
      }
      return m;
    }
    
    /// <summary>
    /// Indicator sides are compared by parsed content through CIndXML.Equals, and other sides by
    /// exact text. Candle patterns are checked only for sides containing "CandlePattern", and two
    /// null patterns count as equal. NeedsCandles and HasCandlePatterns are not compared.
    /// </summary>
    public Boolean Equals(PaintbarRule Another) {
      for (Int32 i = 0; i < 2; i++) {
        if (Side[i].Contains("CIndXML") && Another.Side[i].Contains("CIndXML")) {
              if(!EquivalentCIndXML(Side[i], Another.Side[i]))
                return false;
        }        
        else if (Side[i] != Another.Side[i])
          return false;

        if (Index[i] != Another.Index[i])
          return false;

        if(Side[i].Contains("CandlePattern")){
          if(CandlePattern == null && Another.CandlePattern != null)
            return false;
          if(CandlePattern != null && Another.CandlePattern == null)
            return false;
          if(CandlePattern != null && !CandlePattern.SameAs(Another.CandlePattern))
            return false;
        }
        
      }
      
      if (Operator != Another.Operator) return false;

      for (Int32 i = 0; i < 2; i++) {
        if (SetColor[i] == null != (Another.SetColor[i] == null)) return false;
        if (SetColor[i] != null && !SetColor[i].Equals(Another.SetColor[i])) return false;

        if (SetShape[i] != Another.SetShape[i]) return false;

        if (TriggerAlert[i] == null != (Another.TriggerAlert[i] == null)) return false;
        if (TriggerAlert[i] != null) {
          if (TriggerAlert[i].ExposedName != Another.TriggerAlert[i].ExposedName) return false;
          if (TriggerAlert[i].Message != Another.TriggerAlert[i].Message) return false;
        }

        if (AndStop[i] != Another.AndStop[i]) return false;

        if (ScanResultSet[i] != Another.ScanResultSet[i]) return false;
        if (ScanTextResult[i] != Another.ScanTextResult[i]) return false;
      }

      return true;
    }

    /// <summary>
    /// Makes a deep copy through a serialize and deserialize round trip, then normalizes alert line
    /// breaks. "a\nb" becomes "a\r\nb". "a\r\nb" first becomes "a\r\r\nb", and the second replace
    /// turns it back into "a\r\nb".
    /// </summary>
    public PaintbarRule Copy() {
      var pr = Serializer.Serialize(this, false, false);
      var prc = Serializer.Deserialize<PaintbarRule>(pr, false);

      for (int i = 0; i < 2; i++){
        if (prc.TriggerAlert[i] != null && !string.IsNullOrEmpty(prc.TriggerAlert[i].Message)){
          prc.TriggerAlert[i].Message = prc.TriggerAlert[i].Message.Replace("\n", "\r\n");
          prc.TriggerAlert[i].Message = prc.TriggerAlert[i].Message.Replace("\r\r", "\r");
        }
      }

      return prc;
    }
    #endregion

  };

}
