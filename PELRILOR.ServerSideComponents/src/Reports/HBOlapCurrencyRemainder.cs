/*
 * Produces the daily balance of each currency account as an OLAP dimension for a pivot view. The
 * factory checks the period's order, then stores the connection, detail level and period.
 * GetOlapData builds one SQL statement whose date-part columns follow the detail level and whose
 * data is a running total per account. That total also takes in rows from SQL built by
 * HBReporterHelper.CreateCalendar. The metadata properties name columns of that query, so
 * RowFields, ColumnField and DataField must stay in step with its aliases.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Collections;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
    [
    PrivateComponent,
    Transaction(TransactionOption.NotSupported),
    Description("Компонент HB 2.0 \"Измерение \"Ежедневные остатки\" R-ROLAP-куба\"")
    ]
    [
    System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None),
    ComDefaultInterface(typeof(IHBOlapReport)),
    ComVisible(true)
    ]
    [Guid("585FA480-AFAF-4963-8FFF-6A2CBBB09CD8")]
    public sealed class HBOlapCurrencyRemainder : ServicedComponent, IHBOlapReport
    {
        /// <summary>
        /// Set once by InitializeComponent; a null date leaves the period open on that side.
        /// </summary>
        private OleDbConnection _connection;
        private DateTime? _start_date;
        private DateTime? _end_date;

        #region Constructor & Factory

        public HBOlapCurrencyRemainder()
        {
        }

        /// <summary>
        /// Creates and initializes a report. It throws HBException before storing anything when
        /// both dates are given and the end precedes the start.
        /// </summary>
        public static HBOlapCurrencyRemainder CreateOlapCurrencyRemainder(
            OleDbConnection connection,
            HBOlapDetailLevel level,
            DateTime? startDate,
            DateTime? endDate)
        {
            HBOlapCurrencyRemainder olap_rep = new HBOlapCurrencyRemainder();

            olap_rep.InitializeComponent(connection, level, startDate, endDate);

            return olap_rep;
        }

        /// <summary>
        /// Order is checked only when both bounds are set, and equal dates pass as a one-day
        /// period.
        /// </summary>
        private void InitializeComponent(
            OleDbConnection connection,
            HBOlapDetailLevel level,
            DateTime? startDate,
            DateTime? endDate)
        {
            if (startDate != null && endDate != null)
            {
                if (endDate < startDate)
                    throw new HBException("Дата начала периода не может быть больше даты окончания периода.");
            }

            _connection = connection;
            DetailLevel = level;
            _start_date = startDate;
            _end_date = endDate;
        }
        #endregion

        #region IHBOlapReport Members

        /// <summary>
        /// Builds and runs the balance query. Innermost, each transactions_log row gets expr 1 when
        /// its credit is '1' or under '2.', otherwise -1. The signed sum is booked to the credit
        /// account when expr is 1 and to the debit account when it is -1. Rows are summed per date
        /// and account into tbl_1. Each tbl_1 row is left-joined to all earlier dates of the same
        /// account in tbl_2 and adds their totals, which gives a running balance. Accounts then
        /// supply the name.
        /// </summary>
        public System.Collections.IEnumerable GetOlapData()
        {
            using (OleDbCommand cmd = _connection.CreateCommand())
            {
                string fields = string.Empty;
                string group_by_fields = string.Empty;
                string calendar = string.Empty;

                // The level only decides which date parts become columns; Month also adds the day,
                // matching the four default RowFields.
                switch (DetailLevel)
                {
                    case HBOlapDetailLevel.Month:
                        {
                            fields = ",datepart('yyyy', date_) AS [Год], datepart('q', date_) AS [Квартал], datepart('m', date_) AS [Месяц], datepart('d', date_) AS [День]";
                            group_by_fields = ",datepart('yyyy', date_), datepart('q', date_), datepart('m', date_)";
                            break;
                        }
                    case HBOlapDetailLevel.Quarter:
                        {

                            fields = ",datepart('yyyy', date_) AS [Год], datepart('q', date_) AS [Квартал]";
                            group_by_fields = ",datepart('yyyy', date_), datepart('q', date_)";
                            break;
                        }
                    case HBOlapDetailLevel.Year:
                        {
                            fields = ",datepart('yyyy', date_) AS [Год]";
                            group_by_fields = ",datepart('yyyy', date_)";
                            break;
                        }
                }

                // Takes only the four columns that the union below expects from the helper's SQL.
                string select_calendar = "SELECT date_,credit,debit,sum_ FROM ({0})";

                HBReporterHelper helper = new HBReporterHelper();

                helper.Connection = _connection;

                // The filter selects transactions that credit '1' or a '2.' account and debit a
                // '30.' account. In the union, calendar rows enter with debit and credit swapped
                // and expr -1, so they are booked, negated, to the account in their credit column.
                // max over tbl_1 recovers its single per-day total, and iif turns a missing
                // earlier total into 0. Example: 100 on day 1 and -30 on day 2 give balances of
                // 100 and 70.
                calendar = string.Format(select_calendar, helper.CreateCalendar(
                    _start_date,
                    _end_date,
                    "(credit LIKE '2.%') AND (debit LIKE '30.%') OR (credit = '1') AND (debit LIKE '30.%')"));

                //Остаток = курс валютного рынка
                cmd.CommandText = String.Format(@"
                    select 
                        currency_name as [Валюта],
                        sum_ as [Остаток]{4}
                    from
                        (select date_,sum_,describe_ AS currency_name 
                        from
                            ((SELECT tbl_1.date_,max(tbl_1.sum_)+iif(sum(tbl_2.sum_) is null,0,sum(tbl_2.sum_)) as sum_,tbl_1.currency_id
                            FROM
                                ((SELECT date_,sum(sum_) as sum_,currency_id
                                FROM
                                    (SELECT date_,sum_*expr as sum_,iif(expr=1,credit,debit) AS currency_id
                                    FROM
                                        (SELECT date_,sum_,debit,credit,iif(credit='1' or credit LIKE '2.%',1,-1) as expr FROM transactions_log
                                        UNION ALL
                                        SELECT date_,sum_,credit,debit,-1 as expr FROM ({6})))
                                GROUP BY date_,currency_id) tbl_1 LEFT OUTER JOIN
                                (SELECT date_,sum(sum_) as sum_,currency_id
                                FROM
                                    (SELECT date_,sum_*expr as sum_,iif(expr=1,credit,debit) AS currency_id
                                    FROM
                                        (SELECT date_,sum_,debit,credit,iif(credit='1' or credit LIKE '2.%',1,-1) as expr FROM transactions_log
                                        UNION ALL
                                        SELECT date_,sum_,credit,debit,-1 as expr FROM ({6})))
                                GROUP BY date_,currency_id) tbl_2 ON tbl_1.date_>tbl_2.date_ and tbl_1.currency_id=tbl_2.currency_id)
                            GROUP BY tbl_1.date_,tbl_1.currency_id) tbl_3 INNER JOIN
                            accounts ON tbl_3.currency_id=accounts.name_))
                    where 1=1 {0}{1}{2}{3}",
                    (_start_date != null || _end_date != null) ? "AND " : string.Empty,
                    (_start_date != null) ? "(date_ >= ?)" : string.Empty,
                    (_start_date != null && _end_date != null) ? " AND " : string.Empty,
                    (_end_date != null) ? "(date_ <= ?)" : string.Empty,
                    fields,
                    group_by_fields,
                    calendar);

                // The period filter sits in the outermost WHERE, after the running total, so
                // balances inside the period still include every earlier transaction. Start and
                // end are bound in the order of their placeholders.
                if (_start_date != null)
                {
                    cmd.Parameters.AddWithValue("?", _start_date);
                }
                if (_end_date != null)
                {
                    cmd.Parameters.AddWithValue("?", _end_date);
                }

                return new HBDataRecordCollection(cmd.ExecuteReader());
            }
        }
        #endregion

        #region IHBOlapReport Members


        public string DimensionName
        {
            get { return "Ежедневные остатки"; }
        }

        /// <summary>
        /// Assigned only in InitializeComponent, it drives both the query's date columns and
        /// RowFields.
        /// </summary>
        public HBOlapDetailLevel DetailLevel
        {
            get;
            private set;
        }

        /// <summary>
        /// These names must equal the column aliases that GetOlapData emits for the same level; the
        /// default branch serves Month.
        /// </summary>
        public string[] RowFields
        {
            get 
            {
                switch (DetailLevel)
                {
                    case HBOlapDetailLevel.Year:
                        {
                            return new string[] { "Год" };
                        }
                    case HBOlapDetailLevel.Quarter:
                        {
                            return new string[] { "Год", "Квартал" };
                        }
                    default:
                        {
                            return new string[] { "Год", "Квартал", "Месяц", "День" };
                        }
                }
            }
        }

        /// <summary>
        /// Matches the currency alias in the query, so each currency becomes a pivot column.
        /// </summary>
        public string[] ColumnField
        {
            get { return new string[] { "Валюта" }; }
        }

        public string[] PageFields
        {
            get { return new string[] { }; }
        }

        /// <summary>
        /// Names the balance alias produced by the query.
        /// </summary>
        public string DataField
        {
            get { return "Остаток"; }
        }

        /// <summary>
        /// Avg makes a rolled-up cell the mean of its daily balances, where Sum would add the same
        /// balance once per day.
        /// </summary>
        public HBOlapConsolidationFunction ConsolidationFunction
        {
            get { return HBOlapConsolidationFunction.Avg; }
        }

        #endregion
    }
}
