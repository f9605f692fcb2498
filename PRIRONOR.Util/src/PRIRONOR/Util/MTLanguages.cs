/*
 * Supported languages, each tagged with a culture code and a display name.
 */
using System.ComponentModel;

namespace PRIRONOR.Util
{
	public enum MTLanguages
	{
		[LongDescription("EN")]
		[Description("English")]
		English,
		[LongDescription("RU")]
		[Description("Russian")]
		Russian,
		[LongDescription("ZH-CN")]
		[Description("Mandarin")]
		Mandarin_PRC,
		[LongDescription("ES-419")]
		[Description("Spanish (Latin America)")]
		SpanishLatinAmerica,
		
		/// <summary>
		/// Count is 4, one past the last language; add new languages above it.
		/// </summary>
		Count,
		Current = 99,
		/// <summary>
		/// No language (outside the 0..Count range too).
		/// </summary>
		NONE = -1
	}
}
