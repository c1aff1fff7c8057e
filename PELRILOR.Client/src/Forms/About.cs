/*
 * Fills a fixed-size dialog with the program name, the installed version and the server
 * components' version that the connection reports; the single OK button closes it on both Enter
 * and Esc.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELRILOR.ServerSideComponents.Connection;

namespace PELRILOR.Client.Forms
{
  /// <summary>
  /// The program's name, its installed version and the version of the server components that the
  /// connection reports.
  /// </summary>
  internal sealed class About: Form
  {
    private Label logoLabel;
    private Label versionLabel;
    private Label serverVersionLabel;
    private Button okButton;

    public About(IHBConnection connection)
    {
      InitializeComponent();
      this.logoLabel.Text=Program.Logo;
      // InstalledVersion is null when the installer's registry values are absent.
      this.versionLabel.Text=String.Format("Версия программы: {0}",
        Program.InstalledVersion!=null?Program.InstalledVersion.ToString():"не установлена");
      // An empty or missing answer from the connection shows as unknown rather than as a blank.
      String server=connection.ServerVersion;
      this.serverVersionLabel.Text=String.Format("Сервер приложения: {0}",String.IsNullOrEmpty(server)?"неизвестен":server);
      this.Text="О программе "+Program.Logo;
    }

    private void InitializeComponent()
    {
      this.logoLabel=new Label();
      this.versionLabel=new Label();
      this.serverVersionLabel=new Label();
      this.okButton=new Button();
      this.SuspendLayout();
      //
      // logoLabel
      //
      this.logoLabel.AutoSize=true;
      this.logoLabel.Font=new Font(this.Font.FontFamily,14F,FontStyle.Bold);
      this.logoLabel.Location=new Point(12,12);
      this.logoLabel.Name="logoLabel";
      //
      // versionLabel
      //
      this.versionLabel.AutoSize=true;
      this.versionLabel.Location=new Point(14,48);
      this.versionLabel.Name="versionLabel";
      //
      // serverVersionLabel
      //
      this.serverVersionLabel.AutoSize=true;
      this.serverVersionLabel.Location=new Point(14,70);
      this.serverVersionLabel.Name="serverVersionLabel";
      //
      // okButton
      //
      this.okButton.DialogResult=DialogResult.OK;
      this.okButton.Location=new Point(205,100);
      this.okButton.Name="okButton";
      this.okButton.Size=new Size(75,23);
      this.okButton.TabIndex=0;
      this.okButton.Text="ОК";
      this.okButton.UseVisualStyleBackColor=true;
      //
      // About
      //
      this.AcceptButton=this.okButton;
      this.AutoScaleDimensions=new SizeF(6F,13F);
      this.AutoScaleMode=AutoScaleMode.Font;
      this.CancelButton=this.okButton;
      this.ClientSize=new Size(292,135);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.serverVersionLabel);
      this.Controls.Add(this.versionLabel);
      this.Controls.Add(this.logoLabel);
      this.FormBorderStyle=FormBorderStyle.FixedDialog;
      this.Icon=Properties.Resources.HB;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="About";
      this.ShowInTaskbar=false;
      this.StartPosition=FormStartPosition.CenterScreen;
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
