namespace PRIRONOR.Charting {
    partial class MTHelpPopup {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.picHelp = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picHelp)).BeginInit();
            this.SuspendLayout();
            // 
            // picHelp
            // 
            this.picHelp.Image = global::PRIRONOR.Charting.Properties.Resources.Help16trans;
            this.picHelp.Location = new System.Drawing.Point(0, 0);
            this.picHelp.Name = "picHelp";
            this.picHelp.Size = new System.Drawing.Size(17, 17);
            this.picHelp.TabIndex = 9;
            this.picHelp.TabStop = false;
            this.picHelp.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picHelp_MouseDown);
            this.picHelp.MouseEnter += new System.EventHandler(this.picHelp_MouseEnter);
            this.picHelp.MouseLeave += new System.EventHandler(this.picHelp_MouseLeave);
            this.picHelp.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picHelp_MouseUp);
            // 
            // MTHelpPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picHelp);
            this.Name = "MTHelpPopup";
            this.Size = new System.Drawing.Size(16, 16);
            ((System.ComponentModel.ISupportInitialize)(this.picHelp)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox picHelp;
    }
}
