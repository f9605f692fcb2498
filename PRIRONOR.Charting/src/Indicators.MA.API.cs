/*
 * Lists the MAType kinds, each pinned to an explicit integer from 0 to 10.
 */
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    public enum MAType
    {
        EMA = 0,
        SMA = 1,
        DEMA = 2,
        HMA = 3,
        WMA = 4,
        LSMA = 5,
        FrAMA = 6,
        SmMA = 7,
        TEMA = 8,
        ZLMA = 9,
        ZeroLag = 10
    }
}
