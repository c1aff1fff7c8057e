/*
 * Builds one aggregate query that stacks two labelled row streams and totals them per type,
 * currency and chosen date parts. Rows from transactions_log plus a first helper calendar are
 * tagged 'Прибыль'. Rows from transactions_log plus a second calendar are tagged 'Затраты'. The
 * factory stores the connection, detail level and optional dates, and GetOlapData reads them to
 * compose the SQL, bind the dates and wrap the reader. The query's column aliases are the names
 * RowFields, ColumnField and DataField report, so they must change together.
 */
using System;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
    /// <summary>
    /// Компонент HB 2.0 "Отчет "отношение затрат к прибыли""
    /// </summary>
    [Guid("A012F69C-B1BA-4cf3-81C1-E4C297A43C7C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IHBOlapReport))]
    [ComVisible(true)]
    [Description("Компонент HB 2.0 \"Отчет \"отношение затрат к прибыли\"\"")]
    [Transaction(TransactionOption.NotSupported)]
    [PrivateComponent]
    public sealed class HBOlapRatioOfExpensesToProfits : ServicedComponent, IHBOlapReport
    {
        /// <summary>
        /// Leaves the connection and dates unset; instances meant for querying come from the
        /// factory below, which fills them before returning.
        /// </summary>
        public HBOlapRatioOfExpensesToProfits()
        {
        }

        #region factory
        /// <summary>
        /// метод, создающий экземпляр объекта
        /// </summary>
        /// <param name="connection">объект подключения к источнику данных</param>
        /// <param name="level">уровень детализации измерения времени</param>
        /// <param name="startDate">начальная дата</param>
        /// <param name="endDate">конечная дата</param>
        /// <returns>созданный объект</returns>
        public static HBOlapRatioOfExpensesToProfits CreateOlapRatioOfExpensesToProfits(OleDbConnection connection, HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
        {
            HBOlapRatioOfExpensesToProfits result = new HBOlapRatioOfExpensesToProfits();
            result.InitializeComponent(connection, level, startDate, endDate);
            return result;
        }
        #endregion
        #region Инициализация
        private OleDbConnection _connection;

        /// <summary>
        /// A null bound removes that side of the date filter and its parameter.
        /// </summary>
        DateTime? _start_date, _end_date;

        private void InitializeComponent(OleDbConnection connection,
            HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
        {
            _connection = connection;
            DetailLevel = level;
            _start_date = startDate;
            _end_date = endDate;
        }

        #endregion

        #region IHBReporter Members

        /// <summary>
        /// Получить сводный набор данных ROLAP-куба
        /// </summary>
        /// <returns>сводный набор данных ROLAP-куба</returns>
        public System.Collections.IEnumerable GetOlapData()
        {
            using (OleDbCommand command = _connection.CreateCommand())
            {
                string fields = string.Empty;
                string group_by_fields = string.Empty;
                // Leading commas let the text follow the last select column and group key. Any
                // level other than these three adds no date columns, so totals group only by type
                // and currency.
                switch (DetailLevel)
                {
                    case HBOlapDetailLevel.Month:
                        fields = ",datepart('yyyy', derivedtbl_4.date_) AS [Год], datepart('q', derivedtbl_4.date_) AS [Квартал], datepart('m', derivedtbl_4.date_) AS [Месяц]";
                        group_by_fields = ",datepart('yyyy', derivedtbl_4.date_), datepart('q', derivedtbl_4.date_), datepart('m', derivedtbl_4.date_)";
                        break;
                    case HBOlapDetailLevel.Quarter:
                        fields = ",datepart('yyyy', derivedtbl_4.date_) AS [Год], datepart('q', derivedtbl_4.date_) AS [Квартал]";
                        group_by_fields = ",datepart('yyyy', derivedtbl_4.date_), datepart('q', derivedtbl_4.date_)";
                        break;
                    case HBOlapDetailLevel.Year:
                        fields = ",datepart('yyyy', derivedtbl_4.date_) AS [Год]";
                        group_by_fields = ",datepart('yyyy', derivedtbl_4.date_)";
                        break;
                }

                string select_profits_calendar = "SELECT date_,credit,debit,sum_ FROM ({0})";
                // Wraps the first calendar as date_, credit, debit, sum_. UNION ALL pairs columns
                // by position, so credit fills currency_id and debit fills profit_name_id in the
                // profit branch.
                string profits_calendar = string.Format(select_profits_calendar,
                    new HBReporterHelper
                    {
                        Connection = _connection
                    }.CreateCalendar(_start_date, _end_date, "(debit LIKE '30.%') AND (credit = '1') OR (debit LIKE '30.%') AND (credit LIKE '2.%')"));


                // Five columns line up by position with the expense branch: debit fills
                // currency_id and credit fills expemses_name_id. The LEFT/InStr expression keeps
                // credit up to its second dot. For '20.5.7' the first dot is at 3, the search from
                // 4 finds the next at 5, and LEFT takes 4 characters, giving '20.5'.
                string select_expenses_calendar = "SELECT date_,debit,credit,LEFT(credit,InStr(InStr(credit,'.')+1,credit,'.')-1) AS expemses_type_id,sum_ FROM ({0})";
                string expenses_calendar = string.Format(select_expenses_calendar,
                    new HBReporterHelper
                    {
                        Connection = _connection
                    }.CreateCalendar(_start_date, _end_date, "(debit = '1') AND (credit LIKE '20.%') OR (debit LIKE '2.%') AND (credit LIKE '20.%')"));

                // {6} and {7} are the profit and expense calendars. The 'Затраты' literal needs no
                // alias because UNION ALL takes column names from its first SELECT, so it lands in
                // type_. Only currency_id is joined to accounts, so rows without a matching name_
                // are dropped before grouping. Both dates give WHERE (date_ >= ?) AND (date_ <=
                // ?); neither gives no filter.
                command.CommandText = string.Format(@"
                    SELECT 
                        derivedtbl_4.type_ AS [Тип],
                        accounts.describe_ AS [Валюта],
                        SUM(derivedtbl_4.sum_) AS [Итого]{4}
                    FROM 
                        ((SELECT 'Прибыль' AS type_, sum_, date_, currency_id
                        FROM 
                            (SELECT date_, credit AS currency_id, debit AS profit_name_id, sum_
                            FROM transactions_log
                            WHERE 
                                (debit LIKE '30.%') AND (credit = '1') 
                                OR
                                (debit LIKE '30.%') AND (credit LIKE '2.%')
                            UNION ALL
                            {6}) derivedtbl_2
                        UNION ALL
                        SELECT 'Затраты', sum_, date_, currency_id
                        FROM 
                            (SELECT 
                                date_, 
                                debit AS currency_id, 
                                credit AS expemses_name_id, 
                                LEFT(credit, InStr(InStr(credit, '.')+1, credit, '.')-1) AS expemses_type_id, 
                                sum_
                            FROM transactions_log transactions_log_1
                            WHERE 
                                (debit = '1') AND (credit LIKE '20.%') 
                                OR
                                (debit LIKE '2.%') AND (credit LIKE '20.%')
                            UNION ALL
                            {7}) derivedtbl_3) derivedtbl_4 INNER JOIN
                        accounts ON derivedtbl_4.currency_id = accounts.name_)
                        {0}{1}{2}{3} 
                        GROUP BY
                            derivedtbl_4.type_,
                            accounts.describe_{5}",
                    (_start_date.HasValue || _end_date.HasValue) ? "WHERE " : string.Empty,
                    _start_date.HasValue ? "(date_ >= ?)" : string.Empty,
                    (_start_date.HasValue && _end_date.HasValue) ? " AND " : string.Empty,
                    _end_date.HasValue ? "(date_ <= ?)" : string.Empty,
                    fields,
                    group_by_fields,
                    profits_calendar,
                    expenses_calendar
                    );

                // OLE DB binds ? marks by position, so the start date has to be added before the
                // end date.
                if (_start_date.HasValue)
                    command.Parameters.AddWithValue("?", _start_date).OleDbType = OleDbType.Date;

                if (_end_date.HasValue)
                    command.Parameters.AddWithValue("?", _end_date).OleDbType = OleDbType.Date;

                // The command is disposed on return; only the open reader goes to the collection.
                return new HBDataRecordCollection(command.ExecuteReader());
            }
        }

        public string DimensionName
        {
            get { return "Отношение затрат к прибыли"; }
        }

        #endregion

        #region IHBOlapReport Members

        /// <summary>
        /// Assigned only in InitializeComponent; it drives both the date grouping in the query and
        /// RowFields.
        /// </summary>
        public HBOlapDetailLevel DetailLevel { get; private set; }

        public string[] RowFields
        {
            get
            {   
                // These names match the [Год], [Квартал] and [Месяц] aliases the query emits at
                // the same level.
                switch (DetailLevel)
                {
                    case HBOlapDetailLevel.Year:
                        return new String[] { "Год" };
                    case HBOlapDetailLevel.Quarter:
                        return new String[] { "Год", "Квартал" };
                    default:
                        return new String[] { "Год", "Квартал", "Месяц" };
                }
            }
        }

        public string[] ColumnField
        {
            get 
            {
                // Must match the [Валюта] and [Тип] aliases in GetOlapData.
                return new String[] { "Валюта", "Тип" };
            }
        }

        public string[] PageFields
        {
            get
            {
                return new String[] { };
            }
        }

        public string DataField
        {
            get
            {
                // Must match the alias of the SUM column in the query.
                return "Итого";
            }
        }

        public HBOlapConsolidationFunction ConsolidationFunction
        {
            get
            {
                return HBOlapConsolidationFunction.Sum;
            }
        }

        #endregion
    }
}
