/*
 * The caption becomes the window title; OK and Cancel close the dialog with their DialogResult, so
 * the caller reads Value after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELRILOR.Client.Controls.Inside
{
   /// <summary>
   /// Asks for one line of text under the given caption; OK is enabled while the text is not
   /// blank. Value is the text without surrounding spaces.
   /// </summary>
   internal sealed class EditBox : Form
   {
      private TextBox valueTextBox;
      private Button ok_button;
      private Button cancel_button;

      public EditBox(string caption)
      {
         InitializeComponent();
         Text = caption;
      }

      public string Value
      {
         // Trimmed on each read, so "  abc " gives "abc".
         get { return valueTextBox.Text.Trim(); }
      }

      private void valueTextBox_TextChanged(object sender, EventArgs e)
      {
         // Checked on every edit, so text of only spaces keeps OK disabled.
         ok_button.Enabled = Value.Length > 0;
      }

      private void InitializeComponent()
      {
         this.valueTextBox = new TextBox();
         this.ok_button = new Button();
         this.cancel_button = new Button();
         this.SuspendLayout();
         // 
         // valueTextBox
         // 
         this.valueTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
         this.valueTextBox.Location = new Point(12, 12);
         this.valueTextBox.Name = "valueTextBox";
         this.valueTextBox.Size = new Size(268, 20);
         this.valueTextBox.TabIndex = 0;
         this.valueTextBox.TextChanged += new EventHandler(this.valueTextBox_TextChanged);
         // 
         // ok_button
         // 
         this.ok_button.DialogResult = DialogResult.OK;
         this.ok_button.Enabled = false;
         this.ok_button.Location = new Point(124, 42);
         this.ok_button.Name = "ok_button";
         this.ok_button.Size = new Size(75, 23);
         this.ok_button.TabIndex = 1;
         this.ok_button.Text = "ОК";
         this.ok_button.UseVisualStyleBackColor = true;
         // 
         // cancel_button
         // 
         this.cancel_button.DialogResult = DialogResult.Cancel;
         this.cancel_button.Location = new Point(205, 42);
         this.cancel_button.Name = "cancel_button";
         this.cancel_button.Size = new Size(75, 23);
         this.cancel_button.TabIndex = 2;
         this.cancel_button.Text = "Отмена";
         this.cancel_button.UseVisualStyleBackColor = true;
         // 
         // EditBox
         // 
         this.AcceptButton = this.ok_button;
         this.AutoScaleDimensions = new SizeF(6F, 13F);
         this.AutoScaleMode = AutoScaleMode.Font;
         this.CancelButton = this.cancel_button;
         this.ClientSize = new Size(292, 77);
         this.Controls.Add(this.cancel_button);
         this.Controls.Add(this.ok_button);
         this.Controls.Add(this.valueTextBox);
         this.FormBorderStyle = FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "EditBox";
         this.ShowInTaskbar = false;
         this.StartPosition = FormStartPosition.CenterParent;
         this.ResumeLayout(false);
         this.PerformLayout();
      }
   }
}
