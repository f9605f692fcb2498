/*
 * Holds named values, either strings or doubles, in its own dictionary. Both constructors start
 * from a separate dictionary. Adding under a name that already exists replaces the old value. Vars
 * returns a fresh copy on each call, so changing what it returns does not change the stored set.
 */
using System.Collections.Generic;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    public class HotkeyPassedVars
    {
        private Dictionary<string, object> vars = null;

        public HotkeyPassedVars()
        {
            vars = new Dictionary<string, object>();
        }

        public HotkeyPassedVars(Dictionary<string, object> _vars)
        {
            vars = new Dictionary<string, object>(_vars);
        }
        
        public void AddParameter(string Name, string StringValue)
        {
            vars[Name] = StringValue;
        }

        public void AddParameter(string Name, double Value)
        {
            vars[Name] = Value;
        }

        public Dictionary<string, object> Vars
        {
            get 
            {
                if (vars == null) return null;
                else return new Dictionary<string, object>(vars);
            }
        }
    }
}
