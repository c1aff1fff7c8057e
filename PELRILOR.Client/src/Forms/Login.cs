/*
 * Reads a name and a password, pre-filling the name from the settings and storing the trimmed name
 * back into them when OK is pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELRILOR.Client.Forms
{
  /// <summary>
  /// The sign-in dialog: the user's name and password. It offers the name last signed in with.
  /// </summary>
  internal sealed class Login: Form
  {
    private Label userLabel;
    private Label passwordLabel;
    private TextBox userTextBox;
    private TextBox passwordTextBox;
    private Button okButton;
    private Button cancelButton;

    public Login()
    {
      InitializeComponent();
      // Setting the text raises TextChanged, which enables OK; with an empty remembered name
      // nothing changes, and OK stays disabled as the designer left it.
      this.userTextBox.Text=Properties.Settings.Default.LastUserName;
      // With a remembered name the password is what is left to type.
      if(this.userTextBox.Text.Length>0) this.ActiveControl=this.passwordTextBox;
    }

    public String User
    {
      // Trimmed, so a name of only spaces counts as empty and keeps OK disabled.
      get { return this.userTextBox.Text.Trim(); }
    }

    public String Password
    {
      get { return this.passwordTextBox.Text; }
    }

    private void userTextBox_TextChanged(object sender,EventArgs e)
    {
      this.okButton.Enabled=this.User.Length>0;
    }

    private void okButton_Click(object sender,EventArgs e)
    {
      Properties.Settings.Default.LastUserName=this.User;
    }

    private void InitializeComponent()
    {
      this.userLabel=new Label();
      this.passwordLabel=new Label();
      this.userTextBox=new TextBox();
      this.passwordTextBox=new TextBox();
      this.okButton=new Button();
      this.cancelButton=new Button();
      this.SuspendLayout();
      //
      // userLabel
      //
      this.userLabel.AutoSize=true;
      this.userLabel.Location=new Point(12,15);
      this.userLabel.Name="userLabel";
      this.userLabel.Text="Пользователь";
      //
      // userTextBox
      //
      this.userTextBox.Location=new Point(110,12);
      this.userTextBox.Name="userTextBox";
      this.userTextBox.Size=new Size(170,20);
      this.userTextBox.TabIndex=0;
      this.userTextBox.TextChanged+=new EventHandler(this.userTextBox_TextChanged);
      //
      // passwordLabel
      //
      this.passwordLabel.AutoSize=true;
      this.passwordLabel.Location=new Point(12,41);
      this.passwordLabel.Name="passwordLabel";
      this.passwordLabel.Text="Пароль";
      //
      // passwordTextBox
      //
      this.passwordTextBox.Location=new Point(110,38);
      this.passwordTextBox.Name="passwordTextBox";
      this.passwordTextBox.Size=new Size(170,20);
      this.passwordTextBox.TabIndex=1;
      this.passwordTextBox.UseSystemPasswordChar=true;
      //
      // okButton
      //
      this.okButton.DialogResult=DialogResult.OK;
      this.okButton.Enabled=false;
      this.okButton.Location=new Point(124,72);
      this.okButton.Name="okButton";
      this.okButton.Size=new Size(75,23);
      this.okButton.TabIndex=2;
      this.okButton.Text="ОК";
      this.okButton.UseVisualStyleBackColor=true;
      this.okButton.Click+=new EventHandler(this.okButton_Click);
      //
      // cancelButton
      //
      this.cancelButton.DialogResult=DialogResult.Cancel;
      this.cancelButton.Location=new Point(205,72);
      this.cancelButton.Name="cancelButton";
      this.cancelButton.Size=new Size(75,23);
      this.cancelButton.TabIndex=3;
      this.cancelButton.Text="Отмена";
      this.cancelButton.UseVisualStyleBackColor=true;
      //
      // Login
      //
      this.AcceptButton=this.okButton;
      this.AutoScaleDimensions=new SizeF(6F,13F);
      this.AutoScaleMode=AutoScaleMode.Font;
      this.CancelButton=this.cancelButton;
      this.ClientSize=new Size(292,107);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.passwordTextBox);
      this.Controls.Add(this.passwordLabel);
      this.Controls.Add(this.userTextBox);
      this.Controls.Add(this.userLabel);
      this.FormBorderStyle=FormBorderStyle.FixedDialog;
      this.Icon=Properties.Resources.HB;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="Login";
      this.StartPosition=FormStartPosition.CenterScreen;
      this.Text="Вход в "+Program.Logo;
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
