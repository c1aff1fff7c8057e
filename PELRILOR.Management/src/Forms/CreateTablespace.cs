/*
 * Collects a database name and a data file path, both trimmed, and enables OK only while both are
 * non-empty. The same TextChanged handler serves both boxes, and the browse button fills the path
 * box, which in turn raises that handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELRILOR.Management.Forms
{
    /// <summary>
    /// Asks for a new database's name and the path of its data file.
    /// </summary>
    internal sealed class CreateTablespace : Form
    {
        private Label nameLabel;
        private Label dataFileLabel;
        private TextBox nameTextBox;
        private TextBox dataFileTextBox;
        private Button browseButton;
        private Button okButton;
        private Button cancelButton;

        public CreateTablespace()
        {
            InitializeComponent();
        }

        public String TablespaceName
        {
            get
            {
                return nameTextBox.Text.Trim();
            }
        }

        public String DataFile
        {
            get
            {
                return dataFileTextBox.Text.Trim();
            }
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            // For example, the name "Main" with an empty path leaves OK disabled.
            okButton.Enabled = (this.TablespaceName.Length > 0) && (this.DataFile.Length > 0);
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Базы данных (*.mdb)|*.mdb|Все файлы (*.*)|*.*";
                // With CheckFileExists off, the dialog accepts a path to a file that does not
                // exist yet, as a new database needs.
                dlg.CheckFileExists = false;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    dataFileTextBox.Text = dlg.FileName;
                }
            }
        }

        private void InitializeComponent()
        {
            this.nameLabel = new System.Windows.Forms.Label();
            this.dataFileLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.dataFileTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(12, 15);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Text = "Имя базы данных";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(120, 12);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(260, 20);
            this.nameTextBox.TabIndex = 0;
            this.nameTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // dataFileLabel
            // 
            this.dataFileLabel.AutoSize = true;
            this.dataFileLabel.Location = new System.Drawing.Point(12, 41);
            this.dataFileLabel.Name = "dataFileLabel";
            this.dataFileLabel.Text = "Файл данных";
            // 
            // dataFileTextBox
            // 
            this.dataFileTextBox.Location = new System.Drawing.Point(120, 38);
            this.dataFileTextBox.Name = "dataFileTextBox";
            this.dataFileTextBox.Size = new System.Drawing.Size(230, 20);
            this.dataFileTextBox.TabIndex = 1;
            this.dataFileTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(356, 37);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(24, 22);
            this.browseButton.TabIndex = 2;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.Location = new System.Drawing.Point(224, 72);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "ОК";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(305, 72);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // CreateTablespace
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(392, 107);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.dataFileTextBox);
            this.Controls.Add(this.dataFileLabel);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.nameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateTablespace";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Новая база данных";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
