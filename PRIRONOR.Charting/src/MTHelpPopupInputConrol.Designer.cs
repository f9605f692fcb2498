namespace PRIRONOR.Charting {
    partial class MTHelpPopupInputConrol {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MTHelpPopupInputConrol_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picHelp_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picHelp_MouseUp);
            this.MouseEnter += new System.EventHandler(this.picHelp_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.picHelp_MouseLeave);
        }
    }
}
