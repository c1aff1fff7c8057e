/*
 * Runs as a modal dialog: each edit of the text rebuilds the list and _found together, OK is
 * enabled only while a name is selected, and after OK the caller reads ExpenseNameId and
 * ExpenseTypeId.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELRILOR.Client.Data;

namespace PELRILOR.Client.Controls.Inside
{
   /// <summary>
   /// Finds an expense type by an expense name: it lists the names that contain the typed text,
   /// each with its type ("name (type)"), and on OK gives the chosen name's ExpenseNameId and its
   /// type's ExpenseTypeId.
   /// </summary>
   internal sealed class FindExpensesType : Form
   {
      private readonly HbDataSet _data;
      /// <summary>
      /// Rows behind the list items, in the same order, so a list index is also an index here;
      /// Selected relies on this.
      /// </summary>
      private readonly List<HbDataSet.Expenses_namesRow> _found = new List<HbDataSet.Expenses_namesRow>();
      private Label label1;
      private TextBox findTextBox;
      private ListBox namesListBox;
      private Button ok_button;
      private Button cancel_button;

      public FindExpensesType(HbDataSet data)
      {
         InitializeComponent();
         _data = data;
         FillNames();
      }

      public string ExpenseTypeId
      {
         get { return Selected == null ? null : Selected.type_id; }
      }

      public string ExpenseNameId
      {
         get { return Selected == null ? null : Selected.name_id; }
      }

      public string FindText
      {
         get { return findTextBox.Text; }
         set { findTextBox.Text = value; }
      }

      private HbDataSet.Expenses_namesRow Selected
      {
         get { return namesListBox.SelectedIndex < 0 ? null : _found[namesListBox.SelectedIndex]; }
      }

      // Заполняет список наименований, содержащих введенный текст
      private void FillNames()
      {
         string text = findTextBox.Text.Trim();
         _found.Clear();
         namesListBox.BeginUpdate();
         namesListBox.Items.Clear();
         foreach (HbDataSet.Expenses_namesRow row in _data.Expenses_names.Rows)
         {
            // Deleted rows are skipped before their fields are read, and names without a type row
            // are left out because the item text needs the type's describe.
            if (row.RowState == System.Data.DataRowState.Deleted || row.Expenses_typesRow == null)
               continue;
            // A blank filter gives IndexOf 0 for every name, so all names are listed; case is
            // ignored under the current culture.
            if (row.describe.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) < 0)
               continue;
            _found.Add(row);
            namesListBox.Items.Add(string.Format("{0} ({1})", row.describe, row.Expenses_typesRow.describe));
         }
         // The first match is selected so OK works without a click.
         if (namesListBox.Items.Count > 0)
            namesListBox.SelectedIndex = 0;
         namesListBox.EndUpdate();
         // Called directly so OK always follows the final selection, whatever events the list
         // raised while refilling.
         namesListBox_SelectedIndexChanged(this, EventArgs.Empty);
      }

      private void findTextBox_TextChanged(object sender, EventArgs e)
      {
         FillNames();
      }

      private void namesListBox_SelectedIndexChanged(object sender, EventArgs e)
      {
         ok_button.Enabled = Selected != null;
      }

      private void namesListBox_DoubleClick(object sender, EventArgs e)
      {
         // PerformClick closes the dialog with DialogResult.OK, as OK would.
         if (ok_button.Enabled) ok_button.PerformClick();
      }

      private void InitializeComponent()
      {
         this.label1 = new Label();
         this.findTextBox = new TextBox();
         this.namesListBox = new ListBox();
         this.ok_button = new Button();
         this.cancel_button = new Button();
         this.SuspendLayout();
         // 
         // label1
         // 
         this.label1.AutoSize = true;
         this.label1.Location = new Point(12, 15);
         this.label1.Name = "label1";
         this.label1.Text = "Наименование";
         // 
         // findTextBox
         // 
         this.findTextBox.Location = new Point(100, 12);
         this.findTextBox.Name = "findTextBox";
         this.findTextBox.Size = new Size(180, 20);
         this.findTextBox.TabIndex = 0;
         this.findTextBox.TextChanged += new EventHandler(this.findTextBox_TextChanged);
         // 
         // namesListBox
         // 
         this.namesListBox.IntegralHeight = false;
         this.namesListBox.Location = new Point(12, 40);
         this.namesListBox.Name = "namesListBox";
         this.namesListBox.Size = new Size(268, 140);
         this.namesListBox.TabIndex = 1;
         this.namesListBox.SelectedIndexChanged += new EventHandler(this.namesListBox_SelectedIndexChanged);
         this.namesListBox.DoubleClick += new EventHandler(this.namesListBox_DoubleClick);
         // 
         // ok_button
         // 
         this.ok_button.DialogResult = DialogResult.OK;
         this.ok_button.Enabled = false;
         this.ok_button.Location = new Point(124, 190);
         this.ok_button.Name = "ok_button";
         this.ok_button.Size = new Size(75, 23);
         this.ok_button.TabIndex = 2;
         this.ok_button.Text = "ОК";
         this.ok_button.UseVisualStyleBackColor = true;
         // 
         // cancel_button
         // 
         this.cancel_button.DialogResult = DialogResult.Cancel;
         this.cancel_button.Location = new Point(205, 190);
         this.cancel_button.Name = "cancel_button";
         this.cancel_button.Size = new Size(75, 23);
         this.cancel_button.TabIndex = 3;
         this.cancel_button.Text = "Отмена";
         this.cancel_button.UseVisualStyleBackColor = true;
         // 
         // FindExpensesType
         // 
         this.AcceptButton = this.ok_button;
         this.AutoScaleDimensions = new SizeF(6F, 13F);
         this.AutoScaleMode = AutoScaleMode.Font;
         this.CancelButton = this.cancel_button;
         this.ClientSize = new Size(292, 225);
         this.Controls.Add(this.cancel_button);
         this.Controls.Add(this.ok_button);
         this.Controls.Add(this.namesListBox);
         this.Controls.Add(this.findTextBox);
         this.Controls.Add(this.label1);
         this.FormBorderStyle = FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "FindExpensesType";
         this.ShowInTaskbar = false;
         this.StartPosition = FormStartPosition.CenterParent;
         this.Text = "Найти вид расходов";
         this.ResumeLayout(false);
         this.PerformLayout();
      }
   }
}
