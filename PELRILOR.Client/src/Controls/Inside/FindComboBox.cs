using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELRILOR.Client.Controls.Inside
{
   /// <summary>
   /// A small non-modal search window over a combo box's items, opened under the combo box with
   /// the key that the user typed there. It lists the items whose text contains what is typed
   /// (case-insensitively, those that start with it first); Enter or a double click selects the
   /// item in the combo box and closes the window, Escape or leaving it closes it. A control key
   /// (Enter, Escape, Backspace) opens nothing.
   /// </summary>
   internal sealed class FindComboBox : Form
   {
      private readonly ComboBox _combo;
      private readonly bool _ignored;
      private TextBox findTextBox;
      private ListBox itemsListBox;

      public FindComboBox(ComboBox comboBox, char key)
      {
         InitializeComponent();
         _combo = comboBox;
         _ignored = char.IsControl(key) || !comboBox.Enabled;
         findTextBox.Text = _ignored ? string.Empty : key.ToString();
         findTextBox.SelectionStart = findTextBox.Text.Length;
         if (comboBox.FindForm() != null && comboBox.IsHandleCreated)
         {
            Location = comboBox.PointToScreen(new Point(0, comboBox.Height));
            Width = Math.Max(Width, comboBox.Width);
         }
         FillItems();
      }

      // Индексы найденных элементов в комбобоксе, в порядке списка
      private readonly List<int> _found = new List<int>();

      // Заполняет список найденных элементов
      private void FillItems()
      {
         string text = findTextBox.Text.Trim();
         List<int> starts = new List<int>(), contains = new List<int>();
         for (int i = 0; i < _combo.Items.Count; i++)
         {
            string item = _combo.GetItemText(_combo.Items[i]);
            int pos = item.IndexOf(text, StringComparison.CurrentCultureIgnoreCase);
            if (pos == 0) starts.Add(i);
            else if (pos > 0) contains.Add(i);
         }
         _found.Clear();
         _found.AddRange(starts);
         _found.AddRange(contains);

         itemsListBox.BeginUpdate();
         itemsListBox.Items.Clear();
         foreach (int i in _found)
            itemsListBox.Items.Add(_combo.GetItemText(_combo.Items[i]));
         if (itemsListBox.Items.Count > 0)
            itemsListBox.SelectedIndex = 0;
         itemsListBox.EndUpdate();
      }

      /// <summary>
      /// Selects the chosen item in the combo box and closes the window.
      /// </summary>
      public void Choose()
      {
         if (itemsListBox.SelectedIndex >= 0)
            _combo.SelectedIndex = _found[itemsListBox.SelectedIndex];
         Close();
      }

      public string FindText
      {
         get { return findTextBox.Text; }
         set { findTextBox.Text = value; }
      }

      protected override void SetVisibleCore(bool value)
      {
         // A control key gives no search window.
         base.SetVisibleCore(value && !_ignored);
      }

      protected override void OnDeactivate(EventArgs e)
      {
         base.OnDeactivate(e);
         if (Visible) Close();
      }

      private void findTextBox_TextChanged(object sender, EventArgs e)
      {
         FillItems();
      }

      private void findTextBox_KeyDown(object sender, KeyEventArgs e)
      {
         // The arrows move in the list while the text keeps the focus.
         if (e.KeyCode == Keys.Down && itemsListBox.SelectedIndex < itemsListBox.Items.Count - 1)
         {
            itemsListBox.SelectedIndex++;
            e.Handled = true;
         }
         else if (e.KeyCode == Keys.Up && itemsListBox.SelectedIndex > 0)
         {
            itemsListBox.SelectedIndex--;
            e.Handled = true;
         }
         else if (e.KeyCode == Keys.Enter)
         {
            e.Handled = true;
            Choose();
         }
         else if (e.KeyCode == Keys.Escape)
         {
            e.Handled = true;
            Close();
         }
      }

      private void itemsListBox_DoubleClick(object sender, EventArgs e)
      {
         Choose();
      }

      private void InitializeComponent()
      {
         this.findTextBox = new TextBox();
         this.itemsListBox = new ListBox();
         this.SuspendLayout();
         // 
         // findTextBox
         // 
         this.findTextBox.Dock = DockStyle.Top;
         this.findTextBox.Name = "findTextBox";
         this.findTextBox.TabIndex = 0;
         this.findTextBox.TextChanged += new EventHandler(this.findTextBox_TextChanged);
         this.findTextBox.KeyDown += new KeyEventHandler(this.findTextBox_KeyDown);
         // 
         // itemsListBox
         // 
         this.itemsListBox.Dock = DockStyle.Fill;
         this.itemsListBox.IntegralHeight = false;
         this.itemsListBox.Name = "itemsListBox";
         this.itemsListBox.TabIndex = 1;
         this.itemsListBox.DoubleClick += new EventHandler(this.itemsListBox_DoubleClick);
         // 
         // FindComboBox
         // 
         this.ClientSize = new Size(200, 140);
         this.Controls.Add(this.itemsListBox);
         this.Controls.Add(this.findTextBox);
         this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
         this.KeyPreview = false;
         this.Name = "FindComboBox";
         this.ShowInTaskbar = false;
         this.StartPosition = FormStartPosition.Manual;
         this.Text = "Поиск";
         this.TopMost = true;
         this.ResumeLayout(false);
         this.PerformLayout();
      }
   }
}
