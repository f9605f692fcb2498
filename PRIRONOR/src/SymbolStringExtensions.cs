using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>The symbol type of a system symbol string, as MTSymbolContract reads it.</summary>
    public static class SymbolStringExtensions
    {
        public static SymbolType GetSymbolType(this string systemSymbol) => MTSymbolContract.GetSymbolType(systemSymbol);
    }
}
