/*
 * Value record pairing a tick timestamp with an ID for throttle queues.
 */
namespace PRIRONOR.Util
{
	public struct ThrottleQueueRec
	{
		public long TimeTicks;
		public long ID;
	}
}
