/*
 * Three masked boxes whose texts the caller reads after the dialog closes; only the new and
 * confirmation boxes are watched, so the current password is not compared with anything here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELRILOR.Client.Forms
{
  /// <summary>
  /// Asks for the current password and the new one twice. OK is enabled while the two entries of
  /// the new password agree; the caller passes Passw and NewPassw to ChangePassword.
  /// </summary>
  internal sealed class ChangePassw: Form
  {
    private Label label1;
    private Label label2;
    private Label label3;
    private Label mismatchLabel;
    private TextBox passwTextBox;
    private TextBox newPasswTextBox;
    private TextBox confirmTextBox;
    private Button okButton;
    private Button cancelButton;

    public ChangePassw()
    {
      InitializeComponent();
      // Runs the check once so the starting state agrees: both boxes are empty and equal, so OK
      // starts enabled and the warning hidden.
      this.Passw_TextChanged(this,EventArgs.Empty);
    }

    public String Passw
    {
      get { return this.passwTextBox.Text; }
    }

    public String NewPassw
    {
      get { return this.newPasswTextBox.Text; }
    }

    private void Passw_TextChanged(object sender,EventArgs e)
    {
      // Exact, case-sensitive comparison: "abc" against "ab" shows the warning and disables OK
      // until they agree.
      Boolean same=this.newPasswTextBox.Text==this.confirmTextBox.Text;
      this.mismatchLabel.Visible=!same;
      this.okButton.Enabled=same;
    }

    private void InitializeComponent()
    {
      this.label1=new Label();
      this.label2=new Label();
      this.label3=new Label();
      this.mismatchLabel=new Label();
      this.passwTextBox=new TextBox();
      this.newPasswTextBox=new TextBox();
      this.confirmTextBox=new TextBox();
      this.okButton=new Button();
      this.cancelButton=new Button();
      this.SuspendLayout();
      //
      // label1
      //
      this.label1.AutoSize=true;
      this.label1.Location=new Point(12,15);
      this.label1.Name="label1";
      this.label1.Text="Текущий пароль";
      //
      // passwTextBox
      //
      this.passwTextBox.Location=new Point(140,12);
      this.passwTextBox.Name="passwTextBox";
      this.passwTextBox.Size=new Size(160,20);
      this.passwTextBox.TabIndex=0;
      this.passwTextBox.UseSystemPasswordChar=true;
      //
      // label2
      //
      this.label2.AutoSize=true;
      this.label2.Location=new Point(12,41);
      this.label2.Name="label2";
      this.label2.Text="Новый пароль";
      //
      // newPasswTextBox
      //
      this.newPasswTextBox.Location=new Point(140,38);
      this.newPasswTextBox.Name="newPasswTextBox";
      this.newPasswTextBox.Size=new Size(160,20);
      this.newPasswTextBox.TabIndex=1;
      this.newPasswTextBox.UseSystemPasswordChar=true;
      this.newPasswTextBox.TextChanged+=new EventHandler(this.Passw_TextChanged);
      //
      // label3
      //
      this.label3.AutoSize=true;
      this.label3.Location=new Point(12,67);
      this.label3.Name="label3";
      this.label3.Text="Подтверждение";
      //
      // confirmTextBox
      //
      this.confirmTextBox.Location=new Point(140,64);
      this.confirmTextBox.Name="confirmTextBox";
      this.confirmTextBox.Size=new Size(160,20);
      this.confirmTextBox.TabIndex=2;
      this.confirmTextBox.UseSystemPasswordChar=true;
      this.confirmTextBox.TextChanged+=new EventHandler(this.Passw_TextChanged);
      //
      // mismatchLabel
      //
      this.mismatchLabel.AutoSize=true;
      this.mismatchLabel.ForeColor=Color.Firebrick;
      this.mismatchLabel.Location=new Point(137,88);
      this.mismatchLabel.Name="mismatchLabel";
      this.mismatchLabel.Text="Пароли не совпадают";
      //
      // okButton
      //
      this.okButton.DialogResult=DialogResult.OK;
      this.okButton.Location=new Point(144,110);
      this.okButton.Name="okButton";
      this.okButton.Size=new Size(75,23);
      this.okButton.TabIndex=3;
      this.okButton.Text="ОК";
      this.okButton.UseVisualStyleBackColor=true;
      //
      // cancelButton
      //
      this.cancelButton.DialogResult=DialogResult.Cancel;
      this.cancelButton.Location=new Point(225,110);
      this.cancelButton.Name="cancelButton";
      this.cancelButton.Size=new Size(75,23);
      this.cancelButton.TabIndex=4;
      this.cancelButton.Text="Отмена";
      this.cancelButton.UseVisualStyleBackColor=true;
      //
      // ChangePassw
      //
      this.AcceptButton=this.okButton;
      this.AutoScaleDimensions=new SizeF(6F,13F);
      this.AutoScaleMode=AutoScaleMode.Font;
      this.CancelButton=this.cancelButton;
      this.ClientSize=new Size(312,145);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.mismatchLabel);
      this.Controls.Add(this.confirmTextBox);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.newPasswTextBox);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.passwTextBox);
      this.Controls.Add(this.label1);
      this.FormBorderStyle=FormBorderStyle.FixedDialog;
      this.Icon=Properties.Resources.HB;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="ChangePassw";
      this.ShowInTaskbar=false;
      this.StartPosition=FormStartPosition.CenterScreen;
      this.Text="Изменить пароль";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
