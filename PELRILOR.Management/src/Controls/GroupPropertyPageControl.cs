/*
 * Shows a group's name in a read-only text box; the constructor fills it once, after
 * InitializeComponent has created the controls, so the two steps must stay in that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELRILOR.ServerSideComponents.Security;

namespace PELRILOR.Management.Controls
{
    /// <summary>
    /// The general page of a group: its name, read only.
    /// </summary>
    internal sealed class GroupPropertyPageControl : UserControl
    {
        private Label nameLabel;
        private TextBox nameTextBox;

        public GroupPropertyPageControl(HBGroup group)
        {
            InitializeComponent();
            nameTextBox.Text = group.Name;
        }

        private void InitializeComponent()
        {
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(3, 15);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Text = "Группа:";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(100, 12);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            this.nameTextBox.Size = new System.Drawing.Size(297, 20);
            this.nameTextBox.TabIndex = 0;
            // 
            // GroupPropertyPageControl
            // 
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.nameLabel);
            this.Name = "GroupPropertyPageControl";
            this.Size = new System.Drawing.Size(400, 370);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
