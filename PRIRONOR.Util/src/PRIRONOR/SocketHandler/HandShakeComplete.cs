/*
 * Delegate shape for a handshake completion callback, which receives an Exception argument.
 */
using System;

namespace PRIRONOR.SocketHandler
{
	internal delegate void HandShakeComplete(Exception error);
}
