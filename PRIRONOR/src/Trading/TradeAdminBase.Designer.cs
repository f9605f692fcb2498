namespace PRIRONOR.Trading
{
    partial class TradeAdminBase
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TradeAdminBase));
            this.ribTabMain = new C1.Win.C1Ribbon.RibbonTab();
            this.ribGroupMain = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribCmbAccounts = new C1.Win.C1Ribbon.RibbonMenu();
            this.ribBTAutoStart = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribGroupAdmin = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribBTAccounts = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBTPositions = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBTOrders = new C1.Win.C1Ribbon.RibbonButton();
            this.ribGroupDisplay = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribBtFontGrow = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtFontShrink = new C1.Win.C1Ribbon.RibbonButton();
            this.ribbonSeparator1 = new C1.Win.C1Ribbon.RibbonSeparator();
            this.ribColors = new C1.Win.C1Ribbon.RibbonMenu();
            this.QuoteGrid = new AdminBaseQuoteGridUC();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
            this.SuspendLayout();
            // 
            // Ribbon
            // 
            this.Ribbon.Size = new System.Drawing.Size(465, 156);
            this.Ribbon.Tabs.Add(this.ribTabMain);
            this.ThemeController.SetTheme(this.Ribbon, "(default)");
            // 
            // ribTabMain
            // 
            this.ribTabMain.Groups.Add(this.ribGroupMain);
            this.ribTabMain.Groups.Add(this.ribGroupAdmin);
            this.ribTabMain.Groups.Add(this.ribGroupDisplay);
            this.ribTabMain.Name = "ribTabMain";
            this.ribTabMain.Text = "Main";
            // 
            // ribGroupMain
            // 
            this.ribGroupMain.Items.Add(this.ribCmbAccounts);
            this.ribGroupMain.Items.Add(this.ribBTAutoStart);
            this.ribGroupMain.Name = "ribGroupMain";
            // 
            // ribCmbAccounts
            // 
            this.ribCmbAccounts.Name = "ribCmbAccounts";
            this.ribCmbAccounts.Text = "Accounts";
            this.ribCmbAccounts.DropDown += new System.EventHandler(this.ribCmbAccounts_DropDown);
            // 
            // ribBTAutoStart
            // 
            this.ribBTAutoStart.Name = "ribBTAutoStart";
            this.ribBTAutoStart.SmallImage = PRIRONOR.Properties.Resources.StartSmall;
            this.ribBTAutoStart.Text = "Auto Start";
            this.ribBTAutoStart.Click += new System.EventHandler(this.ribBTAutoStart_Click);
            // 
            // ribGroupAdmin
            // 
            this.ribGroupAdmin.Items.Add(this.ribBTAccounts);
            this.ribGroupAdmin.Items.Add(this.ribBTPositions);
            this.ribGroupAdmin.Items.Add(this.ribBTOrders);
            this.ribGroupAdmin.Name = "ribGroupAdmin";
            this.ribGroupAdmin.Text = "Admin";
            // 
            // ribBTAccounts
            // 
            this.ribBTAccounts.Name = "ribBTAccounts";
            this.ribBTAccounts.SmallImage = PRIRONOR.Properties.Resources.PanelsSmall;
            this.ribBTAccounts.Text = "Accounts";
            this.ribBTAccounts.Click += new System.EventHandler(this.ribBTAccounts_Click);
            // 
            // ribBTPositions
            // 
            this.ribBTPositions.Name = "ribBTPositions";
            this.ribBTPositions.SmallImage = PRIRONOR.Properties.Resources.PanelsSmall;
            this.ribBTPositions.Text = "Positions";
            this.ribBTPositions.Click += new System.EventHandler(this.ribBTPositions_Click);
            // 
            // ribBTOrders
            // 
            this.ribBTOrders.Name = "ribBTOrders";
            this.ribBTOrders.SmallImage = PRIRONOR.Properties.Resources.PanelsSmall;
            this.ribBTOrders.Text = "Orders";
            this.ribBTOrders.Click += new System.EventHandler(this.ribBTOrders_Click);
            // 
            // ribGroupDisplay
            // 
            this.ribGroupDisplay.HasLauncherButton = true;
            this.ribGroupDisplay.Items.Add(this.ribBtFontGrow);
            this.ribGroupDisplay.Items.Add(this.ribBtFontShrink);
            this.ribGroupDisplay.Items.Add(this.ribbonSeparator1);
            this.ribGroupDisplay.Items.Add(this.ribColors);
            this.ribGroupDisplay.Name = "ribGroupDisplay";
            this.ribGroupDisplay.Text = "Display";
            this.ribGroupDisplay.DialogLauncherClick += new System.EventHandler(this.ribGroupDisplay_DialogLauncherClick);
            // 
            // ribBtFontGrow
            // 
            this.ribBtFontGrow.KeyTip = "+";
            this.ribBtFontGrow.Name = "ribBtFontGrow";
            this.ribBtFontGrow.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Add;
            this.ribBtFontGrow.SmallImage = PRIRONOR.Properties.Resources.FontSizeIncrease;
            this.ribBtFontGrow.ToolTip = resources.GetString("ribBtFontGrow.ToolTip");
            this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
            // 
            // ribBtFontShrink
            // 
            this.ribBtFontShrink.KeyTip = "-";
            this.ribBtFontShrink.Name = "ribBtFontShrink";
            this.ribBtFontShrink.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Subtract;
            this.ribBtFontShrink.SmallImage = PRIRONOR.Properties.Resources.FontSizeDecrease;
            this.ribBtFontShrink.ToolTip = resources.GetString("ribBtFontShrink.ToolTip");
            this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
            // 
            // ribbonSeparator1
            // 
            this.ribbonSeparator1.CanBeAddedToQat = false;
            this.ribbonSeparator1.Name = "ribbonSeparator1";
            // 
            // ribColors
            // 
            this.ribColors.LargeImage = PRIRONOR.Properties.Resources.ColorsLarge;
            this.ribColors.MaxDropDownItems = 17;
            this.ribColors.Name = "ribColors";
            this.ribColors.SmallImage = PRIRONOR.Properties.Resources.ColorsSmall;
            this.ribColors.Text = "Color Sets";
            // 
            // QuoteGrid
            // 
            this.QuoteGrid.AllowNonPortEdit = false;
            this.QuoteGrid.AllowSorting = true;
            this.QuoteGrid.colDefSort = null;
            this.QuoteGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.QuoteGrid.Location = new System.Drawing.Point(0, 156);
            this.QuoteGrid.Name = "QuoteGrid";
            this.QuoteGrid.Size = new System.Drawing.Size(465, 457);
            this.QuoteGrid.TabIndex = 1;
            this.ThemeController.SetTheme(this.QuoteGrid, "(default)");
            this.QuoteGrid.TileBackgroundBasedOnChange = false;
            this.QuoteGrid.UsePortfolios = false;
            // 
            // TradeAdminBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(465, 613);
            this.Controls.Add(this.QuoteGrid);
            this.Name = "TradeAdminBase";
            this.Text = "MTContentBase";
            this.ThemeController.SetTheme(this, "(default)");
            this.Controls.SetChildIndex(this.Ribbon, 0);
            this.Controls.SetChildIndex(this.QuoteGrid, 0);
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
