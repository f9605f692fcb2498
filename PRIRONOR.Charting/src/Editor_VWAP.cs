/*
 * Parameter editor that finds the period combo (ParVal ID 1) and the date editor (ID 3) among the
 * controls built by the base class. It shows the date editor and its label only while the combo's
 * value is 7. The check runs once after the controls are found and again on every text change of
 * the combo.
 */
using PRIRONOR.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1List;
using C1.Win.C1Input;

namespace PRIRONOR.Charting
{
    public class Editor_VWAP : IndEditor
    {
        C1Combo cmbPeriod = null;
        C1DateEdit txtDateEdit = null; 
        Control labDateEdit = null;

        public Editor_VWAP()
        {
            Initialize();
        }
        protected override void CreateFields()
        {
            base.CreateFields();

            // An index loop is used because the label for a control sits at the same index in
            // editLabels as the control does in editItems.
            for (int i = 0; i < editItems.Length; i++)
            {
                Control cPar = editItems[i];

                ParVal pv = cPar?.Tag as ParVal;
                if (pv == null)
                    continue;

                switch (pv.ID)
                {
                    case 1:
                        cmbPeriod = cPar as C1Combo;
                        break;

                    case 3:
                        txtDateEdit = cPar as C1DateEdit;
                        labDateEdit = editLabels[i];
                        break;
                }
            }

            cmbPeriod.TextChanged += CmbPeriod_TextChanged;

            UpdatePeriodChanged();
        }

        private void CmbPeriod_TextChanged(object sender, EventArgs e)
        {
            UpdatePeriodChanged();
        }

        void UpdatePeriodChanged()
        {
            // The value comes from the combo's ParVal tag, not its text, and the label and the
            // editor are toggled together.
            int val = (cmbPeriod.Tag as ParVal).IntValue;

            if (val == 7)
            {
                labDateEdit.Visible = true;
                txtDateEdit.Visible = true;
            }
            else
            {
                labDateEdit.Visible = false;
                txtDateEdit.Visible = false;
            }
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
