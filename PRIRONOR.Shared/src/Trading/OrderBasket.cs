/*
 * Holds a list of orders and can point every order in it at one target account.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
  public class OrderBasket : TList<IOrder>
  {
    public void SetAccountID(string newAccountID)
    {
      // Walks the array returned by ToArray rather than enumerating the list itself.
      IOrder[] source = ToArray();
      foreach (IOrder order in source) order.TargetAccountID = newAccountID;
    }

    public bool Execute()
    {
      bool Success = false;
      foreach (IOrder order in this)
      {
        if (order.Transmitted)
          continue;
      }

      return Success;
    }
  }

}
