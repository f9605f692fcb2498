namespace PRIRONOR.SettingsUI
{
    /// <summary>
    /// What a node of the hotkey editor's trees is (Which: "VAR", "IF", "COND", "THEN", "ELSE", or
    /// the JSON property name of an action's node), the errors and hint found by the last check,
    /// and the x positions of its painted parts, which the editor's painting records and its
    /// mouse handling reads (where the expression starts, where the red underlines run).
    /// </summary>
    public class HotkeyNodeTag
    {
        public HotkeyNodeTag(string which, bool addPlus = true)
        {
            Which = which;
            AddPlus = addPlus;
        }

        public string Which;
        /// <summary>Whether the node offers the "+" to add a node after it.</summary>
        public bool AddPlus;

        /// <summary>The error of the name part, and of the expression part ("!" first for a warning).</summary>
        public string sError1;
        public string sError2;
        public string Hint;

        public int LeftX;
        public int RightX;
        public int TopX;
        public int StartX;
        /// <summary>Set when the expression is edited wider than painted, so the node keeps that width.</summary>
        public int ForceRightX;
        public int RedLineX1, RedLineX2, RedLineX3, RedLineX4;
        public int HintX1, HintX2;

        public override string ToString() => Which;
    }
}
