using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Named log levels for MTLogging.Level: Normal is logged at level 1 and up, Info at 10
	/// (the level most traces use) and Detail at the debug level.
	/// </summary>
	public static class LoggingLevel
	{
		public const int Normal = 1;
		public const int Info = 10;
		public const int Detail = MTLogging.DEBUG;
	}
}
