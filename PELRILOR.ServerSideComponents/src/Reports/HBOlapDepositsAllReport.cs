/*
 * Produces the deposits dimension for an OLAP-style report. GetOlapData runs one query that turns
 * deposit movements and profits into running balances per deposit, currency and period, and the
 * properties name the columns used as rows, columns and data. InitializeComponent, reached through
 * CreateOlapDepositsAllReport, must run first, since it supplies the connection, detail level and
 * date range that GetOlapData reads. The result is the still-open reader wrapped in
 * HBDataRecordCollection.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
    [PrivateComponent]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IHBOlapReport))]
    [Description("Компонент HB 2.0 \"Измерение \"Депозиты\" R-ROLAP-куба\"")]
    [Transaction(TransactionOption.NotSupported)]
    [Guid("3900623F-8E1F-43db-A83B-2F85EC191BBA")]
    public sealed class HBOlapDepositsAllReport : ServicedComponent, IHBOlapReport
    {
        #region Fields
		/// <summary>
		/// Must be open when GetOlapData runs; it is also handed to HBReporterHelper.
		/// </summary>
		private OleDbConnection _connection;
        /// <summary>
        /// Null means no bound on that side. The bounds choose which periods are returned, not
        /// which movements count toward a balance.
        /// </summary>
        private DateTime? _start_date = null;
        private DateTime? _end_date = null;
		#endregion Fields

        #region Constructors
        public HBOlapDepositsAllReport()
        {
        }
        #endregion Constructors

		#region Static methods
        public static HBOlapDepositsAllReport CreateOlapDepositsAllReport(OleDbConnection connection, HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
		{
            HBOlapDepositsAllReport rep = new HBOlapDepositsAllReport();
			rep.InitializeComponent(connection, level, startDate, endDate);
			return rep;
		}
        #endregion Static methods

		#region Initialization
		/// <summary>
		/// Rejects a range whose end precedes its start. Equal dates, or a missing date on either
		/// side, are accepted.
		/// </summary>
		void InitializeComponent(OleDbConnection connection, HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
		{
            if (startDate.HasValue && endDate.HasValue)
            {
                if (endDate.Value < startDate.Value)
                    throw new HBException("Дата начала периода не может быть больше даты окончания периода.");
            }

            _connection = connection;
			DetailLevel = level;
            _start_date = startDate;
            _end_date = endDate;
		}
		#endregion Initialization

		#region IHBOlapReport Members
		/// <summary>
		/// Chooses the period columns and their GROUP BY terms from DetailLevel. Month adds year,
		/// quarter and month; Quarter adds year and quarter; Year adds the year only. Any other
		/// level adds nothing, so balances are grouped by deposit and currency alone.
		/// </summary>
		public IEnumerable GetOlapData()
        {
            string additionalColumns;
            string dateGrouping;
            switch (DetailLevel)
            {
                case HBOlapDetailLevel.Month:
                    additionalColumns = @",datepart('yyyy', date_) AS [Год], datepart('q', date_) AS [Квартал], datepart('m', date_) AS [Месяц]";
                    dateGrouping = ",datepart('yyyy', date_), datepart('q', date_), datepart('m', date_)";
                    break;
                case HBOlapDetailLevel.Quarter:
                    additionalColumns = @",datepart('yyyy', date_) AS [Год], datepart('q', date_) AS [Квартал]";
                    dateGrouping = ",datepart('yyyy', date_), datepart('q', date_)";
                    break;
                case HBOlapDetailLevel.Year:
                    additionalColumns = @",datepart('yyyy', date_) AS [Год]";
                    dateGrouping = ",datepart('yyyy', date_)";
                    break;
                default:
                    additionalColumns = string.Empty;
                    dateGrouping = string.Empty;
                    break;
            }

            using (OleDbCommand command = _connection.CreateCommand())
            {
                // Calendar rows are selected as date_, credit, debit, sum_ because they become the
                // last UNION ALL branch. UNION ALL matches columns by position to date_,
                // deposit_id, currency_id, sum_.
                string selectCalendar = @"SELECT date_,credit,debit,sum_ FROM ({0})";
                HBReporterHelper helper = new HBReporterHelper();
                helper.Connection = _connection;
                string calendar = string.Format(selectCalendar, helper.CreateCalendar(_start_date, _end_date, "(debit LIKE '2.%') AND (credit LIKE '3.%') OR (debit = '1') AND (credit LIKE '3.%')"));
                // derivedtbl_a and derivedtbl_b hold the same per-period net movement: profits and
                // transfers into a '3.' account count as positive, transfers out as negative. Each
                // period is joined to every earlier period of the same deposit and currency
                // (b.date_ < a.date_), and their sums are added to its own to give a running
                // balance. MAX keeps the period's own sum once even though the join repeats it,
                // and IIF turns "no earlier periods" into 0. For example, nets of 100 and then -30
                // give 100 and 70. Zero balances are dropped.
                command.CommandText =
                    @"
                    SELECT
                        accounts_1.describe_ AS [Депозит], 
                        accounts.describe_ AS [Валюта], 
                        derivedtbl_2.sum_ AS [Итого]{4}
                    FROM
                        (((SELECT
                            derivedtbl_a.date_, 
                            derivedtbl_a.deposit_id, 
                            derivedtbl_a.currency_id, 
                            MAX(derivedtbl_a.sum_) + IIF(SUM(derivedtbl_b.sum_) IS NULL, 0, SUM(derivedtbl_b.sum_)) AS sum_
                        FROM
                            ((SELECT MAX(date_) AS date_, deposit_id, currency_id, SUM(sum_) AS sum_
                            FROM
                                (SELECT date_, deposit_id, currency_id, sum_
                                FROM profits_of_deposits
                                WHERE 
                                    (deposit_id LIKE '3.%') AND (currency_id = '1') 
                                    OR
                                    (deposit_id LIKE '3.%') AND (currency_id LIKE '2.%')
                                UNION ALL
                                SELECT date_, credit AS deposit_id, debit AS currency_id, sum_
                                FROM transactions_log
                                WHERE 
                                    (debit LIKE '2.%') AND (credit LIKE '3.%') 
                                    OR
                                    (debit = '1') AND (credit LIKE '3.%')
                                UNION ALL
                                SELECT date_, debit AS deposit_id, credit AS currency_id, - sum_ AS sum_
                                FROM transactions_log transactions_log_1
                                WHERE 
                                    (debit LIKE '3.%') AND (credit LIKE '2.%') 
                                    OR
                                    (debit LIKE '3.%') AND (credit = '1')
                                UNION ALL
                                {6}) derivedtbl_1
                            GROUP BY deposit_id, currency_id {5}) derivedtbl_a LEFT OUTER JOIN
                            (SELECT MAX(date_) AS date_, deposit_id, currency_id, SUM(sum_) AS sum_
                            FROM 
                                (SELECT date_, deposit_id, currency_id, sum_
                                FROM profits_of_deposits profits_of_deposits_1
                                WHERE 
                                    (deposit_id LIKE '3.%') AND (currency_id = '1') 
                                    OR
                                    (deposit_id LIKE '3.%') AND (currency_id LIKE '2.%')
                                UNION ALL
                                SELECT date_, credit AS deposit_id, debit AS currency_id, sum_
                                FROM transactions_log transactions_log_2
                                WHERE
                                    (debit LIKE '2.%') AND (credit LIKE '3.%') 
                                    OR
                                    (debit = '1') AND (credit LIKE '3.%')
                                UNION ALL
                                SELECT date_, debit AS deposit_id, credit AS currency_id, - sum_ AS sum_
                                FROM transactions_log transactions_log_1
                                WHERE
                                    (debit LIKE '3.%') AND (credit LIKE '2.%') 
                                    OR
                                    (debit LIKE '3.%') AND (credit = '1')
                                UNION ALL
                                {6}) derivedtbl_1_1
                            GROUP BY deposit_id, currency_id {5}) derivedtbl_b ON derivedtbl_b.date_ < derivedtbl_a.date_ AND 
                                                                                     derivedtbl_b.deposit_id = derivedtbl_a.deposit_id AND 
                                                                                     derivedtbl_b.currency_id = derivedtbl_a.currency_id)
                        GROUP BY derivedtbl_a.date_, derivedtbl_a.deposit_id, derivedtbl_a.currency_id) derivedtbl_2 INNER JOIN
                        accounts accounts_1 ON derivedtbl_2.deposit_id = accounts_1.name_) INNER JOIN
                        accounts ON derivedtbl_2.currency_id = accounts.name_)
                    WHERE
                        sum_<>0 {0}{1}{2}{3}";

                // {0} to {3} build the same optional date filter used elsewhere. It applies only
                // to the outer date_, the latest date in each group, so movements in filtered-out
                // periods still feed the running balance of later periods.
                command.CommandText = string.Format(command.CommandText,
                    _start_date.HasValue || _end_date.HasValue ? "AND " : string.Empty, //0
                    _start_date.HasValue ? "(date_ >= ?)" : string.Empty, //1
                    _start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty, //2
                    _end_date.HasValue ? "(date_ <= ?)" : string.Empty, //3
                    additionalColumns, //4
                    dateGrouping, //5
                    calendar); //6

                // Start is added before end to match the order of their ? markers in the filter.
                if (_start_date.HasValue)
                    command.Parameters.AddWithValue("?", _start_date);

                if (_end_date.HasValue)
                    command.Parameters.AddWithValue("?", _end_date);

                // The reader is returned open for the caller to enumerate; nothing in this method
                // closes it.
                return new HBDataRecordCollection(command.ExecuteReader());
            }
        }

        public string DimensionName
        {
            get { return "Депозиты"; }
        }

        /// <summary>
        /// Set only through InitializeComponent. It drives both the query's period columns and
        /// RowFields.
        /// </summary>
        public HBOlapDetailLevel DetailLevel { get; private set; }

        /// <summary>
        /// For Year and Quarter the names match the period aliases added in GetOlapData. Every
        /// other level, the default included, reports all three names.
        /// </summary>
        public string[] RowFields
        {
            get
            {
                switch (DetailLevel)
                {
                    case HBOlapDetailLevel.Year: return new string[] { "Год" };
                    case HBOlapDetailLevel.Quarter: return new string[] { "Год", "Квартал" };
                    default: return new string[] { "Год", "Квартал", "Месяц" };
                }
            }
        }

        /// <summary>
        /// The currency and deposit aliases from the query's select list.
        /// </summary>
        public string[] ColumnField
        {
            get { return new string[] { "Валюта", "Депозит" }; }
        }

        public string[] PageFields
        {
            get { return new string[0]; }
        }

        /// <summary>
        /// The running-balance column of the query.
        /// </summary>
        public string DataField
        {
            get { return "Итого"; }
        }

        public HBOlapConsolidationFunction ConsolidationFunction
        {
            get { return HBOlapConsolidationFunction.Sum; }
        }
        #endregion IHBOlapReport Members
    }
}
