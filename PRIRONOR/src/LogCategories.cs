using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The trace categories of the program's log lines, under the names its files use.
	/// </summary>
	public static class LOG
	{
		public const string INFO = MTLogging.CAT_Info;
		public const string WARN = MTLogging.CAT_Warning;
		public const string ERR = MTLogging.CAT_Error;
	}

	public static class LogMessage
	{
		public const string LOGMSG_INFO = MTLogging.CAT_Info;
	}
}
