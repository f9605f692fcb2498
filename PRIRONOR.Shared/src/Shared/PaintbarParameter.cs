/*
 * Describes one adjustable parameter with an ID, a display label, a numeric range, a default and a
 * step. The constructor normalizes checkbox parameters onto a 0/1 scale.
 */
using System;

namespace PRIRONOR.Shared
{
    [Serializable]
    public class PaintbarParameter
    {
        public string ID, Desc;
        public bool IsInteger, IsCheckbox;
        public double Minimum, Maximum, Default, Inc;

        public PaintbarParameter(string _sID, string _sDesc, bool _isInt, bool _isCheck, double _min, double _max, double _def, double _inc)
        {
            // A checkbox always gets range 0–1, step 1 and a non-integer flag. Any nonzero default
            // becomes 1, so 5 becomes 1.
            if(_isCheck)
            {
                _isInt = false;
                _min = 0;
                _max = 1;
                if (_def != 0) _def = 1;
                _inc = 1;
            }
            ID = _sID;
            // An empty or null description falls back to the ID as the label.
            if (string.IsNullOrEmpty(_sDesc)) Desc = _sID; else Desc = _sDesc;
            IsInteger = _isInt;
            Minimum = _min;
            Maximum = _max;
            Default = _def;
            Inc = _inc;
            IsCheckbox = _isCheck;
        }
    }
}
