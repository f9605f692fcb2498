namespace PRIRONOR
{
    /// <summary>
    /// A window symbol change (MTContentWindow.SymbolChangedPreview / SymbolChanged); a preview
    /// handler sets Cancel to keep the old symbol.
    /// </summary>
    public class SymbolChangedArgs : System.EventArgs
    {
        public SymbolChangedArgs(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            OldSymbol = oldSymbol;
            NewSymbol = newSymbol;
        }

        public MTSymbol OldSymbol { get; private set; }
        public MTSymbol NewSymbol { get; private set; }
        public bool Cancel { get; set; }
    }
}
