/*
 * Registers, looks up and removes API sessions by session ID in a shared static dictionary, and
 * every method that reads or changes it takes SessionLock, except the count property. A duplicate
 * add, a missing lookup and a missing remove are reported through MTError instead of throwing, and
 * the add and lookup calls return null in those cases.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using SuperWebSocket;
using SuperSocket.SocketBase;
using System.Diagnostics;
using PRIRONOR.Util;

namespace PRIRONOR.APIServer
{
  public static class APISessions
  {
    //---------------------------------------------------------------------------------------------
    public static object SessionLock = new object();

    //---------------------------------------------------------------------------------------------
    // Connected session list
    public static Dictionary<string, APIServerSession> wsSessions = new Dictionary<string, APIServerSession>();
    /// <summary>
    /// Holds the unknown IDs already reported by GetMainServerSession, so each one is logged only
    /// once; nothing in this class removes entries.
    /// </summary>
    private static List<string> BadSessions = new List<string>();

    //---------------------------------------------------------------------------------------------
    public static int WebSocketSessionsCount
    {
      // Read without taking SessionLock.
      get { return wsSessions.Count; }
    }

    //---------------------------------------------------------------------------------------------
    public static List<APIServerSession> GetAllSessions()
    {
      lock (SessionLock)
      {
        // Returns a new list, so callers can iterate it after the lock is released even while
        // sessions are added or removed.
        return wsSessions.Values.ToList();
      }
    }

    //---------------------------------------------------------------------------------------------
    public static APIServerSession GetMainServerSession(string sessid)
    {
      lock (SessionLock)
      {
        APIServerSession session;
        if (wsSessions.TryGetValue(sessid, out session) == false)
        {
          // The first miss for an ID is logged and returns null; a repeat miss skips this block
          // and returns the unset out value, which is also null, without logging again.
          if (BadSessions.Contains(sessid) == false)
          {
            BadSessions.Add(sessid);
            MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
                                   MTErrorObj.Actions.Log, "Streaming API Sessions.GetWebSocketSession Error: session " + sessid + " does not exist!");
            MTError.AddError(err);
            return null;
          }
        }
        return session;
      }
    }

    //---------------------------------------------------------------------------------------------
    public static APIServerSession AddWebSocketSession(string sessid, APIServerSession session)
    {
      lock (SessionLock)
      {
        APIServerSession existing_session;
        // A duplicate ID is logged and returns null, leaving the registered session in place; on
        // success the caller gets back the session it passed in.
        if (wsSessions.TryGetValue(sessid, out existing_session) == true)
        {
          MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                                 MTErrorObj.Actions.Log, "Sessions.AddWebSocketSession Error: session " + sessid + " already exists.", null, null, "API_WS");
          MTError.AddError(err);
          return null;
        }

        wsSessions.Add(sessid, session);
      }
      return session;
    }

    //---------------------------------------------------------------------------------------------
    public static void Remove(string sessid)
    {
      lock (SessionLock)
      {
        Trace.WriteLine("REMOVING SESSION " + sessid, "API_WS");
        APIServerSession session;
        // A missing ID is logged as a High error and nothing else changes; the trace line above is
        // written either way.
        if (wsSessions.TryGetValue(sessid, out session) == false)
        {
          MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                                 MTErrorObj.Actions.Log, "Session.Remove Error: session " + sessid + " does not exist.", null, null, "API_WS");
          MTError.AddError(err);
          return;
        }
        wsSessions.Remove(sessid);
      }
    }
  }
}
