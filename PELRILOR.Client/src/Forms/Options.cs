/*
 * Loads the current settings into three controls. Only OK writes them back and saves, so Cancel
 * leaves the settings untouched. Providers are listed as their attribute objects and shown through
 * their Describtion member. The one whose Id matches the stored setting is preselected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELRILOR.Client.Common;
using PELRILOR.Client.Common.Currency;
using PELRILOR.Client.Properties;

namespace PELRILOR.Client.Forms
{
  /// <summary>
  /// Edits the client's settings (Properties.Settings) and saves them on OK: the rates provider
  /// whose rates the status strip shows, the currencies shown, and the name that the sign-in
  /// offers. The rates shown change at the next start.
  /// </summary>
  internal sealed class Options: Form
  {
    private Label label1;
    private Label label2;
    private Label label3;
    private ComboBox providerComboBox;
    private TextBox currenciesTextBox;
    private TextBox userTextBox;
    private Button okButton;
    private Button cancelButton;

    public Options()
    {
      InitializeComponent();
      // The providers beside the program, by their description; the one in use is chosen.
      foreach(CurrencyRatesProviderAttribute provider in CurrencyRatesProviders.Find().Values)
      {
        this.providerComboBox.Items.Add(provider);
        if(provider.Id==Settings.Default.CurrencyRatesProvider) this.providerComboBox.SelectedItem=provider;
      }
      this.currenciesTextBox.Text=Settings.Default.ShowCurrencies;
      this.userTextBox.Text=Settings.Default.LastUserName;
    }

    /// <summary>
    /// The currencies typed, as the settings keep them: upper-case abbreviations separated by
    /// ';', whatever the user separated them with (';', ',' or spaces).
    /// </summary>
    public static String NormalizeCurrencies(String text)
    {
      // Example: "usd, eur  gbp" upper-cases to "USD, EUR  GBP" and splits into USD, EUR and GBP,
      // dropping the empty pieces between adjacent separators. It then joins to "USD;EUR;GBP";
      // blank text gives an empty string.
      String[] items=text.ToUpperInvariant().Split(new Char[] {';',',',' '},StringSplitOptions.RemoveEmptyEntries);
      return String.Join(";",items);
    }

    private void okButton_Click(object sender,EventArgs e)
    {
      // With none chosen (the one in use is not found) the setting stays.
      if(this.providerComboBox.SelectedItem!=null)
        Settings.Default.CurrencyRatesProvider=((CurrencyRatesProviderAttribute)this.providerComboBox.SelectedItem).Id;
      Settings.Default.ShowCurrencies=NormalizeCurrencies(this.currenciesTextBox.Text);
      // Trimmed the way the sign-in dialog trims it, so the offered name has no surrounding
      // spaces.
      Settings.Default.LastUserName=this.userTextBox.Text.Trim();
      Settings.Default.Save();
    }

    private void InitializeComponent()
    {
      this.label1=new Label();
      this.label2=new Label();
      this.label3=new Label();
      this.providerComboBox=new ComboBox();
      this.currenciesTextBox=new TextBox();
      this.userTextBox=new TextBox();
      this.okButton=new Button();
      this.cancelButton=new Button();
      this.SuspendLayout();
      //
      // label1
      //
      this.label1.AutoSize=true;
      this.label1.Location=new Point(12,15);
      this.label1.Name="label1";
      this.label1.Text="Поставщик курсов";
      //
      // providerComboBox
      //
      this.providerComboBox.DisplayMember="Describtion";
      this.providerComboBox.DropDownStyle=ComboBoxStyle.DropDownList;
      this.providerComboBox.Location=new Point(150,12);
      this.providerComboBox.Name="providerComboBox";
      this.providerComboBox.Size=new Size(250,21);
      this.providerComboBox.TabIndex=0;
      //
      // label2
      //
      this.label2.AutoSize=true;
      this.label2.Location=new Point(12,42);
      this.label2.Name="label2";
      this.label2.Text="Курсы валют (USD;EUR)";
      //
      // currenciesTextBox
      //
      this.currenciesTextBox.Location=new Point(150,39);
      this.currenciesTextBox.Name="currenciesTextBox";
      this.currenciesTextBox.Size=new Size(250,20);
      this.currenciesTextBox.TabIndex=1;
      //
      // label3
      //
      this.label3.AutoSize=true;
      this.label3.Location=new Point(12,68);
      this.label3.Name="label3";
      this.label3.Text="Имя пользователя";
      //
      // userTextBox
      //
      this.userTextBox.Location=new Point(150,65);
      this.userTextBox.Name="userTextBox";
      this.userTextBox.Size=new Size(250,20);
      this.userTextBox.TabIndex=2;
      //
      // okButton
      //
      this.okButton.DialogResult=DialogResult.OK;
      this.okButton.Location=new Point(244,100);
      this.okButton.Name="okButton";
      this.okButton.Size=new Size(75,23);
      this.okButton.TabIndex=3;
      this.okButton.Text="ОК";
      this.okButton.UseVisualStyleBackColor=true;
      this.okButton.Click+=new EventHandler(this.okButton_Click);
      //
      // cancelButton
      //
      this.cancelButton.DialogResult=DialogResult.Cancel;
      this.cancelButton.Location=new Point(325,100);
      this.cancelButton.Name="cancelButton";
      this.cancelButton.Size=new Size(75,23);
      this.cancelButton.TabIndex=4;
      this.cancelButton.Text="Отмена";
      this.cancelButton.UseVisualStyleBackColor=true;
      //
      // Options
      //
      this.AcceptButton=this.okButton;
      this.AutoScaleDimensions=new SizeF(6F,13F);
      this.AutoScaleMode=AutoScaleMode.Font;
      this.CancelButton=this.cancelButton;
      this.ClientSize=new Size(412,135);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.userTextBox);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.currenciesTextBox);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.providerComboBox);
      this.Controls.Add(this.label1);
      this.FormBorderStyle=FormBorderStyle.FixedDialog;
      this.Icon=Properties.Resources.HB;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="Options";
      this.ShowInTaskbar=false;
      this.StartPosition=FormStartPosition.CenterScreen;
      this.Text="Опции";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
