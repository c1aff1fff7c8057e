using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using PELRILOR.Client.Common;
using PELRILOR.Client.Controls.Inside;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;

namespace PELRILOR.Client.Controls
{
  /// <summary>
  /// The view of one bookkeeping section (expenses, profits, currency, deposits, liabilities): the
  /// component's listing for the whole period (IHBExpenses[null, null] and its siblings) in a grid,
  /// with a refresh button on the view's toolbar and in its menu; the expenses view adds and edits
  /// entries too.
  /// </summary>
  internal class OperationsControl: HbControl
  {
    /// <summary>
    /// Reads the section's listing through the connection into a table.
    /// </summary>
    public delegate DataTable ListingReader(IHBConnection connection);

    // Column headers for the column names that the components' listings return.
    private static readonly Dictionary<String,String> _headers=new Dictionary<String,String>(StringComparer.OrdinalIgnoreCase)
    {
      {"log_id","№"},{"date_","Дата"},{"expense_type","Вид расхода"},{"expense_name","Наименование"},
      {"expense_sum","Сумма"},{"expense_count","Количество"},{"currency","Валюта"},{"sum_","Сумма"},
      {"currency_name","Валюта"},{"currecy_name","Валюта"},{"source_sum_","Сумма источника"},
      {"source_currency_name","Валюта источника"},{"operation","Операция"},{"deposit_name","Депозит"},
      {"profit_name","Наименование"},{"contractor_name","Контрагент"},
    };

    protected readonly IHBConnection _hb_connect;
    private readonly ListingReader _reader;
    private readonly String _caption;
    protected DataGridView _grid;
    protected ToolStripButton _refresh_button;
    private ToolStripMenuItem _refresh_menu_item;

    public OperationsControl(IHBConnection connection,String caption,ListingReader reader)
    {
      this._hb_connect=connection;
      this._caption=caption;
      this._reader=reader;
      this.InitializeComponent();
    }

    #region Разделы
    public static OperationsControl CreateExpenses(IHBConnection connection)
    {
      OperationsControl control=new OperationsControl(connection,"Расходы",delegate(IHBConnection c)
      {
        using(IHBExpenses expenses=c.CreateExpenses()) return ToTable(expenses[null,null]);
      });
      // Only the expenses section enters its operations here, through AddExpense.
      control.Toolbar.Items.Insert(0,new ToolStripButton("Добавить",null,control.addExpense_Click,"_add_button"));
      control.Toolbar.Items.Insert(1,new ToolStripButton("Изменить",null,control.editExpense_Click,"_edit_button"));
      control.Toolbar.Size=control.Toolbar.GetPreferredSize(Size.Empty);
      return control;
    }

    public static OperationsControl CreateProfits(IHBConnection connection)
    {
      return new OperationsControl(connection,"Доходы",delegate(IHBConnection c)
      {
        using(IHBProfits profits=c.CreateProfits()) return ToTable(profits[null,null]);
      });
    }

    public static OperationsControl CreateCurrency(IHBConnection connection)
    {
      return new OperationsControl(connection,"Валюта",delegate(IHBConnection c)
      {
        using(IHBCurrency currency=c.CreateCurrency()) return ToTable(currency[null,null]);
      });
    }

    public static OperationsControl CreateDeposits(IHBConnection connection)
    {
      return new OperationsControl(connection,"Депозиты",delegate(IHBConnection c)
      {
        using(IHBDeposits deposits=c.CreateDeposits()) return ToTable(deposits[null,null]);
      });
    }

    public static OperationsControl CreateLiabilities(IHBConnection connection)
    {
      return new OperationsControl(connection,"Обязательства",delegate(IHBConnection c)
      {
        using(IHBLiabilities liabilities=c.CreateLiabilities()) return ToTable(liabilities[null,null]);
      });
    }
    #endregion

    public String Caption
    {
      get { return this._caption; }
    }

    public DataGridView Grid
    {
      get { return this._grid; }
    }

    /// <summary>
    /// Copies the records of a listing into a table whose columns are the records' fields. An
    /// empty listing gives an empty table without columns.
    /// </summary>
    public static DataTable ToTable(IEnumerable records)
    {
      DataTable table=new DataTable();
      foreach(IDataRecord record in records)
      {
        if(table.Columns.Count==0)
          for(int i=0;i<record.FieldCount;i++) table.Columns.Add(record.GetName(i),record.GetFieldType(i));
        Object[] values=new Object[record.FieldCount];
        record.GetValues(values);
        table.Rows.Add(values);
      }
      return table;
    }

