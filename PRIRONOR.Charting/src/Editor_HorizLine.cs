/*
 * Parameter editor that picks three controls out of those built by the base class, matching them
 * by their ParVal ID. It then keeps the third checkbox's visibility and enabled state in step with
 * the other two. CreateFields wires the combo's TextChanged and the first checkbox's
 * CheckedChanged to UpdateCloseComputed, and calls it once so the initial state is right.
 */
using PRIRONOR.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1List;

namespace PRIRONOR.Charting
{
    public class Editor_HorizLine : IndEditor
    {
        C1Combo cmbValue = null;
        CheckBox cbRegSession = null;
        CheckBox cbCloseComputed = null;

        public Editor_HorizLine()
        {
            Initialize();
        }
        protected override void CreateFields()
        {
            base.CreateFields();

            // Controls without a ParVal tag are skipped. CreateFields expects IDs 4, 6 and 7 all
            // to be present, because the event hookups below dereference the fields they fill.
            foreach (Control cPar in editItems)
			{
                ParVal pv = cPar?.Tag as ParVal;
                if (pv == null)
                    continue;

                switch (pv.ID) 
                {
                    case 4: 
                        cmbValue = cPar as C1Combo;
                        break;

                    case 6:
                        cbRegSession = cPar as CheckBox;
                        break;

                    case 7:
                        cbCloseComputed = cPar as CheckBox;
                        break;
                }
            }
            
            cmbValue.TextChanged += CmbValue_TextChanged;
            cbRegSession.CheckedChanged += CbRegSession_CheckedChanged;

            UpdateCloseComputed();
        }

        private void CmbValue_TextChanged(object sender, EventArgs e)
        {
            UpdateCloseComputed();
        }

        private void CbRegSession_CheckedChanged(object sender, EventArgs e)
        {
            UpdateCloseComputed();
        }

        private void UpdateCloseComputed()
        {
            // The value is read from the combo's ParVal tag, not from its text. With a value of 7
            // the checkbox is shown, and it is enabled only while the session checkbox is checked;
            // for example, 7 with that box unchecked shows it greyed out. Any other value hides
            // it.
            int val = (cmbValue.Tag as ParVal).IntValue;

            if (val == 7)
            {
                cbCloseComputed.Visible = true;
                if (cbRegSession.Checked)
                    cbCloseComputed.Enabled = true;
                else
                    cbCloseComputed.Enabled = false;
            }
            else
                cbCloseComputed.Visible = false;
        }

        private void RBSymbolType_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void CMBIndex_SelectionChangeCommitted(object sender, EventArgs e)
        {
        }

        #region Component Designer generated code
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Editor_HorizLine
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Editor_HorizLine";
            this.Size = new System.Drawing.Size(255, 150);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
