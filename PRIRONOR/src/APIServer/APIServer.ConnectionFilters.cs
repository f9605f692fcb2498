/*
 * Handles incoming WebSocket text for API sessions and decides which remote addresses may connect.
 * OnMessage looks up the session for the connection ID through APISessions, then trims and logs
 * the text. It routes the text by its first character: JSON or XML input goes to the inbound comm
 * queue, and anything else produces a 400 failure reply on the outbound queue. The two connection
 * filters implement SuperSocket's IConnectionFilter: one admits only local addresses, and the
 * other checks the remote IP against the comma-separated allow list from settings.
 */
using System;
using System.Linq;
using SuperWebSocket;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using System.Diagnostics;
using System.Net;
using Newtonsoft.Json.Linq;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using System.Security.Authentication;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace PRIRONOR.APIServer
{
  //-------------------------------------------------------------------------------------------------
  public partial class APIServer : APIBaseServer
  {
    //-------------------------------------------------------------------------------------------------
    private partial class SharpCalls : WebSocketSharp.Server.WebSocketBehavior
    {
      bool StopThread = false;

      //-----------------------------------------------------------------------------------------------
      protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
      {

        string data = e.Data;
        // Bandwidth is counted before the session lookup, so text from unknown or failing sessions
        // is still measured.
        CurrentServer.BandwidthReceived(data);
        APIServerSession session;
        try
        {
          // An unknown ID gives null rather than an exception; any exception here is logged with
          // the raw message text, and the message is dropped.
          session = APISessions.GetMainServerSession(this.ID);
        }
        catch (Exception ex)
        {
          // non fatal
          MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                                 MTErrorObj.Actions.Log, "Incoming message: session id " + this.ID + ". Message: " + data,
                                 null, ex, null);
          MTError.AddError(err);
          return;
        }
        if (session == null)
        {
          // Without a session the message is only traced, with the current account password
          // masked, and is never queued.
          string passwordFiltered = MTSettings.AppAccount.FilterCurrentPassword(data);
          Trace.WriteLine(string.Format("RECEIVING FAILED (MISSING SESSION {0}): {1:D5}: {2}", ID, data.Length, passwordFiltered), LOG_CATEGORY);
        }
        else if (!string.IsNullOrEmpty(data))
        {
          data = data.Trim(blanks);
          if (data.Length == 0)
            return;
          if (MTLogging.Level(CurrentServer.ReceiveLogLevel))
          {
            // Before the session is marked connected the password is masked in the log; afterwards
            // the text is logged unchanged.
            if ( ! session.WasConnected)
            {
              string passwordFiltered = MTSettings.AppAccount.FilterCurrentPassword(data);
              Trace.WriteLine(string.Format("RECEIVING ({0}): {1:D5}: {2}", ID.SubstringBefore(10), data.Length, passwordFiltered), LOG_CATEGORY);
            }
            else
              Trace.WriteLine(string.Format("RECEIVING ({0}): {1:D5}: {2}", ID.SubstringBefore(10), data.Length, data), LOG_CATEGORY);
          }

          // The first non-blank character fixes the session's format: '{' sets JSON, '<' sets XML,
          // and afterwards input in the other format is refused. An all-blank message was dropped
          // above, so the trimmed data is not empty here.
          if (data[0] == '{' && session.XMLFormat != true)
          {
            session.XMLFormat = false;
            // XMLFormat was set on the line above, so .Value is non-null here; the queued item
            // carries the format flag, the connection ID and the trimmed text.
            APICommQueue.InMessage.Add(new CommQueueItem(session.XMLFormat.Value, ID, data));
          }
          else if (data[0] == '<' && session.XMLFormat != false)
          {
            session.XMLFormat = true;
            APICommQueue.InMessage.Add(new CommQueueItem(session.XMLFormat.Value, ID, data));
          }
          else if (session.XMLFormat == null)
            APICommQueue.OutMessage.Add(new CommQueueItem(false, ID, JSONResponse(false,
                    "none", "fail", HttpStatusCode.BadRequest, "Input has to be XML or JSON")));
          else if (session.XMLFormat.Value)
            APICommQueue.OutMessage.Add(new CommQueueItem(false, ID, APIServer.JSONResponse(true,
                    "none", "fail", HttpStatusCode.BadRequest, "bad XML input format")));
          else
            APICommQueue.OutMessage.Add(new CommQueueItem(false, ID, APIServer.JSONResponse(false,
                    "none", "fail", HttpStatusCode.BadRequest, "bad JSON input format")));
        }

      }
    }

    //-------------------------------------------------------------------------------------------------
    private class SessionStreamer
    {
      private Streamer.Streamer streamer;
      private long subID;
    }

    //-------------------------------------------------------------------------------------------------
    private class ConnectionFilterLocal : IConnectionFilter
    {
      public string Name
      {
        get { return "LocalOnly"; }
      }

      public bool AllowConnect(IPEndPoint remoteAddress)
      {
        // Admission rests only on IsLocal; the port and the settings list play no part.
        return remoteAddress.Address.IsLocal();
      }

      public bool Initialize(string name, IAppServer appServer)
      {
        // No setup is needed, so initialization always reports success.
        return true;
      }
    }

    //-------------------------------------------------------------------------------------------------
    private class ConnectionFilterList : IConnectionFilter
    {
      public string Name
      {
        get { return "APIList"; }
      }

      public bool AllowConnect(IPEndPoint remoteAddress)
      {
        string address = "," + remoteAddress.ToString().SubstringBefore(":") + ",";
        // The allow list is lowercased and read again on every connection attempt, so an entry
        // written "LOCAL" counts as the keyword "local".
        string addresses = ("," + MTSettings.WSAPI_Allow_List + ",").ToLower();
        if (address.Contains(",localhost,") || address.Contains(",127.0.0.1,"))
        {
          System.Net.IPAddress[] a = System.Net.Dns.GetHostEntry("127.0.0.1").AddressList;
          foreach (System.Net.IPAddress ip in a)
          {
            string s = ip.ToString();
            if ( ! s.Contains(":") )
              addresses += s + ",";
          }
          addresses += "127.0.0.1,";
        }
        if ( addresses.IndexOf(address) >= 0)
          return true;
        else
        {
          // A remote not named in the list is still admitted if IsLocal holds for it and the list
          // contains the keyword "local"; for example, a list of just "local" admits every local
          // address.
          if (remoteAddress.Address.IsLocal())
            if (addresses.IndexOf(",local,") >= 0)
              return true;
        }
        return false;
      }

      public bool Initialize(string name, IAppServer appServer)
      {
        return true;
      }
    }
  }
}
