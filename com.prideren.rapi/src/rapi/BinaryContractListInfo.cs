using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;

namespace com.prideren.rapi
{
	/// <summary>
	/// Contains the available filter fields to narrow down the results of the Binary Contract List. <br/>
	/// Note: This is specific to D2C Exchanges only. <br/>
	/// Refer to RCM Message Type 362 for further information.
	/// </summary>
	public class BinaryContractListInfo
  {
    /// <summary> Availble Exchanges </summary>
    internal List<string> PRO_oExchangeList;

    /// <summary> Availble Products </summary>
    internal List<string> PRO_oProductList;

    /// <summary> Availble Binary Contract Types </summary>
    internal List<string> PRO_oTypeList;

    /// <summary> Availble Periodcodes </summary>
    internal List<string> PRO_oPeriodList;

    /// <summary> Availble Expirations </summary>
    internal List<string> PRO_oExpirationList;

    /// <summary> Returned reference results </summary>
    internal List<RefDataInfo> PRO_oRefDataList;

    /// <summary> Return Code
    ///           0 = sending the response
    ///           1 = DB: unable to get data
    ///           2 = No data returned
    ///           3 = Partial data response
    /// </summary>
    private int PRI_iRpCode;

    /// <summary> UserCtx </summary>
    private Object PRI_oUserCtx;

    /// <summary>
    /// Gets a list of Exchanges over which the Binary Contract List would include.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<string> Exchanges { get { return PRO_oExchangeList.AsReadOnly(); } }

    /// <summary>
    /// Gets a list of Products (CPP codes) over which the Binary Contract List would include.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<string> Products { get { return PRO_oProductList.AsReadOnly(); } }

    /// <summary>
    /// Gets a list of Binary Contract Types over which the Binary Contract List would include.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<string> Types { get { return PRO_oTypeList.AsReadOnly(); } }

    /// <summary>
    /// Gets a list of Period Codes over which the Binary Contract List would include.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<string> Periods { get { return PRO_oPeriodList.AsReadOnly(); } }
    
    /// <summary>
    /// Gets a list of Expiration Times over which the Binary Contract List would include.<br/>
    /// (Format YYYYMMDDHHMMSS)
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<string> ExpirationTimes { get { return PRO_oExpirationList.AsReadOnly(); } }

    /// <summary>
    /// Gets a list of RefDataInfo objects over which the Binary Contract List would include.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<RefDataInfo> Instruments
    { get { return PRO_oRefDataList.AsReadOnly(); } }
    
    /// <summary> 
    /// Returned code indicating the status of the result set.
    ///   0 = sending the response;                       Note: No error
    ///   1 = DB: unable to get data;
    ///   2 = No data returned;                           
    ///   3 = Partial data response; 
    /// </summary> 
    /// <remarks>
    /// Note: No error
    /// </remarks>
    public int RpCode
    {
      // 0 means the response is being sent with no error. 3 means only part of the data came back,
      // so the lists may be incomplete.
      get { return PRI_iRpCode; }
      set { PRI_iRpCode = value; }
    }

    /// <summary>
    /// Gets or sets the context associated with the code currently being processed.
    /// </summary>
    /// <value>The current context.</value>
    public object Context
    {
      // Whatever the caller stored here is echoed back and printed by Dump using its ToString.
      get { return PRI_oUserCtx; }
      set { PRI_oUserCtx = value; }
    }

    /// <summary>
    /// Create an BinaryContractList struct object. 
    /// </summary>
    public BinaryContractListInfo()
    {
      // Every list starts empty and is never null, so the read-only properties and Dump can index
      // and count without null checks.
      PRO_oExchangeList = new List<string>();
      PRO_oProductList = new List<string>();
      PRO_oTypeList = new List<string>();
      PRO_oPeriodList = new List<string>();
      PRO_oExpirationList = new List<string>();
      PRO_oRefDataList = new List<RefDataInfo>();
    }

