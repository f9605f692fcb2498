/*
 * Edits a volume-increase alert through three numeric fields: the percent rise of one-minute
 * volume, the averaging window in minutes, and a minimum one-minute volume. LoadValues fills the
 * fields from an alert once the base class accepts it, and shows defaults in place of stored
 * zeros. IsDirty compares the fields with CurrentAlert, and Apply writes them back. Both act only
 * when CurrentAlert is an MTAlertVolumeInc. The window is stored in ticks and shown in minutes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    /// <summary>
    /// Edit UI for VolumeInc (AlertType=VolumeInc in MTAlertVolumeInc).
    /// </summary>
    public class AlertEditVolumeInc : AlertEditBase
    {
        /// <summary>
        /// Returned by GetUIAlertType, so Apply stamps every edited alert as VolumeInc and IsDirty
        /// compares against this type.
        /// </summary>
        MTAlertType alertType = MTAlertType.VolumeInc;

        public AlertEditVolumeInc()
        {
            InitializeComponent();

            // Limit spin to only the given values and set options...
            numVolume.SetCustomIncrements(MTSettings.DEFAULT_NONTRADE_PRICE_Spins);
            numVolume.MinSpinIncrement = numVolume.GetIncrement(.0000001m);
            // The floor follows the smallest spin step and replaces the minimum of 1 set in
            // InitializeComponent.
            numVolume.MinValue = numVolume.MinSpinIncrement;

            numVolume.CustomFormat = MTSettings.Dec2Format;
            numMinVol.CustomFormat = "#,###,###,###,##0.########";
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.numVolume = new MTNumericEdit();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.numMin = new MTNumericEdit();
            this.label6 = new System.Windows.Forms.Label();
            this.numMinVol = new MTNumericEdit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numVolume)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMinVol)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(254, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Alert when volume for last 1 min increases more than";
            // 
            // numVolume
            // 
            this.numVolume.AllowNull = false;
            this.numVolume.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numVolume.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numVolume.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numVolume.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numVolume.DelayInitialEdit = false;
            this.numVolume.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numVolume.FormatType = C1.Win.C1Input.FormatTypeEnum.NumericSpin;
            this.numVolume.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numVolume.Location = new System.Drawing.Point(254, 3);
            this.numVolume.MaxValue = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.numVolume.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numVolume.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numVolume.Name = "numVolume";
            this.numVolume.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.ValuePresent;
            this.numVolume.Size = new System.Drawing.Size(78, 21);
            this.numVolume.TabIndex = 1;
            this.numVolume.Tag = null;
            this.numVolume.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numVolume.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.DropDown;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(334, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(15, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "%";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(86, 34);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(169, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "compared to average over the last";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(336, 34);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(23, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "min";
            // 
            // numMin
            // 
            this.numMin.AllowNull = false;
            this.numMin.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.numMin.BorderColor = System.Drawing.SystemColors.WindowFrame;
            this.numMin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMin.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMin.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMin.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMin.DelayInitialEdit = false;
            this.numMin.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numMin.FormatType = C1.Win.C1Input.FormatTypeEnum.NumericSpin;
            this.numMin.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMin.Location = new System.Drawing.Point(254, 30);
            this.numMin.MaxLength = 3;
            this.numMin.MaxValue = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numMin.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMin.MinValue = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numMin.Name = "numMin";
            this.numMin.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.ValuePresent;
            this.numMin.Size = new System.Drawing.Size(78, 21);
            this.numMin.TabIndex = 8;
            this.numMin.Tag = null;
            this.numMin.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMin.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.DropDown;
            this.numMin.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(130, 61);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(124, 13);
            this.label6.TabIndex = 9;
            this.label6.Text = "minimum 1 min volume of";
            // 
            // numMinVol
            // 
            this.numMinVol.AllowNull = false;
            this.numMinVol.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numMinVol.Calculator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(239)))), ((int)(((byte)(255)))));
            this.numMinVol.Calculator.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMinVol.Calculator.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMinVol.DelayInitialEdit = false;
            this.numMinVol.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numMinVol.FormatType = C1.Win.C1Input.FormatTypeEnum.NumericSpin;
            this.numMinVol.ImagePadding = new System.Windows.Forms.Padding(0);
            this.numMinVol.Location = new System.Drawing.Point(254, 57);
            this.numMinVol.MaxValue = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
            this.numMinVol.MinSpinIncrement = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMinVol.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMinVol.Name = "numMinVol";
            this.numMinVol.PostValidation.Validation = C1.Win.C1Input.PostValidationTypeEnum.ValuePresent;
            this.numMinVol.Size = new System.Drawing.Size(78, 21);
            this.numMinVol.TabIndex = 11;
            this.numMinVol.Tag = null;
            this.numMinVol.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numMinVol.VisibleButtons = C1.Win.C1Input.DropDownControlButtonFlags.DropDown;
            this.numMinVol.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            this.numMinVol.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Blue;
            // 
            // AlertEditVolumeInc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(435, 300);
            this.Controls.Add(this.numMinVol);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.numMin);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numVolume);
            this.Controls.Add(this.label1);
            this.Name = "AlertEditVolumeInc";
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numVolume)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMinVol)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Load current alert values into the UI controls.
        /// </summary>
        /// <param name="baseAlert">The alert the UI is about to show.</param>
        /// <param name="typeUpdate">If this alert UI is being updated from an alert type change</param>
        /// <returns>True if contents are valid.</returns>
        public override bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
        {
            // Subclass fields are filled only when the base accepts the alert, and the base result
            // is returned unchanged.
            bool valid = base.LoadValues(baseAlert, typeUpdate);
            if (valid)
            {
                decimal val = 0;
                {
                    val = (decimal)baseAlert.MainPrice;
                    // A stored zero is shown as 5.
                    numVolume.Value = val == decimal.Zero ? 5 : val;
                }
                {
                    val = (decimal)(baseAlert.MainDuration / TimeSpan.TicksPerMinute);
                    // A zero becomes 1, then Math.Max lifts anything below the control's minimum,
                    // which is 3 from the designer. So 0 or 2 minutes both display as 3.
                    numMin.Value = Math.Max(numMin.MinValue, (val == decimal.Zero ? decimal.One : val));
                }

                MTAlertVolumeInc mine = baseAlert as MTAlertVolumeInc;
                // A failed cast (an alert of another class) and a zero MinVolume both show the
                // 1000 default.
                double valInc = mine?.MinVolume ?? 0;
                numMinVol.Value = valInc == 0 ? 1000 : valInc;

            }
            return valid;
        }

        /// <summary>
        /// Detect change from UI if alert values have changed to reload & reorder alerts.
        /// </summary>
        public override bool IsDirty { get {
            bool dirty = base.IsDirty;
            if (!dirty)
            {
                MTAlertVolumeInc retObj = CurrentAlert as MTAlertVolumeInc;
                if (retObj != null)
                {
                    // Checks stop at the first difference, and the alert type is compared only
                    // when every field value matches.
                    if (retObj.MainValue != NumValueChanged(numVolume, retObj.MainValue)){ dirty = true; }
                    else if (retObj.MinVolume != NumValueChanged(numMinVol, retObj.MinVolume)) { dirty = true; }
                    else if (retObj.MainDuration / TimeSpan.TicksPerMinute != Convert.ToInt32(numMin.Value)) { dirty = true; }
                    else if (retObj.MainDuration / TimeSpan.TicksPerMinute != Convert.ToInt32(numMin.Value)) { dirty = true; }    
                    else
                    {
                        MTAlertType mya = GetUIAlertType();
                        dirty = (mya != retObj.AlertType);
                    }
                }
            }
            return dirty; 
        } }

        /// <summary>
        /// Save the UI values to the current alert.  
        /// </summary>
        public override bool Apply()
        {
            // The alert is written only if the base apply succeeds.
            bool valid = base.Apply();
            if (valid)
            {
                MTAlertVolumeInc mine = CurrentAlert as MTAlertVolumeInc;
                if (mine != null)
                {
                    mine.MainValue = NumValueChanged(numVolume, mine.MainValue);
                    // Minutes go back to ticks: 5 minutes becomes 5 × 600,000,000 = 3,000,000,000
                    // ticks, the reverse of the division in LoadValues.
                    mine.MainDuration = Convert.ToInt32(numMin.Value) * TimeSpan.TicksPerMinute;
                    mine.AlertType = GetUIAlertType();
                    mine.MinVolume = NumValueChanged(numMinVol, mine.MinVolume);
                }
            }
            return valid;
        }

        /// <summary>
        /// Get handler type to use for this edit UI.
        /// </summary>
        protected override MTAlertType GetUIAlertType()
        {
            return alertType;
        }

        private Label label1;
        private MTNumericEdit numVolume;
        private Label label3;
        private Label label4;
        private Label label5;
        private MTNumericEdit numMin;
        private Label label6;
        private MTNumericEdit numMinVol;
    }
}
