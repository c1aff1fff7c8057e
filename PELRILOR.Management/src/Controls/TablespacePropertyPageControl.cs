/*
 * Shows a database's name and data file path in two read-only text boxes, copied once from the
 * HBTablespace by the constructor after InitializeComponent has built the controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELRILOR.ServerSideComponents.Security;

namespace PELRILOR.Management.Controls
{
    /// <summary>
    /// The general page of a database: its name and data file, read only.
    /// </summary>
    internal sealed class TablespacePropertyPageControl : UserControl
    {
        private Label nameLabel;
        private Label dataFileLabel;
        private TextBox nameTextBox;
        private TextBox dataFileTextBox;

        public TablespacePropertyPageControl(HBTablespace tablespace)
        {
            InitializeComponent();
            nameTextBox.Text = tablespace.Name;
            dataFileTextBox.Text = tablespace.DataFile;
        }

        private void InitializeComponent()
        {
            this.nameLabel = new System.Windows.Forms.Label();
            this.dataFileLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.dataFileTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(3, 15);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Text = "База данных:";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(100, 12);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            this.nameTextBox.Size = new System.Drawing.Size(297, 20);
            this.nameTextBox.TabIndex = 0;
            // 
            // dataFileLabel
            // 
            this.dataFileLabel.AutoSize = true;
            this.dataFileLabel.Location = new System.Drawing.Point(3, 41);
            this.dataFileLabel.Name = "dataFileLabel";
            this.dataFileLabel.Text = "Файл данных:";
            // 
            // dataFileTextBox
            // 
            this.dataFileTextBox.Location = new System.Drawing.Point(100, 38);
            this.dataFileTextBox.Name = "dataFileTextBox";
            this.dataFileTextBox.ReadOnly = true;
            this.dataFileTextBox.Size = new System.Drawing.Size(297, 20);
            this.dataFileTextBox.TabIndex = 1;
            // 
            // TablespacePropertyPageControl
            // 
            this.Controls.Add(this.dataFileTextBox);
            this.Controls.Add(this.dataFileLabel);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.nameLabel);
            this.Name = "TablespacePropertyPageControl";
            this.Size = new System.Drawing.Size(400, 370);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
