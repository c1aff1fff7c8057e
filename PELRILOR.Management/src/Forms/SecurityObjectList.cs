/*
 * Checkbox picker dialog. The caller sets ImageList, calls LoadItems once per category to add a
 * headed group of rows, shows the dialog, then reads CheckedItems to get the texts of the checked
 * rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELRILOR.Management.Forms
{
    /// <summary>
    /// Offers names to check, in groups (users, groups, databases); CheckedItems gives the names
    /// checked.
    /// </summary>
    internal sealed class SecurityObjectList : Form
    {
        private ListView listView1;
        private ColumnHeader nameColumn;
        private Button okButton;
        private Button cancelButton;

        public SecurityObjectList()
        {
            InitializeComponent();
        }

        public ImageList ImageList
        {
            get
            {
                return listView1.SmallImageList;
            }
            set
            {
                listView1.SmallImageList = value;
            }
        }

        /// <summary>
        /// Adds one group of items; each item is shown by its ToString().
        /// </summary>
        public void LoadItems(IEnumerable items, Int32 imageIndex, String groupName)
        {
            // groupName is both the group's key and its header text, and every item of this call
            // goes under it.
            ListViewGroup group = listView1.Groups.Add(groupName, groupName);
            foreach (Object item in items)
            {
                // Only the ToString() text is kept, so the source objects cannot be recovered; a
                // null item throws here.
                listView1.Items.Add(new ListViewItem(item.ToString(), imageIndex, group));
            }
        }

        public List<String> CheckedItems
        {
            get
            {
                // Built fresh on each read. Two checked rows with the same text both appear, even
                // if they come from different groups.
                List<String> names = new List<String>();
                foreach (ListViewItem item in listView1.CheckedItems)
                {
                    names.Add(item.Text);
                }
                return names;
            }
        }

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.Add(this.nameColumn);
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(300, 280);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // nameColumn
            // 
            this.nameColumn.Width = 270;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(156, 302);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "ОК";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(237, 302);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // SecurityObjectList
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(324, 337);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SecurityObjectList";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Выбор объектов";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
