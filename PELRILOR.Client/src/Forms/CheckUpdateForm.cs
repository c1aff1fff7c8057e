/*
 * Fetches the dispatcher's list of offered versions over HTTP, keeps those newer than the
 * installed one in a list the form holds, then fills the dialog from that list. GetVersionsInfo
 * rebuilds the list on each call. When the form's handle exists and the call comes from another
 * thread, it passes the display step to the UI thread; otherwise it fills the controls directly.
 * The link at the bottom carries the newest entry's address.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace PELRILOR.Client.Forms
{
  /// <summary>
  /// Asks the update dispatcher which versions of the program are offered and shows those newer
  /// than the installed one. GetVersionsInfo runs off the UI thread (MainWindow._CheckUpdate);
  /// the form is shown only when it returned true.
  /// </summary>
  internal sealed class CheckUpdateForm: Form
  {
    /// <summary>
    /// One version that the dispatcher offers.
    /// </summary>
    internal sealed class VersionInfo
    {
      public Version Number;
      public String Date;
      public String Url;
      public String Description;
    }

    /// <summary>
    /// Filled by GetVersionsInfo and read by _ShowVersions and NewerVersions; cleared at the start
    /// of each fetch so repeated checks do not pile up entries.
    /// </summary>
    private readonly List<VersionInfo> _newer=new List<VersionInfo>();
    private Label titleLabel;
    private TextBox versionsTextBox;
    private LinkLabel downloadLinkLabel;
    private Button closeButton;

    public CheckUpdateForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The offered versions newer than the installed one, newest first.
    /// </summary>
    public VersionInfo[] NewerVersions
    {
      get { return this._newer.ToArray(); }
    }

    /// <summary>
    /// Posts msg=GetVersionsInfo to Program.DispatcherUrl with Program.UserAgent, as the product
    /// counter posts its record, and reads the XML answer
    /// (&lt;versions&gt;&lt;version product number date url&gt;text&lt;/version&gt;...&lt;/versions&gt;).
    /// Returns true when a version newer than Program.InstalledVersion is offered; without an
    /// installed version nothing counts as newer. Network and format errors are thrown.
    /// </summary>
    public Boolean GetVersionsInfo()
    {
      HttpWebRequest request=(HttpWebRequest)WebRequest.Create(Program.DispatcherUrl);
      request.Method="POST";
      request.ContentType="application/x-www-form-urlencoded";
      request.UserAgent=Program.UserAgent;
      // Thirty seconds, in milliseconds.
      request.Timeout=30000;
      // The writer is disposed before GetResponse, so the form data is flushed and the request
      // stream closed before the answer is read.
      using(Stream outstream=request.GetRequestStream())
      {
        using(StreamWriter writer=new StreamWriter(outstream))
        {
          writer.Write("msg=GetVersionsInfo&product=hb");
        }
      }
      XmlDocument answer=new XmlDocument();
      answer.XmlResolver=null;
      using(HttpWebResponse response=(HttpWebResponse)request.GetResponse())
      {
        using(Stream instream=response.GetResponseStream())
        {
          answer.Load(instream);
        }
      }
      if(answer.DocumentElement==null||answer.DocumentElement.Name!="versions")
        throw new InvalidDataException("Сервер обновлений ответил ошибкой");

      Version installed=Program.InstalledVersion;
      this._newer.Clear();
      foreach(XmlNode node in answer.DocumentElement.ChildNodes)
      {
        XmlElement element=node as XmlElement;
        if(element==null||element.Name!="version") continue;
        Version number;
        // Elements whose number does not parse as a Version are skipped rather than failing the
        // whole answer.
        if(!Version.TryParse(element.GetAttribute("number"),out number)) continue;
        // Equal versions are not newer; with no installed version every entry is skipped and the
        // method returns false.
        if(installed==null||number<=installed) continue;
        this._newer.Add(new VersionInfo
        {
          Number=number,
          Date=element.GetAttribute("date"),
          Url=element.GetAttribute("url"),
          Description=element.InnerText.Trim(),
        });
      }
      // Descending by Version, which compares part by part numerically, so 1.10 sorts before 1.2.
      this._newer.Sort(delegate(VersionInfo a,VersionInfo b) { return b.Number.CompareTo(a.Number); });

      MethodInvoker show=this._ShowVersions;
      if(this.IsHandleCreated&&this.InvokeRequired) this.Invoke(show);
      else show();
      return this._newer.Count>0;
    }

    private void _ShowVersions()
    {
      StringBuilder text=new StringBuilder();
      foreach(VersionInfo info in this._newer)
      {
        // Each entry becomes a heading line such as name 1.3 (date), then the description, then a
        // blank line; TrimEnd drops the trailing blank lines of the last entry.
        text.AppendFormat("{0} {1} ({2}){3}{4}{3}{3}",Program.Logo,info.Number,info.Date,Environment.NewLine,info.Description);
      }
      this.versionsTextBox.Text=text.ToString().TrimEnd();
      this.titleLabel.Text=String.Format("Установлена версия {0}. Доступна новая версия:",
        Program.InstalledVersion);
      // With nothing newer the link is left empty.
      this.downloadLinkLabel.Text=this._newer.Count>0?this._newer[0].Url:String.Empty;
    }

    private void downloadLinkLabel_LinkClicked(object sender,LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        // The link text is the URL itself, handed to the shell; an address that cannot be opened
        // shows its error in a message box instead of escaping.
        System.Diagnostics.Process.Start(this.downloadLinkLabel.Text);
      }
      catch(Exception exc)
      {
        MessageBox.Show(this,exc.Message,Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Error);
      }
    }

    private void InitializeComponent()
    {
      this.titleLabel=new Label();
      this.versionsTextBox=new TextBox();
      this.downloadLinkLabel=new LinkLabel();
      this.closeButton=new Button();
      this.SuspendLayout();
      //
      // titleLabel
      //
      this.titleLabel.AutoSize=true;
      this.titleLabel.Location=new Point(12,9);
      this.titleLabel.Name="titleLabel";
      //
      // versionsTextBox
      //
      this.versionsTextBox.Location=new Point(12,30);
      this.versionsTextBox.Multiline=true;
      this.versionsTextBox.Name="versionsTextBox";
      this.versionsTextBox.ReadOnly=true;
      this.versionsTextBox.ScrollBars=ScrollBars.Vertical;
      this.versionsTextBox.Size=new Size(368,120);
      this.versionsTextBox.TabIndex=1;
      //
      // downloadLinkLabel
      //
      this.downloadLinkLabel.AutoSize=true;
      this.downloadLinkLabel.Location=new Point(12,158);
      this.downloadLinkLabel.Name="downloadLinkLabel";
      this.downloadLinkLabel.LinkClicked+=new LinkLabelLinkClickedEventHandler(this.downloadLinkLabel_LinkClicked);
      //
      // closeButton
      //
      this.closeButton.DialogResult=DialogResult.Cancel;
      this.closeButton.Location=new Point(305,180);
      this.closeButton.Name="closeButton";
      this.closeButton.Size=new Size(75,23);
      this.closeButton.TabIndex=0;
      this.closeButton.Text="Закрыть";
      this.closeButton.UseVisualStyleBackColor=true;
      //
      // CheckUpdateForm
      //
      this.AcceptButton=this.closeButton;
      this.AutoScaleDimensions=new SizeF(6F,13F);
      this.AutoScaleMode=AutoScaleMode.Font;
      this.CancelButton=this.closeButton;
      this.ClientSize=new Size(392,215);
      this.Controls.Add(this.closeButton);
      this.Controls.Add(this.downloadLinkLabel);
      this.Controls.Add(this.versionsTextBox);
      this.Controls.Add(this.titleLabel);
      this.FormBorderStyle=FormBorderStyle.FixedDialog;
      this.Icon=Properties.Resources.HB;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="CheckUpdateForm";
      this.ShowInTaskbar=false;
      this.StartPosition=FormStartPosition.CenterScreen;
      this.Text="Обновление "+Program.Logo;
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
