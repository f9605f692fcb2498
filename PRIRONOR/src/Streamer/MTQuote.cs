using System;
using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.Streamer
{
    //-------------------------------------------------------------------------
    //  Quote streaming
    //
    public delegate void SymbolListChangedHandler(object sender, EventArgs e);
}
