/*
 * Edits the compare-symbol parameter through two linked inputs, a symbol text box and an index
 * combo, each paired with a radio button. Typing a symbol or committing a combo choice checks the
 * matching radio button. A radio change writes the index choice into parameter 2 and clears the
 * other input. The shared inEdit flag stops these handlers from re-entering each other while one
 * of them changes controls.
 */
namespace PRIRONOR.Charting
{
    using PRIRONOR.Shared;
    using PRIRONOR.Util;

    using System;
    using System.Windows.Forms;

    public partial class Editor_CompareSymbol : IndEditor
    {
        public Editor_CompareSymbol()
        {
            this.Initialize();
        }

        protected override void CustPositionTop()
        {
        }

        /// <summary>
        /// Set while a handler is changing other controls, so handlers raised by those changes
        /// return early instead of looping back.
        /// </summary>
        bool inEdit = false;

        private void txtSymbol_TextChanged(object sender, EventArgs e)
        {
            if (inEdit)
            {
                return;
            }

            inEdit = true;
            try
            {
                if (this.RBSymbol != null) this.RBSymbol.Checked = true;
            }
            finally
            {
                inEdit = false;
            }
        }

        private void RBSymbolType_CheckedChanged(object sender, EventArgs e)
        {
            this.ParamValues[2].Values[0].Boolean = this.RBIndex.Checked;
            // Restores the previous value instead of clearing it. If this runs inside another
            // handler that already set inEdit, that handler's guard stays in force until it
            // finishes.
            bool oldInEdit = inEdit;
            inEdit = true;
            try
            {
                if (this.RBIndex.Checked)
                {
                    // Clearing the text may raise txtSymbol_TextChanged, which sees inEdit set and
                    // returns.
                    this.txtSymbol.Text = "";
                }
                else
                {
                    this.cmbIndex.ClearSelected();
                }
            }
            finally
            {
                inEdit = oldInEdit;
            }
        }

        private void CMBIndex_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (inEdit)
            {
                return;
            }

            inEdit = true;
            try
            {
                this.RBIndex.Checked = true;
                C1.Win.C1List.C1Combo cb = sender as C1.Win.C1List.C1Combo;
                ParVal theParValue = cb.Tag as ParVal;
                int lastSelectedIndex = cb.SelectedIndex;
                string newText = cb.Text;

                // The combo's Tag must hold its ParVal. OnParameterChanged is raised only when the
                // text actually differs, so committing the same entry again sends no update.
                if (theParValue.StringValue != newText)
                {
                    theParValue.StringValue = newText;
                    this.OnParameterChanged(theParValue.ID);
                }
            }
            finally
            {
                inEdit = false;
            }
        }

        private void CMBIndex_BeforeOpen(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            if (PRIRONOR.Util.DesignTimeHelper.IsInDesignMode)
                return;
        }

        protected override C1.Win.C1Input.C1TextBox MakeStringControl(IndParamDef param, ParVal paramValue)
        {
            C1.Win.C1Input.C1TextBox txt = base.MakeStringControl(param, paramValue);
            // Symbols entered in string controls are forced to upper case.
            txt.CharacterCasing = CharacterCasing.Upper;
            return txt;
        }
    }

    public partial class Editor_CompareSymbol
    {
        #region UI Props

        RadioButton RBSymbol = null;
        RadioButton RBIndex = null;
        C1.Win.C1Input.C1TextBox txtSymbol = null;
        C1.Win.C1List.C1Combo cmbIndex = null;
        #endregion
    }
}
