/*
 * Fills a list with the connection's available tablespaces, selects the first, and keeps OK
 * enabled only while a row is selected; a double-click presses OK. OK closes the form through its
 * DialogResult unless okButton_Click resets it after an HBException.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;

namespace PELRILOR.Client.Forms
{
  /// <summary>
  /// Chooses the database (tablespace) to work with, among those that the signed-in user may
  /// use (GetAvailableTablespace). OK makes the choice the connection's work tablespace; when the
  /// server refuses, the dialog says why and stays open.
  /// </summary>
  internal sealed class SelectTablespace: Form
  {
    private readonly IHBConnection _hb_connect;
    private Label label1;
    private ListBox tablespaceListBox;
    private Button okButton;
    private Button cancelButton;

    public SelectTablespace(IHBConnection connection)
    {
      InitializeComponent();
      this._hb_connect=connection;
      foreach(String name in connection.GetAvailableTablespace()) this.tablespaceListBox.Items.Add(name);
      // Setting index 0 raises SelectedIndexChanged, which enables OK; an empty list selects
      // nothing, so OK stays disabled as InitializeComponent left it.
      if(this.tablespaceListBox.Items.Count>0) this.tablespaceListBox.SelectedIndex=0;
    }

    /// <summary>
    /// The chosen database, or null.
    /// </summary>
    public String Tablespace
    {
      get { return this.tablespaceListBox.SelectedItem as String; }
    }

    private void tablespaceListBox_SelectedIndexChanged(object sender,EventArgs e)
    {
      this.okButton.Enabled=this.tablespaceListBox.SelectedItem!=null;
    }

    private void tablespaceListBox_DoubleClick(object sender,EventArgs e)
    {
      // PerformClick sends a double-click down the same path as OK, including the DialogResult and
      // the error handling in okButton_Click.
      if(this.okButton.Enabled) this.okButton.PerformClick();
    }

    private void okButton_Click(object sender,EventArgs e)
    {
      try
      {
        // Tablespace is not null here, because OK is enabled only while an item is selected.
        this._hb_connect.SetWorkTablespace(this.Tablespace);
      }
      catch(HBException exc)
      {
        MessageBox.Show(this,exc.Message,Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Error);
        // Keeps the dialog open for another choice.
        this.DialogResult=DialogResult.None;
      }
    }

    private void InitializeComponent()
    {
      this.label1=new Label();
      this.tablespaceListBox=new ListBox();
      this.okButton=new Button();
      this.cancelButton=new Button();
      this.SuspendLayout();
      //
      // label1
      //
      this.label1.AutoSize=true;
      this.label1.Location=new Point(12,9);
      this.label1.Name="label1";
      this.label1.Text="Выберите базу данных:";
      //
      // tablespaceListBox
      //
      this.tablespaceListBox.Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
      this.tablespaceListBox.IntegralHeight=false;
      this.tablespaceListBox.Location=new Point(12,27);
      this.tablespaceListBox.Name="tablespaceListBox";
      this.tablespaceListBox.Size=new Size(268,120);
      this.tablespaceListBox.TabIndex=0;
      this.tablespaceListBox.SelectedIndexChanged+=new EventHandler(this.tablespaceListBox_SelectedIndexChanged);
      this.tablespaceListBox.DoubleClick+=new EventHandler(this.tablespaceListBox_DoubleClick);
      //
      // okButton
      //
      this.okButton.Anchor=AnchorStyles.Bottom|AnchorStyles.Right;
      this.okButton.DialogResult=DialogResult.OK;
      this.okButton.Enabled=false;
      this.okButton.Location=new Point(124,156);
      this.okButton.Name="okButton";
      this.okButton.Size=new Size(75,23);
      this.okButton.TabIndex=1;
      this.okButton.Text="ОК";
      this.okButton.UseVisualStyleBackColor=true;
      this.okButton.Click+=new EventHandler(this.okButton_Click);
      //
      // cancelButton
      //
      this.cancelButton.Anchor=AnchorStyles.Bottom|AnchorStyles.Right;
      this.cancelButton.DialogResult=DialogResult.Cancel;
      this.cancelButton.Location=new Point(205,156);
      this.cancelButton.Name="cancelButton";
      this.cancelButton.Size=new Size(75,23);
      this.cancelButton.TabIndex=2;
      this.cancelButton.Text="Отмена";
      this.cancelButton.UseVisualStyleBackColor=true;
      //
      // SelectTablespace
      //
      this.AcceptButton=this.okButton;
      this.AutoScaleDimensions=new SizeF(6F,13F);
      this.AutoScaleMode=AutoScaleMode.Font;
      this.CancelButton=this.cancelButton;
      this.ClientSize=new Size(292,191);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.tablespaceListBox);
      this.Controls.Add(this.label1);
      this.FormBorderStyle=FormBorderStyle.FixedDialog;
      this.Icon=Properties.Resources.HB;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="SelectTablespace";
      this.StartPosition=FormStartPosition.CenterScreen;
      this.Text="База данных";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
