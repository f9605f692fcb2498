namespace PRIRONOR.TaskbarNotifier {
   /// <summary>
   /// MTLogging levels named by what they log.
   /// </summary>
   public static class MTLoggingType {
      /// <summary>The level of this part's step-by-step traces (the TBNotifyManager traces use it too).</summary>
      public const int Trace = 10;
   }
}
