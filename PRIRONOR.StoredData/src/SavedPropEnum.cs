/*
 * Status values that stand in for a set of booleans: No, Yes, and three "started after fail"
 * markers, each on its own bit.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System.Security.Permissions;

namespace PRIRONOR.StoredData
{
    public enum SavedPropEnum // was a set of bool
    {
        No                  = 0b0,
        Yes                 = 0b01,            
        StartedAfterFail1   = 0b010,
        StartedAfterFail2   = 0b0100,
        StartedAfterFail3   = 0b01000,
    }
}
