using System;
using System.Data;

namespace PELRILOR.Client.Data
{
   /// <summary>
   /// The typed data set behind the lists of AddExpense: the expense types (type_id is the account
   /// code '20.x', describe its text) and their names (name_id '20.x.y', type_id of the type,
   /// describe), joined by the relation FK_Expenses_types_Expenses_names that the name list is
   /// bound through.
   /// </summary>
   internal class HbDataSet : DataSet
   {
      public const string RelationName = "FK_Expenses_types_Expenses_names";

      private Expenses_typesDataTable tableExpenses_types;
      private Expenses_namesDataTable tableExpenses_names;

      public HbDataSet()
      {
         DataSetName = "HbDataSet";
         tableExpenses_types = new Expenses_typesDataTable();
         tableExpenses_names = new Expenses_namesDataTable();
         Tables.Add(tableExpenses_types);
         Tables.Add(tableExpenses_names);
         // The foreign key keeps names from pointing at a type that is not in the set; a name
         // row whose type was not found keeps a null type_id.
         Relations.Add(new DataRelation(RelationName, tableExpenses_types.type_idColumn, tableExpenses_names.type_idColumn));
      }

      public Expenses_typesDataTable Expenses_types
      {
         get { return tableExpenses_types; }
      }

      public Expenses_namesDataTable Expenses_names
      {
         get { return tableExpenses_names; }
      }

      // Таблица видов расходов
      internal sealed class Expenses_typesDataTable : DataTable
      {
         private DataColumn columntype_id;

         public Expenses_typesDataTable() : base("Expenses_types")
         {
            columntype_id = Columns.Add("type_id", typeof(string));
            Columns.Add("describe", typeof(string));
            columntype_id.AllowDBNull = false;
            columntype_id.Unique = true;
            PrimaryKey = new DataColumn[] { columntype_id };
         }

         public DataColumn type_idColumn
         {
            get { return columntype_id; }
         }

         public Expenses_typesRow AddExpenses_typesRow(string type_id, string describe)
         {
            Expenses_typesRow row = (Expenses_typesRow)NewRow();
            row.ItemArray = new object[] { type_id, describe };
            Rows.Add(row);
            return row;
         }

         // Ищет вид расходов по коду; null, когда такого нет
         public Expenses_typesRow FindBytype_id(string type_id)
         {
            return (Expenses_typesRow)Rows.Find(type_id);
         }

         protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
         {
            return new Expenses_typesRow(builder);
         }

         protected override Type GetRowType()
         {
            return typeof(Expenses_typesRow);
         }
      }

      // Таблица наименований расходов
      internal sealed class Expenses_namesDataTable : DataTable
      {
         private DataColumn columnname_id;
         private DataColumn columntype_id;

         public Expenses_namesDataTable() : base("Expenses_names")
         {
            columnname_id = Columns.Add("name_id", typeof(string));
            columntype_id = Columns.Add("type_id", typeof(string));
            Columns.Add("describe", typeof(string));
            columnname_id.AllowDBNull = false;
            columnname_id.Unique = true;
            PrimaryKey = new DataColumn[] { columnname_id };
         }

         public DataColumn type_idColumn
         {
            get { return columntype_id; }
         }

         /// <summary>
         /// The name's type is given as its row, as the typed data sets do: a null row leaves
         /// type_id null.
         /// </summary>
         public Expenses_namesRow AddExpenses_namesRow(string name_id, Expenses_typesRow parentExpenses_typesRow, string describe)
         {
            Expenses_namesRow row = (Expenses_namesRow)NewRow();
            row.ItemArray = new object[] { name_id, parentExpenses_typesRow == null ? (object)DBNull.Value : parentExpenses_typesRow.type_id, describe };
            Rows.Add(row);
            return row;
         }

         protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
         {
            return new Expenses_namesRow(builder);
         }

         protected override Type GetRowType()
         {
            return typeof(Expenses_namesRow);
         }
      }

      internal sealed class Expenses_typesRow : DataRow
      {
         internal Expenses_typesRow(DataRowBuilder builder) : base(builder)
         {
         }

         public string type_id
         {
            get { return (string)this["type_id"]; }
         }

         public string describe
         {
            get { return this.IsNull("describe") ? string.Empty : (string)this["describe"]; }
         }
      }

      internal sealed class Expenses_namesRow : DataRow
      {
         internal Expenses_namesRow(DataRowBuilder builder) : base(builder)
         {
         }

         public string name_id
         {
            get { return (string)this["name_id"]; }
         }

         public string type_id
         {
            get { return this.IsNull("type_id") ? null : (string)this["type_id"]; }
         }

         public string describe
         {
            get { return this.IsNull("describe") ? string.Empty : (string)this["describe"]; }
         }

         // Вид расходов, к которому относится наименование
         public Expenses_typesRow Expenses_typesRow
         {
            get { return (Expenses_typesRow)GetParentRow(RelationName); }
         }
      }
   }
}
