using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using C1.Win.C1Input;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    public class Editor_VbP : IndEditor
    {
        private RadioButton RBNumBars   = null;
        private RadioButton RBIncrement = null;
        private C1NumericEdit txtNumBars   = null;
        private C1NumericEdit txtIncrement = null;
        private IndParamDef paramNumBars   = null;
        private IndParamDef paramsIncrement = null;
        private System.ComponentModel.IContainer components = null;

        public Editor_VbP()
        {
            Initialize();
        }

        protected override void CustCreateControls()
        {
            Array.Resize(ref editLabels, editLabels.Length + 2);
            Array.Resize(ref editItems, editItems.Length + 2);

            this.paramNumBars = base.Params[1];
            this.paramsIncrement = base.Params[2];
            var paramRBLocation = base.Params[9];

            editExcludeParams.Add(this.paramNumBars);
            editExcludeParams.Add(this.paramsIncrement);
            editExcludeParams.Add(paramRBLocation);

            this.RBNumBars = MakeRadioButton(this.paramNumBars, this.ParamValues[9], 1);
            this.RBNumBars.Text = this.paramNumBars.Label;

            this.RBIncrement = MakeRadioButton(this.paramNumBars, this.ParamValues[9], 0);
            this.RBIncrement.Text = this.paramsIncrement.Label;

            var p = this.paramNumBars;
            var c = MakeIntegerSpinControl(p, this.ParamValues[p.ID]);
            c.Size = new System.Drawing.Size(c.MeasureString(p.MinControlWidth, c.Width), editControlHeight);
            this.txtNumBars = c;
            this.txtNumBars.PostValidating += new PostValidationEventHandler(this.ParamValue_PostValidating);
            this.txtNumBars.ValueChanged += new EventHandler(this.ParamValue_ValueChanged);

            p = this.paramsIncrement;
            c = MakeFloatSpinControl(p, this.ParamValues[p.ID], "#,##0.########");
            c.Size = new System.Drawing.Size(c.MeasureString(p.MinControlWidth, c.Width), editControlHeight);
            this.txtIncrement = c;
            this.txtIncrement.PostValidating += new PostValidationEventHandler(this.ParamValue_PostValidating);
            this.txtIncrement.ValueChanged += new EventHandler(this.ParamValue_ValueChanged);

            this.RBNumBars.CheckedChanged  += new EventHandler(this.RBParamType_CheckedChanged);
            this.RBIncrement.CheckedChanged += new EventHandler(this.RBParamType_CheckedChanged);

            this.RBNumBars.Click   += new EventHandler(this.RBParamType_Click);
            this.RBIncrement.Click += new EventHandler(this.RBParamType_Click);

            editItems[editItemCount++] = this.RBNumBars;
            editItems[editItemCount++] = this.RBIncrement;
            editItems[editItemCount++] = this.txtNumBars;
            editItems[editItemCount++] = this.txtIncrement;
        }

        private void RBParamType_CheckedChanged(object sender, EventArgs e)
        {
            bool isRangeMultiplier = RBIncrement.Checked;
        }

        private void RBParamType_Click(object sender, EventArgs e)
        {
            if (sender == RBNumBars)
            {
                txtNumBars.Select();
            }
            else
            {
                txtIncrement.Select();
            }
        }

        private void ParamValue_PostValidating(object sender, PostValidationEventArgs e)
        {
            if (sender == txtNumBars)
            {
                if (!RBNumBars.Checked) RBNumBars.Checked = true;
            }
            else
            {
                if (!RBIncrement.Checked) RBIncrement.Checked = true;
            }
        }
        
        private void ParamValue_ValueChanged(object sender, EventArgs e)
        {
            if (sender == txtNumBars)
            {
                if (!RBNumBars.Checked) RBNumBars.Checked = true;
            }
            else
            {
                if (!RBIncrement.Checked) RBIncrement.Checked = true;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (DesignTimeHelper.IsInDesignMode) return;
            if (RBNumBars.Checked) 
            {  
                txtNumBars.Select();                    
            }
            else 
            {   
                txtIncrement.Select();
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Editor_VbP";
            this.Size = new System.Drawing.Size(255, 150);
            this.ResumeLayout(false);
        }
    }
}
