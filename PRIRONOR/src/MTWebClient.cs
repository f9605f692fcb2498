using System;
using System.Net;

namespace PRIRONOR
{
	/// <summary>
	/// A WebClient that remembers the address of its last request (for error reports of
	/// downloads and uploads).
	/// </summary>
	public class MTWebClient : WebClient
	{
		public Uri LastRequest { get; private set; }

		protected override WebRequest GetWebRequest(Uri address)
		{
			LastRequest = address;
			return base.GetWebRequest(address);
		}
	}
}
