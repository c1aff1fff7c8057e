/*
 * Builds and runs one aggregate query for a reporting dimension. The factory stores an OLE DB
 * connection, a time detail level and optional start and end dates. GetOlapData later reads them
 * to compose the SQL text, bind the date parameters and wrap the resulting data reader. The detail
 * level decides both the date columns the query groups by and the RowFields names. RowFields,
 * ColumnField and DataField return the same names the query uses as column aliases, so the query
 * text and these properties must change together.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Data.OleDb;

namespace PELRILOR.ServerSideComponents.Reports
{
    /// <summary>
    /// Компонент HB 2.0 "Измерение "Доходность депозитов" R-ROLAP-куба"
    /// </summary>
    [Guid("2B43169C-1FE7-4f5e-8605-83584F54D30A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IHBOlapReport))]
    [ComVisible(true)]
    [Description("Компонент HB 2.0 \"Измерение \"Доходность депозитов\" R-ROLAP-куба\"")]
    [Transaction(TransactionOption.NotSupported)]
    [PrivateComponent]
    public sealed class HBOlapDepositsProfitsReport : ServicedComponent, IHBOlapReport   
    {
        /// <summary>
        /// Leaves the connection and dates unset, so GetOlapData on such an instance has no
        /// connection to use; instances meant for querying come from the factory below.
        /// </summary>
        public HBOlapDepositsProfitsReport()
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
        public static HBOlapDepositsProfitsReport CreateOlapDepositsProfitsReport(OleDbConnection connection,  HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
        {
            HBOlapDepositsProfitsReport result = new HBOlapDepositsProfitsReport();
            result.InitializeComponent(connection, level, startDate, endDate);
            return result;
        }
        #endregion

        #region Инициализация
        private OleDbConnection _connection;
        
        /// <summary>
        /// Either bound may be null; a null bound drops that side of the date filter and its
        /// command parameter.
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
                // Each string starts with a comma so it can follow the last select column or group
                // key directly. Month adds year, quarter and month parts, Quarter adds year and
                // quarter, and Year adds year only. Any other level leaves both strings empty, so
                // totals are grouped by currency and deposit alone.
                switch (DetailLevel)
                {
                    case HBOlapDetailLevel.Month:
                        fields = ",datepart('yyyy', derivedtbl_1.date_) AS [Год], datepart('q', derivedtbl_1.date_) AS [Квартал], datepart('m', derivedtbl_1.date_) AS [Месяц]";
                        group_by_fields = ",datepart('yyyy', derivedtbl_1.date_), datepart('q', derivedtbl_1.date_), datepart('m', derivedtbl_1.date_)";
                        break;
                    case HBOlapDetailLevel.Quarter:
                        fields = ",datepart('yyyy', derivedtbl_1.date_) AS [Год], datepart('q', derivedtbl_1.date_) AS [Квартал]";
                        group_by_fields = ",datepart('yyyy', derivedtbl_1.date_), datepart('q', derivedtbl_1.date_)";
                        break;
                    case HBOlapDetailLevel.Year:
                        fields = ",datepart('yyyy', derivedtbl_1.date_) AS [Год]";
                        group_by_fields = ",datepart('yyyy', derivedtbl_1.date_)";
                        break;
                }

                string select_calendar = "SELECT date_,credit,debit,sum_ FROM ({0})";
               
                // The helper's calendar query, built from the same bounds and a debit/credit
                // filter, is wrapped to yield date_, credit, debit, sum_ in that order. UNION ALL
                // matches columns by position, so credit lands in deposit_id and debit in
                // currency_id.
                string calendar = string.Format(select_calendar,
                    new HBReporterHelper
                    { 
                        Connection = _connection
                    }.CreateCalendar(_start_date, _end_date, "(debit LIKE '2.%') AND (credit LIKE '3.%') OR (debit = '1') AND (credit LIKE '3.%')"));

                // {0}-{3} form the date filter, {4} and {5} are the date columns and group keys,
                // and {6} is the calendar rows. With both dates the filter reads WHERE (date_ >=
                // ?) AND (date_ <= ?); with only an end date it is WHERE (date_ <= ?); with
                // neither it is empty. accounts is joined twice for the currency and deposit
                // descriptions, and the inner joins drop rows whose ids match no name_.
                command.CommandText = string.Format(@"
                    SELECT 
                        SUM(derivedtbl_1.sum_) AS [Итого], 
                        accounts_1.describe_ AS [Депозит], 
                        accounts.describe_ AS [Валюта]{4}
                    FROM 
                        (((SELECT date_, deposit_id, currency_id, sum_
                        FROM profits_of_deposits
                        WHERE 
                            (deposit_id LIKE '3.%') AND (currency_id = '1') 
                            OR
                            (deposit_id LIKE '3.%') AND (currency_id LIKE '2.%')
                        UNION ALL
                        {6}) derivedtbl_1 INNER JOIN
                        accounts ON derivedtbl_1.currency_id = accounts.name_) INNER JOIN
                        accounts accounts_1 ON derivedtbl_1.deposit_id = accounts_1.name_)
                    {0}{1}{2}{3}
                    GROUP BY 
                        accounts.describe_, 
                        accounts_1.describe_{5}",
                    (_start_date.HasValue || _end_date.HasValue) ? "WHERE " : string.Empty,
                    _start_date.HasValue ? "(date_ >= ?)" : string.Empty,
                    (_start_date.HasValue && _end_date.HasValue) ? " AND " : string.Empty,
                    _end_date.HasValue ? "(date_ <= ?)" : string.Empty,
                    fields,
                    group_by_fields,
                    calendar);              

                // OLE DB parameters are positional, so the start date must be added before the end
                // date to match the order of the ? marks in the WHERE text.
                if (_start_date.HasValue)
                    command.Parameters.AddWithValue("?", _start_date).OleDbType = OleDbType.Date;

                if (_end_date.HasValue)
                    command.Parameters.AddWithValue("?", _end_date).OleDbType = OleDbType.Date;

                // The command is disposed when the using block ends; the open reader is what the
                // collection receives.
                return new HBDataRecordCollection(command.ExecuteReader());
            }
        }

        public string DimensionName
        {
            get { return "Доходность депозитов"; }

        }

        #endregion


        #region IHBOlapReport Members

        /// <summary>
        /// Set only through InitializeComponent; it chooses both the query's date grouping and
        /// RowFields.
        /// </summary>
        public HBOlapDetailLevel DetailLevel { get; private set; }

        public string[] RowFields
        {
            get
            {
                // Names match the [Год], [Квартал] and [Месяц] aliases that GetOlapData produces
                // for the same level.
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
                // Must match the [Валюта] and [Депозит] aliases in the query text.
                return new String[] { "Валюта", "Депозит" };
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
                // Must match the alias of the SUM column in GetOlapData.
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
