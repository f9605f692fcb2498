/*
 * Holds a parameter ID with two long values, both starting at a shared sentinel.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class CPVal
	{
		public const long Default = -99999999;
		public int ID = 0;

		/// <summary>
		/// A matching DefaultValue lets XmlSerializer omit unset values.
		/// </summary>
		[DefaultValue(Default)]
		public long Value = Default;

		[DefaultValue(Default)]
		public long ExtraValue = Default;
	}

}
