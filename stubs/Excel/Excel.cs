// Stand-in of Microsoft.Office.Interop.Excel, plain: no Excel is started. It keeps what it is
// given (workbooks, sheets, cell values, charts) and, when the application is made visible,
// prints each workbook to standard output: the cells of every worksheet (tab-separated rows) and
// the type and data of every chart. Only the members that the client calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlRangeValueDataType { xlRangeValueDefault = 10 }
    public enum XlChartType { xlXYScatterSmoothNoMarkers = 73 }
    public enum XlRowCol { xlRows = 1, xlColumns = 2 }
    public enum XlChartLocation { xlLocationAsNewSheet = 1 }

    public class ApplicationClass
    {
        private bool _visible;

        public ApplicationClass()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value && !_visible)
                {
                    foreach (var workbook in Workbooks.Items) workbook.Print();
                }
                _visible = value;
            }
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Items = new List<Workbook>();

        /// <summary>
        /// A new workbook with three worksheets, as Excel's default SheetsInNewWorkbook gives.
        /// </summary>
        public Workbook Add(object Template)
        {
            var workbook = new Workbook("Book" + (Items.Count + 1));
            for (int i = 0; i < 3; i++) workbook.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            Items.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        internal readonly List<object> Items = new List<object>();
        internal int SheetNumber, ChartNumber;

        internal Workbook(string name)
        {
            Name = name;
            Sheets = new Sheets(this, false);
            Charts = new Sheets(this, true);
        }

        public string Name { get; private set; }
        public Sheets Sheets { get; private set; }
        public Sheets Charts { get; private set; }

        internal void Print()
        {
            Console.WriteLine("Excel (stand-in): {0}", Name);
            foreach (var item in Items)
            {
                var sheet = item as Worksheet;
                if (sheet != null) sheet.Print();
                else ((Chart)item).Print();
            }
        }
    }

    /// <summary>
    /// Workbook.Sheets (every sheet; Add adds a worksheet) or Workbook.Charts (the chart sheets;
    /// Add adds a chart sheet). Indices start at 1.
    /// </summary>
    public class Sheets
    {
        private readonly Workbook _workbook;
        private readonly bool _charts;

        internal Sheets(Workbook workbook, bool charts)
        {
            _workbook = workbook;
            _charts = charts;
        }

        private List<object> Items
        {
            get { return _workbook.Items.Where(item => !_charts || item is Chart).ToList(); }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public object this[object Index]
        {
            // Only a number works in this stub; a sheet name, which Excel also accepts, throws in
            // Convert.ToInt32.
            get { return Items[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>
        /// All four arguments are ignored and the new sheet is appended at the end, whereas Excel,
        /// given none, inserts it before the active sheet.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            object item = _charts
                ? (object)new Chart("Chart" + ++_workbook.ChartNumber)
                : new Worksheet(_workbook, "Sheet" + ++_workbook.SheetNumber);
            _workbook.Items.Add(item);
            return item;
        }
    }

    public class Worksheet
    {
        private readonly Workbook _workbook;
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();

        internal Worksheet(Workbook workbook, string name)
        {
            _workbook = workbook;
            Name = name;
        }

        public string Name { get; private set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, 1048576, 16384); }
        }

        /// <summary>
        /// Both cells must be Range objects in this stub; an address string such as "A1", which
        /// Excel accepts, fails the cast.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = (Range)Cell1, last = (Range)Cell2;
            return new Range(this, first.Row, first.Column, last.Row + last.Rows - 1, last.Column + last.Columns - 1);
        }

        public void Delete()
        {
            // Removes the sheet even when it is the only one, unlike Excel, which will not delete
            // a workbook's last visible sheet.
            _workbook.Items.Remove(this);
        }

        internal void Print()
        {
            Console.WriteLine("{0}:", Name);
            if (Values.Count == 0) return;
            int rows = Values.Keys.Max(k => k.Item1), columns = Values.Keys.Max(k => k.Item2);
            for (int r = 1; r <= rows; r++)
            {
                var line = new List<string>();
                for (int c = 1; c <= columns; c++)
                {
                    object value;
                    Values.TryGetValue(Tuple.Create(r, c), out value);
                    line.Add(value is DateTime
                        ? ((DateTime)value).ToString("yyyy-MM-dd")
                        : Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                Console.WriteLine(string.Join("\t", line));
            }
        }
    }

    public class Range
    {
        internal Range(Worksheet worksheet, int row, int column, int lastRow, int lastColumn)
        {
            Worksheet = worksheet;
            Row = row;
            Column = column;
            Rows = lastRow - row + 1;
            Columns = lastColumn - column + 1;
        }

        public Worksheet Worksheet { get; private set; }
        internal int Row, Column, Rows, Columns;

        /// <summary>
        /// The cell at RowIndex, ColumnIndex counted from this range's first cell (1, 1).
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int r = Row + Convert.ToInt32(RowIndex) - 1, c = Column + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(Worksheet, r, c, r, c);
            }
        }

        /// <summary>
        /// A two-dimensional array fills the range from its first element on; any other value
        /// goes into every cell.
        /// </summary>
        public void set_Value(object RangeValueDataType, object value)
        {
            // A two-dimensional array smaller than the range throws here, where Excel fills the
            // spare cells with #N/A; a one-dimensional array, which Excel takes as a row, throws
            // at GetLowerBound(1).
            var array = value as Array;
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    Worksheet.Values[Tuple.Create(Row + r, Column + c)] = array == null
                        ? value
                        : array.GetValue(array.GetLowerBound(0) + r, array.GetLowerBound(1) + c);
                }
            }
        }

        internal string Address
        {
            get { return string.Format("{0}!{1}{2}:{3}{4}", Worksheet.Name, ColumnName(Column), Row, ColumnName(Column + Columns - 1), Row + Rows - 1); }
        }

        static string ColumnName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }
    }

    public class Chart
    {
        private Range _source;
        private XlRowCol _plotBy;

        internal Chart(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public XlChartType ChartType { get; set; }
        public bool HasTitle { get; set; }

        public void SetSourceData(Range Source, object PlotBy)
        {
            _source = Source;
            _plotBy = (XlRowCol)PlotBy;
        }

        /// <summary>
        /// The chart is a chart sheet already; a name given renames it.
        /// </summary>
        public Chart Location(XlChartLocation Where, object Name)
        {
            if (Name is string) this.Name = (string)Name;
            return this;
        }

        internal void Print()
        {
            Console.WriteLine("{0}: {1}, data {2} by {3}{4}", Name, ChartType,
                _source == null ? "none" : _source.Address, _plotBy, HasTitle ? ", with title" : "");
        }
    }
}