    /// <summary>
    /// Reads the listing again and shows it. Errors are shown and leave the old rows in place.
    /// </summary>
    public void RefreshData()
    {
      try
      {
        DataTable table=this._reader(this._hb_connect);
        this._grid.DataSource=table;
        foreach(DataGridViewColumn column in this._grid.Columns)
        {
          String header;
          if(_headers.TryGetValue(column.DataPropertyName,out header)) column.HeaderText=header;
          if(column.ValueType==typeof(Double)||column.ValueType==typeof(Decimal))
          {
            column.DefaultCellStyle.Format="N2";
            column.DefaultCellStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
          }
          else if(column.ValueType==typeof(DateTime)) column.DefaultCellStyle.Format="d";
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show(exc.Message,Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Error);
      }
      this.OnDataChanged();
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // The listing is read when the section is first shown.
      this.RefreshData();
    }

    private void refresh_Click(object sender,EventArgs e)
    {
      this.RefreshData();
    }

    // Entries made with "Еще" are shown at once.
    private void addExpense_Click(object sender,EventArgs e)
    {
      using(AddExpense dialog=new AddExpense(this._hb_connect))
      {
        dialog.RowAdded+=delegate { this.RefreshData(); };
        dialog.ShowDialog(this);
      }
    }

    private void editExpense_Click(object sender,EventArgs e)
    {
      if(this._grid.CurrentRow==null) return;
      DataRowView row=(DataRowView)this._grid.CurrentRow.DataBoundItem;
      using(AddExpense dialog=new AddExpense(this._hb_connect,Convert.ToInt32(row["log_id"]),(DateTime)row["date_"],(String)row["expense_type"],
        (String)row["expense_name"],Convert.ToDouble(row["expense_count"]),Convert.ToDouble(row["expense_sum"]),(String)row["currency"]))
      {
        if(dialog.ShowDialog(this)==DialogResult.OK) this.RefreshData();
      }
    }

    private void InitializeComponent()
    {
      this._grid=new DataGridView();
      this._refresh_button=new ToolStripButton();
      this._refresh_menu_item=new ToolStripMenuItem();
      ToolStripMenuItem section_menu_item=new ToolStripMenuItem();
      this.Toolbar=new ToolStrip();
      this.Menu=new MenuStrip();
      ((System.ComponentModel.ISupportInitialize)this._grid).BeginInit();
      this.SuspendLayout();
      //
      // _grid
      //
      this._grid.AllowUserToAddRows=false;
      this._grid.AllowUserToDeleteRows=false;
      this._grid.AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill;
      this._grid.BackgroundColor=SystemColors.Window;
      this._grid.ColumnHeadersHeightSizeMode=DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this._grid.Dock=DockStyle.Fill;
      this._grid.MultiSelect=false;
      this._grid.Name="_grid";
      this._grid.ReadOnly=true;
      this._grid.RowHeadersVisible=false;
      this._grid.SelectionMode=DataGridViewSelectionMode.FullRowSelect;
      this._grid.TabIndex=0;
      //
      // _refresh_button
      //
      this._refresh_button.DisplayStyle=ToolStripItemDisplayStyle.Text;
      this._refresh_button.Name="_refresh_button";
      this._refresh_button.Text="Обновить";
      this._refresh_button.Click+=new EventHandler(this.refresh_Click);
      //
      // Toolbar
      //
      this.Toolbar.Dock=DockStyle.None;
      this.Toolbar.Items.AddRange(new ToolStripItem[] {this._refresh_button});
      this.Toolbar.Name="toolbar_"+this._caption;
      this.Toolbar.Text=this._caption;
      // Sized to its buttons now: Mono's tool strip panel places a joined strip by its size.
      this.Toolbar.Size=this.Toolbar.GetPreferredSize(Size.Empty);
      //
      // _refresh_menu_item
      //
      this._refresh_menu_item.Name="_refresh_menu_item";
      this._refresh_menu_item.ShortcutKeys=Keys.F5;
      this._refresh_menu_item.Text="Обновить";
      this._refresh_menu_item.Click+=new EventHandler(this.refresh_Click);
      //
      // section_menu_item: merged after the main menu's "Окно"
      //
      section_menu_item.DropDownItems.AddRange(new ToolStripItem[] {this._refresh_menu_item});
      section_menu_item.MergeAction=MergeAction.Insert;
      section_menu_item.MergeIndex=2;
      section_menu_item.Name="section_menu_item";
      section_menu_item.Text=this._caption;
      //
      // Menu
      //
      this.Menu.Items.AddRange(new ToolStripItem[] {section_menu_item});
      this.Menu.Name="menu_"+this._caption;
      this.Menu.Visible=false;
      //
      // OperationsControl
      //
      this.Controls.Add(this._grid);
      // The merged items stay owned by the hidden menu strip, and Mono ties their shortcuts to the
      // window that holds it.
      this.Controls.Add(this.Menu);
      this.Name="OperationsControl";
      this.Size=new Size(600,300);
      ((System.ComponentModel.ISupportInitialize)this._grid).EndInit();
      this.ResumeLayout(false);
    }
  }
}