    /// <summary>
    /// Dumps the contents to the specified sb.
    /// </summary>
    /// <param name="sb">The StringBuilder instance to which the contents are dumped.</param>
    public void Dump(StringBuilder sb)
    {
      sb.AppendFormat(" BinaryContractListInfo : \n");
      sb.AppendFormat("                Context : {0}\n", PRI_oUserCtx);
      sb.AppendFormat("                Rp Code : {0}\n", PRI_iRpCode);

      // Each list is printed in full only when it holds more than one entry or the next list down
      // is empty; a single entry with a non-empty next list prints on one line. The filters nest
      // as exchange, product, type, period, expiration, then instruments.
      if(PRO_oExchangeList.Count > 0) {
        // With one exchange and at least one product, the singular "Exchange" line is used. With
        // two exchanges, or with no products, every exchange is listed under a count.
        if(PRO_oProductList.Count == 0 || PRO_oExchangeList.Count > 1) {
          sb.AppendFormat("              Exchanges : ({0})\n", PRO_oExchangeList.Count);
          foreach(string s in PRO_oExchangeList) {
            sb.AppendFormat("                        : {0}\n", s);
          }
        } else {
          sb.AppendFormat("               Exchange : ({0})\n", PRO_oExchangeList[0]);
        }
      }

      if(PRO_oProductList.Count > 0) {
        if(PRO_oTypeList.Count == 0 || PRO_oProductList.Count > 1) {
          sb.AppendFormat("               Products : ({0})\n", PRO_oProductList.Count);
          foreach(string s in PRO_oProductList) {
            sb.AppendFormat("                        : {0}\n", s);
          }
        } else {
          sb.AppendFormat("                Product : ({0})\n", PRO_oProductList[0]);
        }
      }

      if(PRO_oTypeList.Count > 0) {
        if(PRO_oPeriodList.Count == 0 || PRO_oTypeList.Count > 1) {
          sb.AppendFormat("  Binary Contract Types : ({0})\n", PRO_oTypeList.Count);
          foreach(string s in PRO_oTypeList) {
            sb.AppendFormat("                        : {0}\n", s);
          }
        } else {
          sb.AppendFormat("   Binary Contract Type : ({0})\n", PRO_oTypeList[0]);
        }
      }

      if(PRO_oPeriodList.Count > 0) {
        if(PRO_oExpirationList.Count == 0 || PRO_oPeriodList.Count > 1) {
          sb.AppendFormat("           Period Codes : ({0})\n", PRO_oPeriodList.Count);
          foreach(string s in PRO_oPeriodList) {
            sb.AppendFormat("                        : {0}\n", s);
          }
        } else {
          sb.AppendFormat("            Period Code : ({0})\n", PRO_oPeriodList[0]);
        }
      }

      if(PRO_oExpirationList.Count > 0) {
        // Expirations look at the instrument list, the last level, to choose between the single
        // and the list form.
        if(PRO_oRefDataList.Count == 0 || PRO_oExpirationList.Count > 1) {
          sb.AppendFormat("            Expirations : ({0})\n", PRO_oExpirationList.Count);
          foreach(string s in PRO_oExpirationList) {
            sb.AppendFormat("                        : {0}\n", s);
          }
        } else {
          sb.AppendFormat("             Expiration : ({0})\n", PRO_oExpirationList[0]);
        }
      }

      // Each instrument dumps itself after the count line, so this object's output ends with the
      // nested RefDataInfo dumps.
      if(PRO_oRefDataList.Count > 0) {
        sb.AppendFormat("            RefDataInfo : ({0})\n", PRO_oRefDataList.Count);
        foreach(RefDataInfo rfInfo in PRO_oRefDataList) {
          rfInfo.Dump(sb);
        }
      }

    }
    
    /// <summary>
    /// Empties the lists rather than replacing them. Any ReadOnlyCollection already handed out
    /// wraps the same list and will show it empty. Rp code and context go back to their starting
    /// values.
    /// </summary>
    internal void clearHandles() {
      PRO_oExchangeList.Clear();
      PRO_oProductList.Clear();
      PRO_oTypeList.Clear();
      PRO_oPeriodList.Clear();
      PRO_oExpirationList.Clear();
      PRO_oRefDataList.Clear();
      PRI_iRpCode = 0;
      PRI_oUserCtx = null;
    }      
  }
}
