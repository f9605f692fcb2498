using System;

namespace PRIRONOR.StoredData {
    /// <summary>
    /// EventArgs for events which provides the SymbolData that was just added
    /// </summary>
    public class StoredDataAddedSymbolEventArgs : EventArgs {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newSymbolData">SymbolData for symbol that was added</param>
        public StoredDataAddedSymbolEventArgs(SymbolData newSymbolData) {
            // No null check: a null SymbolData is stored as given, so handlers must allow for
            // NewSymbolData being null.
            NewSymbolData = newSymbolData;
        }

        /// <summary>
        /// SymbolData for the SymbolData that was just added
        /// </summary>
        public SymbolData NewSymbolData {
            get;
            // Private setter keeps the record fixed after construction, so every handler sees the
            // same SymbolData.
            private set;
        }
    }
}
