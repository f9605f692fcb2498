/*
 * Holds the state of one symbol row: whether it is on, its volume, bid, ask and mid counts with
 * their total, the last volume, bid and ask, its row number and the last IQXPInfo received.
 */
using System;
using PRIRONOR.Util;
using System.Xml.Serialization;

namespace PRIRONOR.ChartPattern
{
  [Serializable]
  public class IQXPRec
  {
    public bool On;
    public string Symbol;
    public bool DollarVolume;
    private decimal _Vol;
    public double dVol;
    /// <summary>
    /// Setting Vol also refreshes dVol; assigning _Vol directly would leave dVol out of step.
    /// </summary>
    public decimal Vol { get { return _Vol; } set { _Vol = value; dVol = Convert.ToDouble(Vol); } }
    public int Bids, Asks, Mid;
    public double LastVolume, LastBid, LastAsk;
    public int Tot { get { return Bids + Asks + Mid; } }
    public int RowNum;
    public IQXPInfo LastInfo;
    public IQXPRec()
    {
      On = false; Symbol = null;
      LastInfo = default(IQXPInfo);
    }
    public IQXPRec(string _symbol, bool _on, decimal _vol)
    {
      On = _on;
      Symbol = _symbol;
      Vol = _vol;
      Mid = Asks = Bids = 0;
      LastInfo = default(IQXPInfo);
    }
  }
}
