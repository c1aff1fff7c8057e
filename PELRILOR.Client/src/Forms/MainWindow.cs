/*
 * Signs in, then hosts the client's sections and a status strip of balances and currency rates.
 * The constructor loops over the Login and SelectTablespace dialogs until it has an open
 * connection, which every view, dialog and balance lookup shares. _Load builds one view per
 * section and stores it in the Tag of its toolbar button. Checking a button swaps that view into
 * the central panel, whose ControlAdded and ControlRemoved handlers join or remove the view's
 * toolbar and merge or revert its menu. Worker threads fetch rates, check for updates and post a
 * counter record, using Invoke to reach the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

using PELRILOR.Client.Common;
using PELRILOR.Client.Common.Currency;
using PELRILOR.Client.Properties;
using PELRILOR.Client.Forms;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;

namespace PELRILOR.Client.Forms
{
  internal sealed partial class MainWindow: Form
  {
    /// <summary>
    /// Every view created in _Load, shown or not, so that Dispose can dispose all of them.
    /// </summary>
    private List<HbControl> _hb_controls=new List<HbControl>();
    /// <summary>
    /// Opened in the constructor and shared by all views and dialogs. It is disposed in
    /// MainWindow_FormClosing, before Dispose runs.
    /// </summary>
    private IHBConnection _hb_connect;
    /// <summary>
    /// Stays null when no provider's Id matches the settings. In that case no rate labels are
    /// added, and the report methods are reached only through those labels' context menu.
    /// </summary>
    private ICurrencyRatesProvider _hb_currency_rates_provider;

    public MainWindow()
    {
      InitializeComponent();

      // Retries sign-in after any ordinary error. HBException, which is also thrown when either
      // dialog is cancelled, leaves the constructor, so the window is never built. Either way the
      // connection opened on the way is closed.
      while(true)
      {
        try
        {
          Login login=new Login();
          if(login.ShowDialog()!=DialogResult.OK) throw new HBException();
          // Each attempt opens a new connection. The catch blocks dispose it when a later step
          // fails.
          this._hb_connect=new HBConnection();
          this._hb_connect.Open(login.User,login.Password);
          SelectTablespace select_tablespace=new SelectTablespace(this._hb_connect);
          if(select_tablespace.ShowDialog()!=DialogResult.OK) throw new HBException();

          // Reached only with an open connection and a chosen tablespace.
          break;
        }
        catch(HBException)
        {
          if(this._hb_connect!=null) this._hb_connect.Dispose();
          throw;
        }
        catch(Exception exc)
        {
          if(this._hb_connect!=null) this._hb_connect.Dispose();
          MessageBox.Show(exc.Message,Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Error);
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if(disposing&&(this.components!=null)) this.components.Dispose();
      // The views of the sections not shown are no children of the window.
      if(disposing) foreach(HbControl control in this._hb_controls) control.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// An error from _Load is shown with the exception's type name as caption. The window stays
    /// open with whatever sections were added before the failure.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      try
      {
        this._Load();
      }
      catch(Exception exc)
      {
        MessageBox.Show(exc.Message,exc.GetType().Name,MessageBoxButtons.OK,MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Creates one view a section and keeps it in the tag of the section's toolbar button, shows
    /// the first section and fills the balances on the status strip, then starts the currency
    /// rates, the quiet check for updates and the product counter.
    /// </summary>
    private void _Load()
    {
      this._AddSection(this.toolStripButton_expenses,PELRILOR.Client.Controls.OperationsControl.CreateExpenses(this._hb_connect));
      this._AddSection(this.toolStripButton_profits,PELRILOR.Client.Controls.OperationsControl.CreateProfits(this._hb_connect));
      this._AddSection(this.currentyToolStripButton,PELRILOR.Client.Controls.OperationsControl.CreateCurrency(this._hb_connect));
      this._AddSection(this.toolStripButton_deposits,PELRILOR.Client.Controls.OperationsControl.CreateDeposits(this._hb_connect));
      this._AddSection(this.liabilityToolStripButton,PELRILOR.Client.Controls.OperationsControl.CreateLiabilities(this._hb_connect));
      this._AddSection(this.toolStripButton_reports,new PELRILOR.Client.Controls.ReportsControl(this._hb_connect));

      // controlPanel_ControlAdded joins a view's toolbar after the panel's last row. Mono fills
      // the rows of a tool strip panel at its layout only, which has not run yet while the window
      // loads, so it is laid out first. Its rows, not Mono's flow of its strips, give its height.
      this.toolStripPanel1.AutoSize=false;
      this.toolStripPanel1.PerformLayout();
      // The click sets Checked, and toolStripButton_CheckedChanged puts the expenses view into the
      // panel. Its ControlAdded handler relies on the panel rows laid out just above.
      this.toolStripButton_expenses.PerformClick();
      this.MainWindow_RebuildStatusStrip();

      // The rates provider that the settings name, among those beside the program. Its rates come
      // from the web, so they are shown off the UI thread.
      foreach(KeyValuePair<Type,CurrencyRatesProviderAttribute> provider in CurrencyRatesProviders.Find())
        if(provider.Value.Id==Settings.Default.CurrencyRatesProvider) this._hb_currency_rates_provider=(ICurrencyRatesProvider)Activator.CreateInstance(provider.Key);
      if(this._hb_currency_rates_provider!=null)
      {
        // A semicolon list of abbreviations, with empty items dropped: "USD;;EUR" gives USD and
        // EUR.
        String[] currencies=Settings.Default.ShowCurrencies.Split(new Char[] {';'},StringSplitOptions.RemoveEmptyEntries);
        new Thread(()=>this._ShowCurrenciesRates(currencies)) {IsBackground=true}.Start();
      }
      // With false, the check stays silent unless a newer version is found.
      this._CheckUpdate(false);
      new Thread(this._AddProductCounterRecord) {IsBackground=true}.Start();
    }

    /// <summary>
    /// The Tag is what toolStripButton_CheckedChanged puts into the panel.
    /// </summary>
    private void _AddSection(ToolStripButton button,HbControl control)
    {
      // A view that changes or reloads data refreshes the balances.
      control.DataChanged+=delegate(object sender,EventArgs e)
      {
        this.MainWindow_RebuildStatusStrip();
      };
      button.Tag=control;
      this._hb_controls.Add(control);
    }

    private void exitToolStripMenuItem_Click(object sender,EventArgs e)
    {
      this.Close();
    }

    private void about_MenuItem_Click(object sender,EventArgs e)
    {
      About about=new About(this._hb_connect);
      about.ShowDialog();
    }

    /// <summary>
    /// Each remainder string is split at its first colon into a name and an amount. The amount is
    /// parsed with the invariant culture and formatted with two decimals in the current culture.
    /// For example, "USD:1234.5" adds "1,234.50 USD;   " under en-US.
    /// </summary>
    private void MainWindow_RebuildStatusStrip()
    {
      String label="Остаток: ";
      using(IHBCurrency currency=this._hb_connect.CreateCurrency())
      {
        foreach(String txt in currency.GetCurrencyRemainder())
        {
          String[] fields=txt.Split(new Char[] {':'},2,StringSplitOptions.RemoveEmptyEntries);
          label+=String.Format("{1:N2} {0};   ",fields[0],Convert.ToDouble(fields[1],System.Globalization.CultureInfo.InvariantCulture));
        }
        this.currencyRemainderStatusLabel.Text=label;
      }
    }

    /// <summary>
    /// Runs on a worker thread. Any exception stops the remaining labels silently. Labels follow
    /// the order of the requested abbreviations.
    /// </summary>
    private void _ShowCurrenciesRates(String[] currencies)
    {
      ICurrencyEntity[] currs;

      try
      {
        currs=this._hb_currency_rates_provider.GetCurrencies();

        foreach(String c in currencies)
          foreach(ICurrencyEntity curr in currs)
            if(c==curr.Abbreviation)
            {
              // Moves the start date back one day at a time until at least two daily rates fall in
              // the window, which bridges days with no published rate. A currency with fewer than
              // two rates in the year that the report shows gets no label.
              DateTime dt=this._hb_currency_rates_provider.LastCurrencyRateDailyDate(), pdt=dt;
              Dictionary<DateTime,Double> vals;
              do
              {
                pdt=pdt.AddDays(-1.0);
                vals=this._hb_currency_rates_provider.GetCurrencyRateDailyDyn(curr,pdt,dt);
              }while(vals.Count<2&&pdt>dt.AddDays(-365.0));
              if(vals.Count<2) continue;
              // The first two keys in the dictionary's enumeration become pdt and dt. The change
              // is the second key's rate minus the first's: 91.85 then 92.10 shows "USD 92.10"
              // with the tooltip "+0.25" and the up icon. An equal pair shows no icon.
              System.Collections.IEnumerator enumer=vals.Keys.GetEnumerator();
              enumer.MoveNext();
              pdt=(DateTime)enumer.Current;
              enumer.MoveNext();
              dt=(DateTime)enumer.Current;

              ToolStripStatusLabel label=new ToolStripStatusLabel(String.Format("{0} {1:N2}",curr.Abbreviation,vals[dt]));
              label.ToolTipText=(vals[dt]-vals[pdt]).ToString("N2");
              label.Image=vals[dt]-vals[pdt]==0.0?null:vals[dt]-vals[pdt]<0.0?Properties.Resources.icon_dn:Properties.Resources.icon_up;
              label.ImageScaling=ToolStripItemImageScaling.None;
              label.ImageAlign=ContentAlignment.MiddleCenter;
              label.RightToLeft=RightToLeft.Yes;
              label.Tag=curr;
              // A right click stores the label in the context menu's Tag, which
              // singleCurrencyDynToolStripMenuItem_Click reads. It opens the menu at the click
              // point, shifted by the label's bounds into status-strip coordinates.
              label.MouseUp+=delegate(object sender,MouseEventArgs e)
              {
                if(e.Button==MouseButtons.Right)
                {
                  Rectangle bounds=((ToolStripLabel)sender).Bounds;
                  contextMenuStrip1.Tag=sender;
                  contextMenuStrip1.Show(this.statusStrip1,e.X+bounds.Left,e.Y+bounds.Top);
                }
              };
              // Any difference not starting with a minus sign gets a plus, zero included, so zero
              // shows "+0.00".
              if(label.ToolTipText[0]!='-') label.ToolTipText="+"+label.ToolTipText;
              label.Margin=new Padding(5,label.Margin.Top,0,label.Margin.Bottom);
              MethodInvoker _invoker_add=delegate()
              {
                this.statusStrip1.Items.Add(label);
              };
              // The label is built on the worker thread, but the strip is changed only on the UI
              // thread. Invoke blocks until the label is added.
              if(this.statusStrip1.InvokeRequired) this.statusStrip1.Invoke(_invoker_add);
              else _invoker_add();
            }
      }
      catch(Exception)
      {
      }
    }

    /// <summary>
    /// Each currency gets the rates of the 365 days up to the provider's last daily date. Excel is
    /// started through COM.
    /// </summary>
    private void _ShowCurrenciesRatesReport(ICurrencyEntity[] curencies)
    {
      if(curencies.Length==0) return;

      DateTime dt=this._hb_currency_rates_provider.LastCurrencyRateDailyDate();
      List<Dictionary<DateTime,Double>> vals_l=new List<Dictionary<DateTime,Double>>();
      for(int i=0;i<curencies.Length;i++)
      {
        vals_l.Add(this._hb_currency_rates_provider.GetCurrencyRateDailyDyn(curencies[i],dt.AddDays(-365.0),dt));
      }

      Microsoft.Office.Interop.Excel.ApplicationClass app=null;
      try
      {
        app=new Microsoft.Office.Interop.Excel.ApplicationClass();
        Microsoft.Office.Interop.Excel.Workbook workbook=app.Workbooks.Add(Type.Missing);
        // Deletes from the last sheet down to the second, so deleting does not shift the indexes
        // still to be visited.
        for(int i=workbook.Sheets.Count;i>1;i--) ((Microsoft.Office.Interop.Excel.Worksheet)workbook.Sheets[i]).Delete();

        // Row 0 is the header. One row follows for each date of the first currency, e.g. 250 dates
        // and 2 currencies give 251x3. Another currency's cell stays empty on a date that it has
        // no rate for.
        Object[,] _values=new Object[vals_l[0].Count+1,curencies.Length+1];
        int c=0;
        Double v;
        foreach(DateTime d in vals_l[0].Keys)
        {
          if(c==0)
          {
            _values[0,0]="Дата";
            for(int j=0;j<curencies.Length;j++) _values[0,j+1]=curencies[j].Abbreviation;
            c++;
          }
          _values[c,0]=d.Date;
          for(int j=0;j<curencies.Length;j++) _values[c,j+1]=vals_l[j].TryGetValue(d,out v)?(Object)v:null;
          c++;
        }

        Microsoft.Office.Interop.Excel.Worksheet sheet=(Microsoft.Office.Interop.Excel.Worksheet)workbook.Sheets[1];
        // The zero-based array maps onto one-based cells. 251 rows by 3 columns fill A1:C251.
        Microsoft.Office.Interop.Excel.Range rng=sheet.get_Range(sheet.Cells[1,1],sheet.Cells[vals_l[0].Count+1,curencies.Length+1]);
        rng.set_Value(Microsoft.Office.Interop.Excel.XlRangeValueDataType.xlRangeValueDefault,_values);

        Microsoft.Office.Interop.Excel.Chart chart=(Microsoft.Office.Interop.Excel.Chart)workbook.Charts.Add(Type.Missing,Type.Missing,Type.Missing,Type.Missing);
        chart.ChartType=Microsoft.Office.Interop.Excel.XlChartType.xlXYScatterSmoothNoMarkers;
        // With series by columns, the first column of dates serves as the scatter's X values.
        chart.SetSourceData(rng,Microsoft.Office.Interop.Excel.XlRowCol.xlColumns);
        chart.Location(Microsoft.Office.Interop.Excel.XlChartLocation.xlLocationAsNewSheet,Type.Missing);
        chart.HasTitle=false;
      }
      finally
      {
        // Excel is made visible even when filling fails, so the partial workbook is left with the
        // user.
        if(app!=null) app.Visible=true;
      }
    }

    /// <summary>
    /// The views are disposed later, in Dispose.
    /// </summary>
    private void MainWindow_FormClosing(object sender,FormClosingEventArgs e)
    {
      this._hb_connect.Dispose();
      PELRILOR.Client.Properties.Settings.Default.Save();
    }

    /// <summary>
    /// The one section button currently checked. It is null until the first click.
    /// </summary>
    private ToolStripButton _checked_button;
    /// <summary>
    /// Unchecking the previous button raises this handler again, which returns at the first test.
    /// Controls.Clear does not dispose the old view but raises ControlRemoved for it. The new
    /// view's ControlAdded runs before Dock is set.
    /// </summary>
    private void toolStripButton_CheckedChanged(object sender,EventArgs e)
    {
      if(!((ToolStripButton)sender).Checked) return;

      if(this._checked_button!=null) this._checked_button.Checked=false;
      this._checked_button=(ToolStripButton)sender;

      this._control_panel.Controls.Clear();
      this._control_panel.Controls.Add((Control)((ToolStripButton)sender).Tag);
      ((Control)((ToolStripButton)sender).Tag).Dock=DockStyle.Fill;
    }

    /// <summary>
    /// Setting Checked to the value it already has raises no CheckedChanged, so clicking the
    /// current section does nothing.
    /// </summary>
    private void toolStripButton_Click(object sender,EventArgs e)
    {
      ((ToolStripButton)sender).Checked=true;
    }

    /// <summary>
    /// A view without a toolbar returns here, so its menu is not merged and it is not focused.
    /// </summary>
    private void controlPanel_ControlAdded(object sender,ControlEventArgs e)
    {
      if(((HbControl)e.Control).Toolbar==null) return;
      this.SuspendLayout();
      // вычисление смещений
      Control[] ctrls=this.toolStripPanel1.Rows[this.toolStripPanel1.Rows.Length-1].Controls;
      Int32 left=0, top=0;
      for(int i=0;i<ctrls.Length;i++)
      {
        left=Math.Max(left,ctrls[i].Location.X+ctrls[i].Size.Width);
        top=Math.Max(top,ctrls[i].Location.Y);
      }
      if(this.toolStripPanel1.Size.Width>left+((HbControl)e.Control).Toolbar.Width) this.toolStripPanel1.Join(((HbControl)e.Control).Toolbar,left,top);
      else this.toolStripPanel1.Join(((HbControl)e.Control).Toolbar,this.toolStripPanel1.Rows.Length);
      // The panel's height follows its rows at its layout only, which a view without a menu merge would not run.
      this.toolStripPanel1.PerformLayout();
      // мержим меню
      if(((HbControl)e.Control).Menu!=null)
      {
        // The view's items move into the main menu, and the view's own strip is hidden.
        ToolStripManager.Merge(((HbControl)e.Control).Menu,this.menuStrip1);
        ((HbControl)e.Control).Menu.Visible=false;
      }
      e.Control.Focus();
      this.ResumeLayout();
    }

    /// <summary>
    /// Undoes controlPanel_ControlAdded for the outgoing view, removing its toolbar and reverting
    /// its menu merge.
    /// </summary>
    private void controlPanel_ControlRemoved(object sender,ControlEventArgs e)
    {
      this.SuspendLayout();
      // убрать тулбар дочернего окна с тулстрипала
      if(((HbControl)e.Control).Toolbar!=null) this.toolStripPanel1.Controls.Remove(((HbControl)e.Control).Toolbar);
      // убрать меню дочернего окна
      if(((HbControl)e.Control).Menu!=null) ToolStripManager.RevertMerge(this.menuStrip1,((HbControl)e.Control).Menu);
      this.ResumeLayout();
    }

    /// <summary>
    /// Checks the next section button, wrapping from the last (index 5 of 6) to the first.
    /// </summary>
    private void nextWiToolStripMenuItem_Click(object sender,EventArgs e)
    {
      Int32 i=this.toolStrip1.Items.IndexOf(this._checked_button)+1;
      (i<this.toolStrip1.Items.Count?this.toolStrip1.Items[i]:this.toolStrip1.Items[0]).PerformClick();
    }
    /// <summary>
    /// Checks the previous section button, wrapping from the first to the last.
    /// </summary>
    private void prevWindowToolStripMenuItem_Click(object sender,EventArgs e)
    {
      Int32 i=this.toolStrip1.Items.IndexOf(this._checked_button)-1;
      (i>=0?this.toolStrip1.Items[i]:this.toolStrip1.Items[this.toolStrip1.Items.Count-1]).PerformClick();
    }
    private void changePasswordToolStripMenuItem_Click(object sender,EventArgs e)
    {
      ChangePassw dlg=new ChangePassw();
      if(dlg.ShowDialog()==DialogResult.OK)
      {
        try
        {
          // Only HBException is reported here. Other exception types are not caught in this
          // method.
          this._hb_connect.ChangePassword(dlg.Passw,dlg.NewPassw);
          MessageBox.Show("Пароль изменен",Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Information);
        }
        catch(HBException exc)
        {
          MessageBox.Show(exc.Message,Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Error);
        }
      }
    }
    /// <summary>
    /// This window reads the rates provider and the shown currencies only in _Load.
    /// </summary>
    private void optionsToolStripMenuItem_Click(object sender,EventArgs e)
    {
      Options options=new Options();
      options.ShowDialog();
    }
    /// <summary>
    /// The dialog is created on the UI thread and shown modally over this window through Invoke.
    /// showMessage decides whether the "latest version" notice and errors are shown. Errors are
    /// otherwise dropped.
    /// </summary>
    private void _CheckUpdate(Boolean showMessage)
    {
      CheckUpdateForm _dlg=new CheckUpdateForm();
      new Thread(()=>
      {
        try
        {
          if(_dlg.GetVersionsInfo())
          {
            MethodInvoker _showDlgMethod=()=>
            {
              _dlg.ShowDialog(this);
            };
            this.Invoke(_showDlgMethod);
          }
          else if(showMessage)
          {
            MethodInvoker _showMsgMethod=()=>
            {
              MessageBox.Show(this,"У Вас установлена последняя версия программного обеспечения.",Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Information);
            };
            this.Invoke(_showMsgMethod);
          }
        }
        catch(Exception exc)
        {
          if(showMessage)
          {
            MethodInvoker _showMsgMethod=()=>
            {
              MessageBox.Show(this,exc.Message,Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Error);
            };
            this.Invoke(_showMsgMethod);
          }
        }
      }).Start();      
    }

    private void checkUpdateToolStripMenuItem_Click(object sender,EventArgs e)
    {
      this._CheckUpdate(true);
    }

    /// <summary>
    /// Posts the installed version and the registry's InstanceId as a form-encoded message, then
    /// reads an XML reply. A null XmlResolver keeps the parser from fetching external resources.
    /// Any failure, including a missing registry key, is swallowed.
    /// </summary>
    private void _AddProductCounterRecord()
    {
      try
      {
        System.Net.HttpWebRequest request=(System.Net.HttpWebRequest)System.Net.WebRequest.Create(Program.DispatcherUrl);
        request.Method="POST";
        request.ContentType="application/x-www-form-urlencoded";
        request.UserAgent=Program.UserAgent;
        using(System.IO.Stream outstream=request.GetRequestStream())
        {
          using(System.IO.StreamWriter writer=new System.IO.StreamWriter(outstream))
          {
            writer.Write(
              String.Format("msg=AddProductCounterRecord&product=hb-{0}&id={1}",
                Program.InstalledVersion,
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\VELVAVEL\\HB 2.0").GetValue("InstanceId") as String
                )
              );
            writer.Close();
          }
          outstream.Close();
        }
        System.Net.HttpWebResponse response=(System.Net.HttpWebResponse)request.GetResponse();
        using(System.IO.Stream instream=response.GetResponseStream())
        {
          using(System.IO.StreamReader reader=new System.IO.StreamReader(instream))
          {
            System.Xml.XmlDocument answer=new System.Xml.XmlDocument();
            answer.XmlResolver=null;
            answer.Load(instream);
            if(answer.DocumentElement.Name!="counter") return; // server error
          }
        }
      }
      catch(Exception)
      {
      }
    }

    private void singleCurrencyDynToolStripMenuItem_Click(object sender,EventArgs e)
    {
      // The right-clicked label is kept in the menu's Tag, and its own Tag holds its currency.
      this._ShowCurrenciesRatesReport(new ICurrencyEntity[] {(ICurrencyEntity)((ToolStripStatusLabel)contextMenuStrip1.Tag).Tag});
    }

    /// <summary>
    /// Only rate labels carry an ICurrencyEntity Tag, so the report covers them in status-strip
    /// order.
    /// </summary>
    private void allCurrencyDynToolStripMenuItem_Click(object sender,EventArgs e)
    {
      List<ICurrencyEntity> ret=new List<ICurrencyEntity>();
      foreach(ToolStripItem item in this.statusStrip1.Items)
      {
        if(item.Tag is ICurrencyEntity) ret.Add((ICurrencyEntity)item.Tag);
      }
      this._ShowCurrenciesRatesReport(ret.ToArray());
    }
  }
}
