/*
 * Static class holding a single private constant, anInch, set to 14.4.
 */
namespace PRIRONOR.Util
{
	public static class TextBoxAPIHelper
	{
		private const double anInch = 14.4;
	}
}
