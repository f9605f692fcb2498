/*
 * Carries a user action string and an optional payload from a notification window to its handlers;
 * ToString puts both on one line.
 */
using System;

namespace PRIRONOR.TaskbarNotifier {
   public class TBNotifyEventArgs : EventArgs {
      public TBNotifyEventArgs( string action, object payload = null ) {
         Action = action;
         ActionPayload = payload;
      }

      public string Action { get; private set; }
      public object ActionPayload { get; private set; }

      public override string ToString() {
         return $"Action={Action}, ActionPayload={ActionPayload}";
      }
   }
}
