/*
 * Supplies the income dimension of a ROLAP cube. GetOlapData sums the amounts of ledger rows whose
 * debit is an account under '30.' and whose credit is '1' or under '2.', grouped by income
 * description, by currency and, depending on DetailLevel, by year, quarter and month.
 * CreateOlapProfitsReport fixes the connection, the level and the optional date range once. Rows
 * from HBReporterHelper.CreateCalendar for the same range are appended before grouping, and the
 * layout properties name the result columns the cube arranges.
 */
using System;
using System.Collections.Generic;

using System.EnterpriseServices;
using System.Runtime.InteropServices;

using System.Data.OleDb;

namespace PELRILOR.ServerSideComponents.Reports
{
    [
    Guid("056FEAB3-E5A0-462d-8095-2B5B25A0BCCD"),
    Description("Компонент HB 2.0 \"Измерение \"Доходы\" R-ROLAP-куба\""),
    PrivateComponent,
    ComVisible(true),
    ComDefaultInterface(typeof(IHBOlapReport)),
    ClassInterface(ClassInterfaceType.None),
    Transaction(TransactionOption.NotSupported)
    ]
    public sealed class HBOlapProfitsReport : ServicedComponent, IHBOlapReport
    {
        #region CreateInstance Section

        /// <summary>
        /// Set only by InitializeComponent; a null date leaves that end of the range open.
        /// </summary>
        private OleDbConnection _connection = null;
        private DateTime? _start_date = null;
        private DateTime? _end_date = null;

        public HBOlapProfitsReport()
        { }

        public static HBOlapProfitsReport CreateOlapProfitsReport(OleDbConnection connection, HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
        {
            HBOlapProfitsReport olapProfitsReport = new HBOlapProfitsReport();
            olapProfitsReport.InitializeComponent(connection, level, startDate, endDate);
            return olapProfitsReport;
        }

        private void InitializeComponent(OleDbConnection connection, HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
        {
            _connection = connection;
            DetailLevel = level;
            _start_date = startDate;
            _end_date = endDate;
        }
        #endregion

        #region IHBOlapReport Members

        public System.Collections.IEnumerable GetOlapData()
        {
            string fields;
            string groupby;
            using (OleDbCommand command = _connection.CreateCommand())
            {
                fields = string.Empty;
                groupby = string.Empty;
                // Each level adds its date columns both to the select list ({4}) and to GROUP BY
                // ({5}), and the two must match. A level outside these three adds no date columns.
                switch (DetailLevel)
                {
                    case HBOlapDetailLevel.Month:
                        fields = ",datepart('yyyy', derivedtbl_1.date_) AS [Год], datepart('q', derivedtbl_1.date_) AS [Квартал], datepart('m', derivedtbl_1.date_) AS [Месяц]";
                        groupby = ",datepart('yyyy', derivedtbl_1.date_), datepart('q', derivedtbl_1.date_), datepart('m', derivedtbl_1.date_)";
                        break;
                    case HBOlapDetailLevel.Quarter:
                        fields = ",datepart('yyyy', derivedtbl_1.date_) AS [Год], datepart('q', derivedtbl_1.date_) AS [Квартал]";
                        groupby = ",datepart('yyyy', derivedtbl_1.date_), datepart('q', derivedtbl_1.date_)";
                        break;
                    case HBOlapDetailLevel.Year:
                        fields = ",datepart('yyyy', derivedtbl_1.date_) AS [Год]";
                        groupby = ",datepart('yyyy', derivedtbl_1.date_)";
                        break;
                }
                // The calendar rows are selected as date_, credit, debit, sum_ because UNION ALL
                // pairs columns by position; this lines them up with date_, currency_id,
                // profit_name_id and sum_ of the ledger branch.
                string select_calendar = @"SELECT date_,credit,debit,sum_ FROM ({0})";
                HBReporterHelper helper = new HBReporterHelper();
                helper.Connection = _connection;
                // The helper receives the same account filter that the ledger branch uses.
                select_calendar = string.Format(select_calendar, helper.CreateCalendar(_start_date, _end_date, @"(debit LIKE '30.%') AND (credit = '1') OR (debit LIKE '30.%') AND (credit LIKE '2.%')"));

                // The date filter applies after both account joins, to the whole union, so
                // calendar rows are held to the same inclusive bounds. Example: Quarter with only
                // an end date groups by description, currency, year and quarter and adds 'WHERE
                // (date_ <= ?)'.
                command.CommandText = string.Format(@"
                    SELECT 
                        accounts.describe_ AS [Наименование дохода], 
                        accounts_1.describe_ AS [Валюта],
                        SUM(derivedtbl_1.sum_) AS [Итого]{4}
                    FROM 
                        (((SELECT 
                            date_, 
                            credit AS currency_id, 
                            debit AS profit_name_id, 
                            sum_ 
                        FROM transactions_log 
                        WHERE 
                            (debit LIKE '30.%') AND (credit = '1') 
                            OR 
                            (debit LIKE '30.%') AND (credit LIKE '2.%')
                        UNION ALL
                        {6}) derivedtbl_1 INNER JOIN 
                        accounts ON derivedtbl_1.profit_name_id = accounts.name_) INNER JOIN 
                        accounts accounts_1 ON derivedtbl_1.currency_id = accounts_1.name_) 
                    {0}{1}{2}{3} 
                    GROUP BY 
                        accounts.describe_,
                        accounts_1.describe_{5}"
                    , _start_date.HasValue || _end_date.HasValue ? "WHERE " : string.Empty
                    , _start_date.HasValue ? "(date_ >= ?)" : string.Empty
                    , _start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty
                    , _end_date.HasValue ? "(date_ <= ?)" : string.Empty
                    , fields
                    , groupby
                    , select_calendar);
                // Parameters follow placeholder order, start before end, and exist only for the
                // bounds that are given.
                if (_start_date.HasValue) command.Parameters.AddWithValue("?", _start_date).OleDbType = OleDbType.Date;
                if (_end_date.HasValue) command.Parameters.AddWithValue("?", _end_date).OleDbType = OleDbType.Date;
                return new HBDataRecordCollection(command.ExecuteReader());
            }
        }

        public string DimensionName
        {
            get { return "Доходы"; }
        }

        public HBOlapDetailLevel DetailLevel { get; private set; }

        /// <summary>
        /// These names must equal the date column aliases GetOlapData emits for the same level; any
        /// level other than Year and Quarter reports all three.
        /// </summary>
        public string[] RowFields
        {
            get
            {
                switch (DetailLevel)
                {
                    case HBOlapDetailLevel.Year:
                        return new string[] { "Год" };
                    case HBOlapDetailLevel.Quarter:
                        return new string[] { "Год", "Квартал" };
                    default:
                        return new string[] { "Год", "Квартал", "Месяц" };
                }
            }
        }

        /// <summary>
        /// Both names are aliases in the query's select list, as is DataField's 'Итого', the SUM
        /// column.
        /// </summary>
        public string[] ColumnField
        {
            get { return new string[] { "Валюта", "Наименование дохода" }; }
        }

        public string[] PageFields
        {
            get { return new string[0]; }
        }

        public string DataField
        {
            get { return "Итого"; }
        }

        /// <summary>
        /// Agrees with the SUM used to build 'Итого'.
        /// </summary>
        public HBOlapConsolidationFunction ConsolidationFunction
        {
            get { return HBOlapConsolidationFunction.Sum; }
        }

        #endregion
   }
}
