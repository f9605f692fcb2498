namespace PRIRONOR.SocketHandler
{
	/*
	 * http://www.ietf.org/rfc/rfc3303.txt
	 * http://www.openssh.com/txt/socks4.protocol
	 * http://archive.ncsa.uiuc.edu/SDG/Software/Mosaic/Docs/old-socks.html
	 * http://download.dante.de/pub/dante-1.1.16/rfc1928.txt
	 * http://download.dante.de/pub/dante-1.1.16/Socks5modechanges.txt
		REQUEST:
		      o  ATYP   address type of following address
		         o  IP V4 address: X'01'
		         o  DOMAINNAME: X'03'
		         o  IP V6 address: X'04'
		      o  DST.ADDR       desired destination address
		      o  DST.PORT desired destination port in network octet
		         order
		   RESPONSE:
		      o  REP    Reply field:
		         o  X'00' succeeded
		         o  X'01' general SOCKS server failure
		         o  X'02' connection not allowed by ruleset
		         o  X'03' Network unreachable
		         o  X'04' Host unreachable
		         o  X'05' Connection refused
		         o  X'06' TTL expired
		         o  X'07' Command not supported
		         o  X'08' Address type not supported
		         o  X'09' to X'FF' unassigned
	*/


	public enum ProxyTypes
	{
		/// <summary>
		/// None is 0, so it is the default for a field or variable that was never assigned. The
		/// comment above lists the SOCKS5 request address types and reply codes.
		/// </summary>
		None,
		Socks4,
		Socks5
	};
}
