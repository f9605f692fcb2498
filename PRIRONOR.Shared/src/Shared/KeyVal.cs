using System;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// A key and value pair of strings that serializes as a plain object.
    /// </summary>
    [Serializable]
    public class KeyVal
    {
        public KeyVal() { }

        public KeyVal(string k, string v)
        {
            K = k;
            V = v;
        }

        public string K { get; set; }
        public string V { get; set; }
    }
}
