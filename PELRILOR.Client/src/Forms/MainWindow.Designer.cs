namespace PELRILOR.Client.Forms
{
  partial class MainWindow
  {
    private System.ComponentModel.IContainer components=null;

    private void InitializeComponent()
    {
      this.components=new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources=new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
      this.menuStrip1=new System.Windows.Forms.MenuStrip();
      this.fileToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.changePasswordToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2=new System.Windows.Forms.ToolStripSeparator();
      this.exitToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.windowToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.nextWiToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.prevWindowToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1=new System.Windows.Forms.ToolStripSeparator();
      this.customizeToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.optionsToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.helpToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.checkUpdateToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator3=new System.Windows.Forms.ToolStripSeparator();
      this.about_MenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripPanel1=new System.Windows.Forms.ToolStripPanel();
      this.toolStrip1=new System.Windows.Forms.ToolStrip();
      this.toolStripButton_expenses=new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_profits=new System.Windows.Forms.ToolStripButton();
      this.currentyToolStripButton=new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_deposits=new System.Windows.Forms.ToolStripButton();
      this.liabilityToolStripButton=new System.Windows.Forms.ToolStripButton();
      this.toolStripButton_reports=new System.Windows.Forms.ToolStripButton();
      this._control_panel=new System.Windows.Forms.Panel();
      this.statusStrip1=new System.Windows.Forms.StatusStrip();
      this.currencyRemainderStatusLabel=new System.Windows.Forms.ToolStripStatusLabel();
      this.contextMenuStrip1=new System.Windows.Forms.ContextMenuStrip(this.components);
      this.singleCurrencyDynToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.allCurrencyDynToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
      this.menuStrip1.SuspendLayout();
      this.toolStripPanel1.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.statusStrip1.SuspendLayout();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      //
      // menuStrip1
      //
      this.menuStrip1.Dock=System.Windows.Forms.DockStyle.None;
      this.menuStrip1.GripStyle=System.Windows.Forms.ToolStripGripStyle.Visible;
      this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.fileToolStripMenuItem,
        this.windowToolStripMenuItem,
        this.customizeToolStripMenuItem,
        this.helpToolStripMenuItem});
      this.menuStrip1.Location=new System.Drawing.Point(0,0);
      this.menuStrip1.Name="menuStrip1";
      this.menuStrip1.Size=new System.Drawing.Size(708,24);
      this.menuStrip1.TabIndex=1;
      this.menuStrip1.Text="menuStrip1";
      //
      // fileToolStripMenuItem
      //
      this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.changePasswordToolStripMenuItem,
        this.toolStripSeparator2,
        this.exitToolStripMenuItem});
      this.fileToolStripMenuItem.MergeIndex=0;
      this.fileToolStripMenuItem.Name="fileToolStripMenuItem";
      this.fileToolStripMenuItem.Size=new System.Drawing.Size(48,20);
      this.fileToolStripMenuItem.Text="Файл";
      //
      // changePasswordToolStripMenuItem
      //
      this.changePasswordToolStripMenuItem.Name="changePasswordToolStripMenuItem";
      this.changePasswordToolStripMenuItem.Size=new System.Drawing.Size(171,22);
      this.changePasswordToolStripMenuItem.Text="Изменить пароль";
      this.changePasswordToolStripMenuItem.Click+=new System.EventHandler(this.changePasswordToolStripMenuItem_Click);
      //
      // toolStripSeparator2
      //
      this.toolStripSeparator2.Name="toolStripSeparator2";
      this.toolStripSeparator2.Size=new System.Drawing.Size(168,6);
      //
      // exitToolStripMenuItem
      //
      this.exitToolStripMenuItem.Name="exitToolStripMenuItem";
      this.exitToolStripMenuItem.Size=new System.Drawing.Size(171,22);
      this.exitToolStripMenuItem.Text="Выход";
      this.exitToolStripMenuItem.Click+=new System.EventHandler(this.exitToolStripMenuItem_Click);
      //
      // windowToolStripMenuItem
      //
      this.windowToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.nextWiToolStripMenuItem,
        this.prevWindowToolStripMenuItem,
        this.toolStripSeparator1});
      this.windowToolStripMenuItem.Name="windowToolStripMenuItem";
      this.windowToolStripMenuItem.Size=new System.Drawing.Size(48,20);
      this.windowToolStripMenuItem.Text="Окно";
      //
      // nextWiToolStripMenuItem
      //
      this.nextWiToolStripMenuItem.Name="nextWiToolStripMenuItem";
      this.nextWiToolStripMenuItem.ShortcutKeys=((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.Tab)));
      this.nextWiToolStripMenuItem.Size=new System.Drawing.Size(262,22);
      this.nextWiToolStripMenuItem.Text="Следующее окно";
      this.nextWiToolStripMenuItem.Click+=new System.EventHandler(this.nextWiToolStripMenuItem_Click);
      //
      // prevWindowToolStripMenuItem
      //
      this.prevWindowToolStripMenuItem.Name="prevWindowToolStripMenuItem";
      this.prevWindowToolStripMenuItem.ShortcutKeys=((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.Shift)|System.Windows.Forms.Keys.Tab)));
      this.prevWindowToolStripMenuItem.Size=new System.Drawing.Size(262,22);
      this.prevWindowToolStripMenuItem.Text="Предыдущее окно";
      this.prevWindowToolStripMenuItem.Click+=new System.EventHandler(this.prevWindowToolStripMenuItem_Click);
      //
      // toolStripSeparator1
      //
      this.toolStripSeparator1.Name="toolStripSeparator1";
      this.toolStripSeparator1.Size=new System.Drawing.Size(259,6);
      //
      // customizeToolStripMenuItem
      //
      this.customizeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.optionsToolStripMenuItem});
      this.customizeToolStripMenuItem.Name="customizeToolStripMenuItem";
      this.customizeToolStripMenuItem.Size=new System.Drawing.Size(79,20);
      this.customizeToolStripMenuItem.Text="Настройки";
      //
      // optionsToolStripMenuItem
      //
      this.optionsToolStripMenuItem.Name="optionsToolStripMenuItem";
      this.optionsToolStripMenuItem.Size=new System.Drawing.Size(111,22);
      this.optionsToolStripMenuItem.Text="Опции";
      this.optionsToolStripMenuItem.Click+=new System.EventHandler(this.optionsToolStripMenuItem_Click);
      //
      // helpToolStripMenuItem
      //
      this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.checkUpdateToolStripMenuItem,
        this.toolStripSeparator3,
        this.about_MenuItem});
      this.helpToolStripMenuItem.Name="helpToolStripMenuItem";
      this.helpToolStripMenuItem.Size=new System.Drawing.Size(65,20);
      this.helpToolStripMenuItem.Text="Справка";
      //
      // checkUpdateToolStripMenuItem
      //
      this.checkUpdateToolStripMenuItem.Name="checkUpdateToolStripMenuItem";
      this.checkUpdateToolStripMenuItem.Size=new System.Drawing.Size(204,22);
      this.checkUpdateToolStripMenuItem.Text="Проверить обновления";
      this.checkUpdateToolStripMenuItem.Click+=new System.EventHandler(this.checkUpdateToolStripMenuItem_Click);
      //
      // toolStripSeparator3
      //
      this.toolStripSeparator3.Name="toolStripSeparator3";
      this.toolStripSeparator3.Size=new System.Drawing.Size(201,6);
      //
      // about_MenuItem
      //
      this.about_MenuItem.Name="about_MenuItem";
      this.about_MenuItem.Size=new System.Drawing.Size(204,22);
      this.about_MenuItem.Text="О программе";
      this.about_MenuItem.Click+=new System.EventHandler(this.about_MenuItem_Click);
      //
      // toolStripPanel1
      //
      this.toolStripPanel1.Controls.Add(this.menuStrip1);
      this.toolStripPanel1.Controls.Add(this.toolStrip1);
      this.toolStripPanel1.Dock=System.Windows.Forms.DockStyle.Top;
      this.toolStripPanel1.Location=new System.Drawing.Point(0,0);
      this.toolStripPanel1.Name="toolStripPanel1";
      this.toolStripPanel1.Orientation=System.Windows.Forms.Orientation.Horizontal;
      this.toolStripPanel1.RowMargin=new System.Windows.Forms.Padding(3,0,0,0);
      this.toolStripPanel1.Size=new System.Drawing.Size(708,49);
      //
      // toolStrip1
      //
      this.toolStrip1.Dock=System.Windows.Forms.DockStyle.None;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.toolStripButton_expenses,
        this.toolStripButton_profits,
        this.currentyToolStripButton,
        this.toolStripButton_deposits,
        this.liabilityToolStripButton,
        this.toolStripButton_reports});
      this.toolStrip1.Location=new System.Drawing.Point(3,24);
      this.toolStrip1.Name="toolStrip1";
      this.toolStrip1.Size=new System.Drawing.Size(509,25);
      this.toolStrip1.TabIndex=2;
      //
      // toolStripButton_expenses
      //
      this.toolStripButton_expenses.Image=global::PELRILOR.Client.Properties.Resources.расходы;
      this.toolStripButton_expenses.ImageTransparentColor=System.Drawing.Color.Magenta;
      this.toolStripButton_expenses.Name="toolStripButton_expenses";
      this.toolStripButton_expenses.Size=new System.Drawing.Size(73,22);
      this.toolStripButton_expenses.Text="Расходы";
      this.toolStripButton_expenses.CheckedChanged+=new System.EventHandler(this.toolStripButton_CheckedChanged);
      this.toolStripButton_expenses.Click+=new System.EventHandler(this.toolStripButton_Click);
      //
      // toolStripButton_profits
      //
      this.toolStripButton_profits.Image=global::PELRILOR.Client.Properties.Resources.доходы;
      this.toolStripButton_profits.ImageTransparentColor=System.Drawing.Color.Magenta;
      this.toolStripButton_profits.Name="toolStripButton_profits";
      this.toolStripButton_profits.Size=new System.Drawing.Size(69,22);
      this.toolStripButton_profits.Text="Доходы";
      this.toolStripButton_profits.CheckedChanged+=new System.EventHandler(this.toolStripButton_CheckedChanged);
      this.toolStripButton_profits.Click+=new System.EventHandler(this.toolStripButton_Click);
      //
      // currentyToolStripButton
      //
      this.currentyToolStripButton.Image=global::PELRILOR.Client.Properties.Resources.Untitled_1;
      this.currentyToolStripButton.ImageTransparentColor=System.Drawing.Color.Magenta;
      this.currentyToolStripButton.Name="currentyToolStripButton";
      this.currentyToolStripButton.Size=new System.Drawing.Size(68,22);
      this.currentyToolStripButton.Text="Валюта";
      this.currentyToolStripButton.CheckedChanged+=new System.EventHandler(this.toolStripButton_CheckedChanged);
      this.currentyToolStripButton.Click+=new System.EventHandler(this.toolStripButton_Click);
      //
      // toolStripButton_deposits
      //
      this.toolStripButton_deposits.Image=global::PELRILOR.Client.Properties.Resources.сейф;
      this.toolStripButton_deposits.ImageTransparentColor=System.Drawing.Color.Magenta;
      this.toolStripButton_deposits.Name="toolStripButton_deposits";
      this.toolStripButton_deposits.Size=new System.Drawing.Size(81,22);
      this.toolStripButton_deposits.Text="Депозиты";
      this.toolStripButton_deposits.CheckedChanged+=new System.EventHandler(this.toolStripButton_CheckedChanged);
      this.toolStripButton_deposits.Click+=new System.EventHandler(this.toolStripButton_Click);
      //
      // liabilityToolStripButton
      //
      this.liabilityToolStripButton.Image=global::PELRILOR.Client.Properties.Resources.обязательства;
      this.liabilityToolStripButton.ImageTransparentColor=System.Drawing.Color.Magenta;
      this.liabilityToolStripButton.Name="liabilityToolStripButton";
      this.liabilityToolStripButton.Size=new System.Drawing.Size(107,22);
      this.liabilityToolStripButton.Text="Обязательства";
      this.liabilityToolStripButton.CheckedChanged+=new System.EventHandler(this.toolStripButton_CheckedChanged);
      this.liabilityToolStripButton.Click+=new System.EventHandler(this.toolStripButton_Click);
      //
      // toolStripButton_reports
      //
      this.toolStripButton_reports.Image=global::PELRILOR.Client.Properties.Resources.Book_StackOfReportsHS;
      this.toolStripButton_reports.ImageTransparentColor=System.Drawing.Color.Magenta;
      this.toolStripButton_reports.Name="toolStripButton_reports";
      this.toolStripButton_reports.Size=new System.Drawing.Size(68,22);
      this.toolStripButton_reports.Text="Отчеты";
      this.toolStripButton_reports.CheckedChanged+=new System.EventHandler(this.toolStripButton_CheckedChanged);
      this.toolStripButton_reports.Click+=new System.EventHandler(this.toolStripButton_Click);
      //
      // _control_panel
      //
      this._control_panel.Dock=System.Windows.Forms.DockStyle.Fill;
      this._control_panel.Location=new System.Drawing.Point(0,49);
      this._control_panel.Name="_control_panel";
      this._control_panel.Size=new System.Drawing.Size(708,313);
      this._control_panel.TabIndex=1;
      this._control_panel.ControlAdded+=new System.Windows.Forms.ControlEventHandler(this.controlPanel_ControlAdded);
      this._control_panel.ControlRemoved+=new System.Windows.Forms.ControlEventHandler(this.controlPanel_ControlRemoved);
      //
      // statusStrip1
      //
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.currencyRemainderStatusLabel});
      this.statusStrip1.Location=new System.Drawing.Point(0,362);
      this.statusStrip1.Name="statusStrip1";
      this.statusStrip1.ShowItemToolTips=true;
      this.statusStrip1.Size=new System.Drawing.Size(708,22);
      this.statusStrip1.TabIndex=3;
      this.statusStrip1.Text="statusStrip1";
      //
      // currencyRemainderStatusLabel
      //
      this.currencyRemainderStatusLabel.DisplayStyle=System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.currencyRemainderStatusLabel.Name="currencyRemainderStatusLabel";
      this.currencyRemainderStatusLabel.Size=new System.Drawing.Size(693,17);
      this.currencyRemainderStatusLabel.Spring=true;
      this.currencyRemainderStatusLabel.Text="toolStripS";
      this.currencyRemainderStatusLabel.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
      //
      // contextMenuStrip1
      //
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.singleCurrencyDynToolStripMenuItem,
        this.allCurrencyDynToolStripMenuItem});
      this.contextMenuStrip1.Name="contextMenuStrip1";
      this.contextMenuStrip1.Size=new System.Drawing.Size(277,48);
      //
      // singleCurrencyDynToolStripMenuItem
      //
      this.singleCurrencyDynToolStripMenuItem.Name="singleCurrencyDynToolStripMenuItem";
      this.singleCurrencyDynToolStripMenuItem.Size=new System.Drawing.Size(276,22);
      this.singleCurrencyDynToolStripMenuItem.Text="Динамика курса выбранной валюты";
      this.singleCurrencyDynToolStripMenuItem.Click+=new System.EventHandler(this.singleCurrencyDynToolStripMenuItem_Click);
      //
      // allCurrencyDynToolStripMenuItem
      //
      this.allCurrencyDynToolStripMenuItem.Name="allCurrencyDynToolStripMenuItem";
      this.allCurrencyDynToolStripMenuItem.Size=new System.Drawing.Size(276,22);
      this.allCurrencyDynToolStripMenuItem.Text="Динамика курсов валют";
      this.allCurrencyDynToolStripMenuItem.Click+=new System.EventHandler(this.allCurrencyDynToolStripMenuItem_Click);
      //
      // MainWindow
      //
      this.AutoScaleDimensions=new System.Drawing.SizeF(6F,13F);
      this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize=new System.Drawing.Size(708,384);
      this.Controls.Add(this._control_panel);
      this.Controls.Add(this.statusStrip1);
      this.Controls.Add(this.toolStripPanel1);
      this.Icon=((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MainMenuStrip=this.menuStrip1;
      this.Name="MainWindow";
      this.StartPosition=System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text="HB 2.0 - VELVAVEL SOFTWARE";
      this.FormClosing+=new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.toolStripPanel1.ResumeLayout(false);
      this.toolStripPanel1.PerformLayout();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.MenuStrip menuStrip1;
    private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem about_MenuItem;
    private System.Windows.Forms.ToolStripPanel toolStripPanel1;
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripButton toolStripButton_expenses;
    private System.Windows.Forms.ToolStripButton toolStripButton_profits;
    private System.Windows.Forms.Panel _control_panel;
    private System.Windows.Forms.StatusStrip statusStrip1;
    private System.Windows.Forms.ToolStripButton toolStripButton_reports;
    private System.Windows.Forms.ToolStripButton toolStripButton_deposits;
    private System.Windows.Forms.ToolStripButton currentyToolStripButton;
    private System.Windows.Forms.ToolStripStatusLabel currencyRemainderStatusLabel;
    private System.Windows.Forms.ToolStripMenuItem windowToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem nextWiToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem prevWindowToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripMenuItem changePasswordToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripMenuItem customizeToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem checkUpdateToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
    private System.Windows.Forms.ToolStripMenuItem singleCurrencyDynToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem allCurrencyDynToolStripMenuItem;
    private System.Windows.Forms.ToolStripButton liabilityToolStripButton;
  }
}
