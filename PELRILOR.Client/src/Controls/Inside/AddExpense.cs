/*
 * A dialog that records one expense (date, type, name, count, sum, currency) through an
 * IHBConnection, either adding new entries or editing an existing one. The constructor loads
 * expense types and names into a typed data set. Two chained binding sources make the name list
 * show only names of the selected type, while currencies go into a plain item list. Exec sends the
 * entry through a fresh expenses object; in insert mode each add raises RowAdded with the new id
 * and clears count and sum for the next entry. The Create buttons add a type, name or currency,
 * reload the lists and reselect the new value, and database, HB and COM errors are shown in a
 * message box instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PELRILOR.Client.Data;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;

namespace PELRILOR.Client.Controls.Inside
{
   internal sealed class AddExpense : Form
   {
      /// <summary>
      /// Kept for the form's lifetime; every operation opens its own expenses or currency object
      /// from it and disposes it straight after.
      /// </summary>
      private IHBConnection _hb_connect;
      /// <summary>
      /// Starts as Insert, the enum's first member with value 0, because fields default to zero;
      /// only the update constructor sets Update.
      /// </summary>
      private ActionType _action;

      private IContainer components;
      private Label label1;
      private Label label2;
      private Label label3;
      private Label label4;
      private Label label5;
      private Button CreateType_button;
      private Button CreateName_button;
      private Button cancel_button;
      private ContextMenuStrip contextMenuStrip1;
      private ToolStripMenuItem FindTypeExpenses_MenuItem;
      private ComboBox Type_comboBox;
      private DateTimePicker dateTimePicker1;
      private ComboBox Name_comboBox;
      private Button next_button;
      private Button ok_button;
      private CheckBox MulOfExpense_checkBox;
      private Button createCurrencyButton;
      private ComboBox currencyComboBox;
      private Label label6;
      /// <summary>
      /// Lists the type rows of hbDataSet sorted by describe, and is the parent of the name binding
      /// source.
      /// </summary>
      private BindingSource expensestypesBindingSource;
      private HbDataSet hbDataSet;
      /// <summary>
      /// Bound through the type-to-name relation, so its current list holds only the names of the
      /// type row that is current in expensestypesBindingSource.
      /// </summary>
      private BindingSource fKExpensestypesExpensesnamesBindingSource;
      private NumericControl countNumericControl;
      private NumericControl expenseNumericControl;
      
      // Конструктор формы
      public AddExpense(IHBConnection connection)
      {
         // Must run first, since Fill and FillCurrency work on the data set, binding sources and
         // combo boxes it creates.
         InitializeComponent();
         // запоминаем подключение
         _hb_connect = connection;
         
         // Заполняем список комбобоксов
         Fill();
         // Заполняем комбобокс валюты
         FillCurrency();

         // Задаем валюту
         // The list is empty when loading the currencies failed.
         if (currencyComboBox.Items.Count > 0)
            currencyComboBox.SelectedIndex = 0;
      }

      // Конструктор формы для обновления данных 
      public AddExpense(IHBConnection connection, int logId, DateTime date, string expenseType, string expenseName, double count, double sum, string currency) : this(connection)
      {
         // Tag carries the log id that Exec casts back with (int)Tag when it calls Edit.
         _action = ActionType.Update;
         Tag = logId;

         dateTimePicker1.Value = date;
         // Mono fills the bound lists only when the form has a binding context, as a shown form does.
         BindingContext = new BindingContext();
         // The type is set before the name because the name list is bound through the type
         // relation and only holds names of the current type. FindString matches by prefix, which
         // suits the types that the list sorts; the names and currencies come in the database's
         // order and are matched whole. Both return -1 when nothing matches, which leaves the box
         // with no selection.
         Type_comboBox.SelectedIndex = Type_comboBox.FindString(expenseType);
         Name_comboBox.SelectedIndex = Name_comboBox.FindStringExact(expenseName);
         countNumericControl.Value = count;
         expenseNumericControl.Value = sum;
         currencyComboBox.SelectedIndex = currencyComboBox.FindStringExact(currency);

         Text = "Править расходную операцию";
         // In update mode OK is enabled at once, and Enter is routed to OK instead of the "Еще"
         // button that InitializeComponent sets as AcceptButton.
         next_button.Visible = false;
         ok_button.Enabled = true;
         AcceptButton = ok_button;
      }

      // Заполняет список вида и наименований расходов
      private void Fill()
      {
         // Name rows point to type rows through the relation, so the children are cleared before
         // their parents.
         hbDataSet.Expenses_names.Clear();
         hbDataSet.Expenses_types.Clear();
         
         try
         {            
            using (IHBExpenses expenses = _hb_connect.CreateExpenses())
            {
               foreach (IDataRecord dataRecord in expenses.ExpensesTypes)
                  hbDataSet.Expenses_types.AddExpenses_typesRow((string)dataRecord["name_"], (string)dataRecord["describe_"]);
               // Types are loaded first so that FindBytype_id can find the parent row for each
               // name's type_ value.
               foreach (IDataRecord dataRecord in expenses.ExpensesNames)
                  hbDataSet.Expenses_names.AddExpenses_namesRow((string)dataRecord["name_"], hbDataSet.Expenses_types.FindBytype_id((string)dataRecord["type_"]), (string)dataRecord["describe_"]);
            }                              
            // Mono reports no change of the current type when the list goes from empty to its
            // first row, so the name list bound through the relation is read again here.
            expensestypesBindingSource.ResetBindings(true);
         }
         catch (DbException dbEx)
         {
            // Any rows read before the failure stay in the data set.
            MessageBox.Show(dbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         catch (COMException comEx)
         {
            MessageBox.Show(comEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
      }

      // Заполняет список валют
      private void FillCurrency()
      {
         // Items are the raw first-column values; ExpenseCurrency turns the selected one back into
         // a string.
         currencyComboBox.Items.Clear();

         try
         {
            using (IHBCurrency currency = _hb_connect.CreateCurrency())
            {
               foreach (IDataRecord dataRecord in currency.CurrencyNames)
                  currencyComboBox.Items.Add(dataRecord[0]);
            }
         }
         catch (DbException dbEx)
         {
            MessageBox.Show(dbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         catch (COMException comEx)
         {
            MessageBox.Show(comEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
      }

      // Добавление или изменение расхода
      // False when the database refuses the entry; the error has then been shown.
      private bool Exec()
      {
         try
         {            
            using (IHBExpenses expenses = _hb_connect.CreateExpenses())
            {
               switch (_action)
               {
                  case ActionType.Insert:                     
                     // next_button.Enabled is the completeness check from Input_ValueChanged; when
                     // it is false nothing is saved, yet Exec still returns true.
                     if (next_button.Enabled)
                     {
                        // Add returns the new entry's id, which is passed on to RowAdded
                        // subscribers.
                        int expenseId = expenses.Add(ExpenseDate, ExpenseType, ExpenseName, ExpenseSum, ExpenseCount, ExpenseCurrency);
                        if (RowAdded != null)
                           RowAdded(this, new AddExpenseEventArgs(expenseId));

                        //Перемещаем курсор фокуса в поле "Наименование расхода" и сбрасываем количество и сумму
                        Name_comboBox.Select();
                        // Zero count and sum fail the "> 0" test in Input_ValueChanged, so the
                        // next entry needs fresh values before it can be saved. Date, type, name
                        // and currency stay as they are.
                        countNumericControl.Value = 0;
                        expenseNumericControl.Value = 0;
                        MulOfExpense_checkBox.Checked = false;
                     }
                     break;

                  case ActionType.Update:                                          
                     // Edits the entry whose id the update constructor stored in Tag.
                     expenses.Edit((int)Tag, ExpenseDate, ExpenseType, ExpenseName, ExpenseSum, ExpenseCount, ExpenseCurrency);
                     break;
               }
            }
            return true;
         }
         catch (DbException dbEx)
         {
            MessageBox.Show(dbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         catch (HBException hbEx)
         {
            MessageBox.Show(hbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         catch (COMException comEx)
         {
            MessageBox.Show(comEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
         }
         // Reached only after one of the caught exceptions, whose message has already been shown.
         return false;
      }

      // Обработка смены вида расходов
      private void Type_comboBox_SelectedValueChanged(object sender, EventArgs e)
      {
         // SelectedItem is null when the type list is empty or a search found no match. Disabling
         // the create-name button here guards CreateName_button_Click, which casts the selected
         // type.
         Name_comboBox.Enabled = Type_comboBox.SelectedItem != null;
         CreateName_button.Enabled = Type_comboBox.SelectedItem != null;
      }
      
      // Обработка событий изменения данных
      private void Input_ValueChanged(object sender, EventArgs e)
      {
         // Handles the name box's SelectedValueChanged and both numeric controls' ValueChanged.
         // The non-short-circuit & evaluates all three tests, with the same result as &&. Example:
         // name text present, count 2, sum 0 gives false, so both buttons are disabled.
         ok_button.Enabled= next_button.Enabled = Name_comboBox.Text.Length > 0 & countNumericControl.Value > 0 & expenseNumericControl.Value > 0;
      }

      private void next_button_Click(object sender, EventArgs e)
      {
         // The result is not checked: after a failure the error has been shown and the input is
         // left for correction.
         Exec();
         Name_comboBox.Select();
      }

      // Обработка закрытия формы при нажатии клавиши ОК
      private void ok_button_Click(object sender, EventArgs e)
      {
         // Closing comes from the button's DialogResult, which a failed save takes back, so the
         // dialog stays with its input.
         if (!Exec())
            DialogResult = DialogResult.None;
      }

      //Событие добавления вида расходов
      private void CreateType_button_Click(object sender, EventArgs e)
      {
         //создаем новую форму EditBox
         EditBox editBox = new EditBox("Добавить вид расходов");
         //вносим данные от формы EditBox
         if (editBox.ShowDialog() == DialogResult.OK)
         {
            try
            {
               using(IHBExpenses expenses = _hb_connect.CreateExpenses())
               {
                  // Only the text from the dialog is passed; Fill then reloads every type and
                  // name.
                  expenses.AddExpensesType(editBox.Value);
               }
               //Перезаполняем список комбобоксов
               Fill();
               //Задаем для комбобокса выбор созданого значения
               Type_comboBox.SelectedIndex = Type_comboBox.FindString(editBox.Value);
            }
            catch (DbException dbEx)
            {
               MessageBox.Show(dbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (HBException hbEx)
            {
               MessageBox.Show(hbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (COMException comEx)
            {
               MessageBox.Show(comEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
         }
      }

      //Событие добавления наименования расходов
      private void CreateName_button_Click(object sender, EventArgs e)
      {
         //создаем новую форму EditBox
         EditBox editBox = new EditBox("Добавить наименование расходов");
         //вносим данные от формы EditBox
         if (editBox.ShowDialog() == DialogResult.OK)
         {
            try
            {
               // The type text is read before Fill, because Fill clears the data set and the
               // selection with it. The saved text reselects the type afterwards.
               string expenseType = ((DataRowView)Type_comboBox.SelectedItem).Row["describe"].ToString();
               using(IHBExpenses expenses = _hb_connect.CreateExpenses())
               {
                  expenses.AddExpensesName(editBox.Value, expenseType);
               }
               //Перезаполняем список комбобоксов
               Fill();
               //Задаем для комбобокса выбор созданого значения
               Type_comboBox.SelectedIndex = Type_comboBox.FindString(expenseType);
               //Задаем для комбобокса выбор созданого значения
               Name_comboBox.SelectedIndex = Name_comboBox.FindStringExact(editBox.Value);
            }
            catch (DbException dbEx)
            {
               MessageBox.Show(dbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (HBException hbEx)
            {
               MessageBox.Show(hbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (COMException comEx)
            {
               MessageBox.Show(comEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
         }
      }

      //Событие на добавление новой валюты
      private void CreateCurrencyButton_Click(object sender, EventArgs e)
      {
         //создаем новую форму EditBox
         EditBox editBox = new EditBox("Добавить валюту");
         //вносим данные от формы EditBox
         if (editBox.ShowDialog() == DialogResult.OK)
         {
            try
            {
               using(IHBCurrency currency = _hb_connect.CreateCurrency())
               {
                  currency.AddCurrencyName(editBox.Value);
               }
               //Перезаполняем список комбобокса
               FillCurrency();
               //Задаем для комбобокса выбор созданого значения
               currencyComboBox.SelectedIndex = currencyComboBox.FindStringExact(editBox.Value);
            }
            catch (DbException dbEx)
            {
               MessageBox.Show(dbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (HBException hbEx)
            {
               MessageBox.Show(hbEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (COMException comEx)
            {
               MessageBox.Show(comEx.Message, Program.Logo, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
         }
      }

      // Выводит окно с поиском по введенным символам
      private void ComboBox_KeyPress(object sender, KeyPressEventArgs e)
      {
         // Opens a new non-modal FindComboBox on every key press, passing the combo box that got
         // the key and the typed character.
         FindComboBox findForComboBox = new FindComboBox((ComboBox)sender, e.KeyChar);
         findForComboBox.Show();
      }

      private void FindTypeExpenses_MenuItem_Click(object sender, EventArgs e)
      {
         FindExpensesType findType = new FindExpensesType(hbDataSet);
         if (findType.ShowDialog() == DialogResult.OK)
         {
            // Find returns the index of the row with that type_id in the sorted view, and making
            // it current switches the name list to that type's names.
            expensestypesBindingSource.Position = expensestypesBindingSource.Find("type_id", findType.ExpenseTypeId);
            fKExpensestypesExpensesnamesBindingSource.Position = 0;
            // Steps through the names from the first until the row whose name_id equals the chosen
            // id is current.
            while (fKExpensestypesExpensesnamesBindingSource.Current != null && !((DataRowView)fKExpensestypesExpensesnamesBindingSource.Current).Row["name_id"].Equals(findType.ExpenseNameId))
               fKExpensestypesExpensesnamesBindingSource.MoveNext();
         }
      }

      /// <summary>
      /// Raised by Exec after each add, with AddExpenseEventArgs carrying the new id; subscribers
      /// must cast e to read it.
      /// </summary>
      public event EventHandler RowAdded;

      // Свойства для доступа к параметрам расхода
      public DateTime ExpenseDate
      {
         // Drops the time part, so only the calendar date is saved.
         get { return dateTimePicker1.Value.Date; }
      }

      public string ExpenseType
      {
         // Reads the describe column of the selected type row, the same text the combo box
         // displays.
         get { return ((DataRowView)Type_comboBox.SelectedItem).Row["describe"].ToString(); }
      }

      public string ExpenseName
      {
         get { return ((DataRowView)Name_comboBox.SelectedItem).Row["describe"].ToString(); }
      }

      public double ExpenseSum
      {
         get
         {
            // Example: count 3 and cost 2.5 give 7.5 when the box is checked, and 2.5 when it is
            // not.
            if (MulOfExpense_checkBox.Checked)
               return expenseNumericControl.Value * ExpenseCount;
            return expenseNumericControl.Value;
         }
      }

      public double ExpenseCount
      {
         get { return countNumericControl.Value; }
      }

      public string ExpenseCurrency
      {
         // With no currency selected it is empty, which the database refuses.
         get { return Convert.ToString(currencyComboBox.SelectedItem); }
      }

      /// <summary>
      /// components owns the binding sources and the context menu created with it, so disposing it
      /// releases them.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
            components.Dispose();
         base.Dispose(disposing);
      }

      /// <summary>
      /// Builds and places the controls and wires their events. The type and name boxes are bound
      /// to the data set, and OK closes with DialogResult.OK while Cancel closes with Cancel. "Еще"
      /// is set as the accept button, so Enter in insert mode saves and keeps the dialog open.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new Container();
         this.label1 = new Label();
         this.dateTimePicker1 = new DateTimePicker();
         this.Type_comboBox = new ComboBox();
         this.contextMenuStrip1 = new ContextMenuStrip(this.components);
         this.FindTypeExpenses_MenuItem = new ToolStripMenuItem();
         this.expensestypesBindingSource = new BindingSource(this.components);
         this.hbDataSet = new HbDataSet();
         this.Name_comboBox = new ComboBox();
         this.fKExpensestypesExpensesnamesBindingSource = new BindingSource(this.components);
         this.label2 = new Label();
         this.label3 = new Label();
         this.label4 = new Label();
         this.label5 = new Label();
         this.CreateType_button = new Button();
         this.CreateName_button = new Button();
         this.MulOfExpense_checkBox = new CheckBox();
         this.ok_button = new Button();
         this.cancel_button = new Button();
         this.next_button = new Button();
         this.currencyComboBox = new ComboBox();
         this.createCurrencyButton = new Button();
         this.label6 = new Label();
         this.countNumericControl = new NumericControl();
         this.expenseNumericControl = new NumericControl();
         this.contextMenuStrip1.SuspendLayout();
         ((ISupportInitialize)this.expensestypesBindingSource).BeginInit();
         ((ISupportInitialize)this.hbDataSet).BeginInit();
         ((ISupportInitialize)this.fKExpensestypesExpensesnamesBindingSource).BeginInit();
         this.SuspendLayout();
         // 
         // label1
         // 
         this.label1.AutoSize = true;
         this.label1.Location = new Point(80, 16);
         this.label1.Name = "label1";
         this.label1.Size = new Size(33, 13);
         this.label1.TabIndex = 15;
         this.label1.Text = "Дата";
         // 
         // dateTimePicker1
         // 
         this.dateTimePicker1.Format = DateTimePickerFormat.Short;
         this.dateTimePicker1.Location = new Point(119, 12);
         this.dateTimePicker1.Name = "dateTimePicker1";
         this.dateTimePicker1.Size = new Size(145, 20);
         this.dateTimePicker1.TabIndex = 12;
         // 
         // Type_comboBox
         // 
         this.Type_comboBox.ContextMenuStrip = this.contextMenuStrip1;
         this.Type_comboBox.DataSource = this.expensestypesBindingSource;
         this.Type_comboBox.DisplayMember = "describe";
         this.Type_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
         this.Type_comboBox.FormattingEnabled = true;
         this.Type_comboBox.Location = new Point(119, 38);
         this.Type_comboBox.MaxDropDownItems = 15;
         this.Type_comboBox.Name = "Type_comboBox";
         this.Type_comboBox.Size = new Size(145, 21);
         this.Type_comboBox.TabIndex = 0;
         this.Type_comboBox.ValueMember = "type_id";
         this.Type_comboBox.SelectedValueChanged += new EventHandler(this.Type_comboBox_SelectedValueChanged);
         this.Type_comboBox.KeyPress += new KeyPressEventHandler(this.ComboBox_KeyPress);
         // 
         // contextMenuStrip1
         // 
         this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.FindTypeExpenses_MenuItem });
         this.contextMenuStrip1.Name = "contextMenuStrip1";
         this.contextMenuStrip1.Size = new Size(283, 48);
         // 
         // FindTypeExpenses_MenuItem
         // 
         this.FindTypeExpenses_MenuItem.Image = Properties.Resources.FindHS;
         this.FindTypeExpenses_MenuItem.Name = "FindTypeExpenses_MenuItem";
         this.FindTypeExpenses_MenuItem.Size = new Size(282, 22);
         this.FindTypeExpenses_MenuItem.Text = "Найти вид расходов по наименованию";
         this.FindTypeExpenses_MenuItem.Click += new EventHandler(this.FindTypeExpenses_MenuItem_Click);
         // 
         // expensestypesBindingSource
         // 
         this.expensestypesBindingSource.AllowNew = false;
         this.expensestypesBindingSource.DataMember = "Expenses_types";
         this.expensestypesBindingSource.DataSource = this.hbDataSet;
         // 
         // hbDataSet
         // 
         this.hbDataSet.DataSetName = "HbDataSet";
         this.hbDataSet.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
         // 
         // Name_comboBox
         // 
         this.Name_comboBox.ContextMenuStrip = this.contextMenuStrip1;
         this.Name_comboBox.DataSource = this.fKExpensestypesExpensesnamesBindingSource;
         this.Name_comboBox.DisplayMember = "describe";
         this.Name_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
         this.Name_comboBox.Enabled = false;
         this.Name_comboBox.FormattingEnabled = true;
         this.Name_comboBox.Location = new Point(119, 65);
         this.Name_comboBox.MaxDropDownItems = 15;
         this.Name_comboBox.Name = "Name_comboBox";
         this.Name_comboBox.Size = new Size(145, 21);
         this.Name_comboBox.TabIndex = 2;
         this.Name_comboBox.ValueMember = "name_id";
         this.Name_comboBox.SelectedValueChanged += new EventHandler(this.Input_ValueChanged);
         this.Name_comboBox.KeyPress += new KeyPressEventHandler(this.ComboBox_KeyPress);
         // 
         // fKExpensestypesExpensesnamesBindingSource
         // 
         this.fKExpensestypesExpensesnamesBindingSource.DataSource = this.expensestypesBindingSource;
         // 
         // label2
         // 
         this.label2.AutoSize = true;
         this.label2.Location = new Point(43, 41);
         this.label2.Name = "label2";
         this.label2.Size = new Size(70, 13);
         this.label2.TabIndex = 16;
         this.label2.Text = "Вид расхода";
         // 
         // label3
         // 
         this.label3.AutoSize = true;
         this.label3.Location = new Point(12, 68);
         this.label3.Name = "label3";
         this.label3.Size = new Size(101, 13);
         this.label3.TabIndex = 17;
         this.label3.Text = "Название расхода";
         // 
         // label4
         // 
         this.label4.AutoSize = true;
         this.label4.Location = new Point(47, 95);
         this.label4.Name = "label4";
         this.label4.Size = new Size(66, 13);
         this.label4.TabIndex = 18;
         this.label4.Text = "Количество";
         // 
         // label5
         // 
         this.label5.AutoSize = true;
         this.label5.Location = new Point(63, 121);
         this.label5.Name = "label5";
         this.label5.Size = new Size(50, 13);
         this.label5.TabIndex = 19;
         this.label5.Text = "Затраты";
         // 
         // CreateType_button
         // 
         this.CreateType_button.Location = new Point(270, 36);
         this.CreateType_button.Name = "CreateType_button";
         this.CreateType_button.Size = new Size(75, 23);
         this.CreateType_button.TabIndex = 1;
         this.CreateType_button.Text = "Создать";
         this.CreateType_button.UseVisualStyleBackColor = true;
         this.CreateType_button.Click += new EventHandler(this.CreateType_button_Click);
         // 
         // CreateName_button
         // 
         this.CreateName_button.Enabled = false;
         this.CreateName_button.Location = new Point(270, 63);
         this.CreateName_button.Name = "CreateName_button";
         this.CreateName_button.Size = new Size(75, 23);
         this.CreateName_button.TabIndex = 3;
         this.CreateName_button.Text = "Создать";
         this.CreateName_button.UseVisualStyleBackColor = true;
         this.CreateName_button.Click += new EventHandler(this.CreateName_button_Click);
         // 
         // MulOfExpense_checkBox
         // 
         this.MulOfExpense_checkBox.AutoSize = true;
         this.MulOfExpense_checkBox.Location = new Point(270, 120);
         this.MulOfExpense_checkBox.Name = "MulOfExpense_checkBox";
         this.MulOfExpense_checkBox.Size = new Size(130, 17);
         this.MulOfExpense_checkBox.TabIndex = 6;
         this.MulOfExpense_checkBox.Text = "Умножить на кол-во";
         this.MulOfExpense_checkBox.UseVisualStyleBackColor = true;
         // 
         // ok_button
         // 
         this.ok_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
         this.ok_button.DialogResult = DialogResult.OK;
         this.ok_button.Enabled = false;
         this.ok_button.Location = new Point(87, 174);
         this.ok_button.Name = "ok_button";
         this.ok_button.Size = new Size(75, 23);
         this.ok_button.TabIndex = 10;
         this.ok_button.Text = "ОК";
         this.ok_button.UseVisualStyleBackColor = true;
         this.ok_button.Click += new EventHandler(this.ok_button_Click);
         // 
         // cancel_button
         // 
         this.cancel_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
         this.cancel_button.DialogResult = DialogResult.Cancel;
         this.cancel_button.Location = new Point(168, 174);
         this.cancel_button.Name = "cancel_button";
         this.cancel_button.Size = new Size(75, 23);
         this.cancel_button.TabIndex = 11;
         this.cancel_button.Text = "Отмена";
         this.cancel_button.UseVisualStyleBackColor = true;
         // 
         // next_button
         // 
         this.next_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
         this.next_button.Enabled = false;
         this.next_button.Location = new Point(249, 174);
         this.next_button.Name = "next_button";
         this.next_button.Size = new Size(75, 23);
         this.next_button.TabIndex = 9;
         this.next_button.Text = "Еще";
         this.next_button.UseVisualStyleBackColor = true;
         this.next_button.Click += new EventHandler(this.next_button_Click);
         // 
         // currencyComboBox
         // 
         this.currencyComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
         this.currencyComboBox.FormattingEnabled = true;
         this.currencyComboBox.Location = new Point(119, 144);
         this.currencyComboBox.Name = "currencyComboBox";
         this.currencyComboBox.Size = new Size(145, 21);
         this.currencyComboBox.TabIndex = 7;
         // 
         // createCurrencyButton
         // 
         this.createCurrencyButton.Location = new Point(270, 142);
         this.createCurrencyButton.Name = "createCurrencyButton";
         this.createCurrencyButton.Size = new Size(75, 23);
         this.createCurrencyButton.TabIndex = 8;
         this.createCurrencyButton.Text = "Создать";
         this.createCurrencyButton.UseVisualStyleBackColor = true;
         this.createCurrencyButton.Click += new EventHandler(this.CreateCurrencyButton_Click);
         // 
         // label6
         // 
         this.label6.AutoSize = true;
         this.label6.Location = new Point(68, 147);
         this.label6.Name = "label6";
         this.label6.Size = new Size(45, 13);
         this.label6.TabIndex = 20;
         this.label6.Text = "Валюта";
         // 
         // countNumericControl
         // 
         this.countNumericControl.BackColor = SystemColors.Window;
         this.countNumericControl.Location = new Point(119, 92);
         this.countNumericControl.Name = "countNumericControl";
         this.countNumericControl.ReadOnly = true;
         this.countNumericControl.Size = new Size(145, 20);
         this.countNumericControl.TabIndex = 4;
         this.countNumericControl.TextAlign = HorizontalAlignment.Right;
         this.countNumericControl.Value = 0;
         this.countNumericControl.ValueChanged += new EventHandler(this.Input_ValueChanged);
         // 
         // expenseNumericControl
         // 
         this.expenseNumericControl.BackColor = SystemColors.Window;
         this.expenseNumericControl.Location = new Point(119, 118);
         this.expenseNumericControl.Name = "expenseNumericControl";
         this.expenseNumericControl.ReadOnly = true;
         this.expenseNumericControl.Size = new Size(145, 20);
         this.expenseNumericControl.TabIndex = 5;
         this.expenseNumericControl.TextAlign = HorizontalAlignment.Right;
         this.expenseNumericControl.Value = 0;
         this.expenseNumericControl.ValueChanged += new EventHandler(this.Input_ValueChanged);
         // 
         // AddExpense
         // 
         this.AcceptButton = this.next_button;
         this.AutoScaleDimensions = new SizeF(6F, 13F);
         this.AutoScaleMode = AutoScaleMode.Font;
         this.CancelButton = this.cancel_button;
         this.ClientSize = new Size(411, 209);
         this.Controls.Add(this.expenseNumericControl);
         this.Controls.Add(this.countNumericControl);
         this.Controls.Add(this.label6);
         this.Controls.Add(this.createCurrencyButton);
         this.Controls.Add(this.currencyComboBox);
         this.Controls.Add(this.next_button);
         this.Controls.Add(this.cancel_button);
         this.Controls.Add(this.MulOfExpense_checkBox);
         this.Controls.Add(this.CreateName_button);
         this.Controls.Add(this.ok_button);
         this.Controls.Add(this.CreateType_button);
         this.Controls.Add(this.label5);
         this.Controls.Add(this.label4);
         this.Controls.Add(this.label3);
         this.Controls.Add(this.label2);
         this.Controls.Add(this.Name_comboBox);
         this.Controls.Add(this.Type_comboBox);
         this.Controls.Add(this.dateTimePicker1);
         this.Controls.Add(this.label1);
         this.FormBorderStyle = FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "AddExpense";
         this.ShowInTaskbar = false;
         this.StartPosition = FormStartPosition.CenterParent;
         this.Text = "Добавить расходную операцию";
         this.contextMenuStrip1.ResumeLayout(false);
         ((ISupportInitialize)this.expensestypesBindingSource).EndInit();
         ((ISupportInitialize)this.hbDataSet).EndInit();
         // After the data set's EndInit: before it Mono has no list to sort and drops the relation.
         this.expensestypesBindingSource.Sort = "describe";
         this.fKExpensestypesExpensesnamesBindingSource.DataMember = "FK_Expenses_types_Expenses_names";
         ((ISupportInitialize)this.fKExpensestypesExpensesnamesBindingSource).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      /// <summary>
      /// Chooses in Exec whether Add or Edit is called.
      /// </summary>
      private enum ActionType
      {
         Insert,
         Update
      }

      // Аргументы события RowAdded
      internal sealed class AddExpenseEventArgs : EventArgs
      {
         /// <summary>
         /// Holds the id that the expenses object's Add returned for the new entry.
         /// </summary>
         private int _log_id;

         public AddExpenseEventArgs(int expenseId)
         {
            _log_id = expenseId;
         }

         public int ExpenseId
         {
            get { return _log_id; }
         }
      }
   }
}
