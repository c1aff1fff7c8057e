/*
 * Answers a tree-shaped liabilities report. GetReportNodesCore takes the path of node names chosen
 * so far and returns the child nodes, each a "name: sum" string built from grouped sums over
 * transactions_log. The four movement branches share one pattern: _GetData fills one of six query
 * templates with a fixed account predicate, the optional date bounds and positional parameters.
 * The remainder branch uses _GetRemainderData with balance queries that honour only the end date.
 * CreateLiabilitiesReporter stores the connection and dates once, and every query reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
    [Guid("F7DA633F-E279-4AB1-9692-B9D3BA65709C")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Description("Компонент HB 2.0 \"Отчет по обязательствам\".")]
    [ComDefaultInterface(typeof(IHBReporter))]
    [Transaction(TransactionOption.NotSupported)]
    [PrivateComponent]
    public sealed class HBLiabilitiesReporter : HBReporterBase
    {
        #region Fields
        /// <summary>
        /// Every query uses this connection, and nothing here opens or closes it. It must already
        /// be open when a node is requested, because ExecuteReader needs an open connection.
        /// </summary>
        private OleDbConnection _connection;
        /// <summary>
        /// Null means no lower bound. When set, movement queries add (date_ &gt;= ?), but remainder
        /// queries ignore it, because a balance must include all earlier history.
        /// </summary>
        private DateTime? _start_date = null;
        /// <summary>
        /// Null means no upper bound. When set, it limits both movement and remainder queries.
        /// </summary>
        private DateTime? _end_date = null;
        
        /// <summary>
        /// These node names are both the category labels returned to the caller and the switch keys
        /// in GetReportNodesCore. Path text sent back must therefore match them exactly.
        /// </summary>
        const string DEBT_ADD = "Образование дебиторской задолженности";
        const string DEBT_REPAYMENT = "Возврат дебиторской задолженности";
        const string CREDIT_ADD = "Образование кредиторской задолженности";
        const string CREDIT_REPAYMENT = "Возврат кредиторской задолженности";
        const string REMAINDER = "Остаток";
        const string DEBT_REMAINDER = "Дебиторская задолженность";
        const string CREDIT_REMAINDER = "Кредиторская задолженность";

        /// <summary>
        /// Level-one movement template. {0} takes the account predicate that selects rows, the
        /// debit account is joined to accounts, and sums are grouped by its describe_. {1} to {4}
        /// receive the optional date filter from _GetData, and WHERE 1=1 lets that filter always
        /// start with AND.
        /// </summary>
        private const string _query0 = @"
            SELECT 
                SUM(derivedtbl_1.sum_) AS sum_, 
                accounts.describe_ AS expr
            FROM 
                ((SELECT date_, debit, credit, sum_ 
                FROM transactions_log 
                WHERE {0}) derivedtbl_1 INNER JOIN 
                accounts ON derivedtbl_1.debit = accounts.name_) 
            WHERE 1=1 {1}{2}{3}{4}
            GROUP BY accounts.describe_";
        /// <summary>
        /// Same as _query0, but it joins and groups by the credit account. This lets each movement
        /// type be grouped by whichever side is account '1' or starts with '2.'.
        /// </summary>
        private const string _query0_1 = @"
            SELECT 
                SUM(derivedtbl_1.sum_) AS sum_, 
                accounts.describe_ AS expr
            FROM 
                ((SELECT date_, debit, credit, sum_ 
                FROM transactions_log 
                WHERE {0}) derivedtbl_1 INNER JOIN 
                accounts ON derivedtbl_1.credit = accounts.name_) 
            WHERE 1=1 {1}{2}{3}{4}
            GROUP BY accounts.describe_";
        /// <summary>
        /// Level-two template: the debit account's describe_ must equal the first positional
        /// parameter, and sums are grouped by the credit account's describe_. This ? comes before
        /// the date placeholders, so _GetData adds the caller's parameters before the dates.
        /// </summary>
        private const string _query1 = @"
            SELECT 
                SUM(derivedtbl_1.sum_) AS sum_, 
                accounts_1.describe_ AS expr 
            FROM 
                (((SELECT date_, debit, credit, sum_ 
                FROM transactions_log 
                WHERE {0}) derivedtbl_1 INNER JOIN 
                accounts ON derivedtbl_1.debit = accounts.name_) INNER JOIN 
                accounts accounts_1 ON derivedtbl_1.credit = accounts_1.name_) 
            WHERE (accounts.describe_ = ?) {1}{2}{3}{4} 
            GROUP BY accounts_1.describe_";
        /// <summary>
        /// Mirror of _query1 with debit and credit swapped: it filters on the credit account and
        /// groups by the debit account.
        /// </summary>
        private const string _query1_1 = @"
            SELECT 
                SUM(derivedtbl_1.sum_) AS sum_, 
                accounts_1.describe_ AS expr 
            FROM 
                (((SELECT date_, debit, credit, sum_ 
                FROM transactions_log 
                WHERE {0}) derivedtbl_1 INNER JOIN 
                accounts ON derivedtbl_1.credit = accounts.name_) INNER JOIN 
                accounts accounts_1 ON derivedtbl_1.debit = accounts_1.name_) 
            WHERE (accounts.describe_ = ?) {1}{2}{3}{4} 
            GROUP BY accounts_1.describe_";
        /// <summary>
        /// Level-three template: it filters on the debit-side and then the credit-side describe_,
        /// taken in that order from the parameters. Sums are grouped by transaction date, so each
        /// node is one date's total.
        /// </summary>
        private const string _query2 = @"
            SELECT 
                SUM(derivedtbl_1.sum_) AS sum_, 
                derivedtbl_1.date_ as expr
            FROM 
                (((SELECT date_, debit, credit, sum_ 
                FROM transactions_log 
                WHERE 
                    {0}) derivedtbl_1 INNER JOIN 
                accounts ON derivedtbl_1.debit = accounts.name_) INNER JOIN 
                accounts accounts_1 ON derivedtbl_1.credit = accounts_1.name_) 
            WHERE 
                (accounts.describe_ = ?) AND 
                (accounts_1.describe_ = ?) {1}{2}{3}{4} 
            GROUP BY derivedtbl_1.date_";
        /// <summary>
        /// Mirror of _query2: the first parameter is matched against the credit account and the
        /// second against the debit account.
        /// </summary>
        private const string _query2_1 = @"
            SELECT 
                SUM(derivedtbl_1.sum_) AS sum_, 
                derivedtbl_1.date_ as expr
            FROM 
                (((SELECT date_, debit, credit, sum_ 
                FROM transactions_log 
                WHERE 
                    {0}) derivedtbl_1 INNER JOIN 
                accounts ON derivedtbl_1.credit = accounts.name_) INNER JOIN 
                accounts accounts_1 ON derivedtbl_1.debit = accounts_1.name_) 
            WHERE 
                (accounts.describe_ = ?) AND 
                (accounts_1.describe_ = ?) {1}{2}{3}{4} 
            GROUP BY derivedtbl_1.date_";
        #endregion Fields

        #region Constructors
        public HBLiabilitiesReporter()
        {
        }
        #endregion Constructors

        #region Static methods
        /// <summary>
        /// Stores the connection and optional period without checking their order. A start after
        /// the end makes the date filter match no rows, so every movement list comes back empty.
        /// </summary>
        public static HBLiabilitiesReporter CreateLiabilitiesReporter(OleDbConnection connection, DateTime? startDate, DateTime? endDate)
        {
            HBLiabilitiesReporter reporter = new HBLiabilitiesReporter();
            reporter.InitializeComponent(connection, startDate, endDate);
            return reporter;
        }
        #endregion Static methods

        #region Initialization
        void InitializeComponent(OleDbConnection connection, DateTime? startDate, DateTime? endDate)
        {
            _connection = connection;
            _start_date = startDate;
            _end_date = endDate;
        }
        #endregion Initialization       

        #region Overrides
        /// <summary>
        /// Maps a path of chosen names to its children. Null gives the single root and an empty
        /// path gives the five categories. For movements, one name lists groups, two names list one
        /// group's counterparts, and three names list dates; for example, [DEBT_ADD, X] calls
        /// _GetDebtAdd(X). Any path that matches no case, including longer paths or unknown names,
        /// falls through to an empty array.
        /// </summary>
        protected override string[] GetReportNodesCore(string[] path)
        {
            if (path == null)
                return new string[] { "Обязательства" };

            switch (path.Length)
            {
                case 0:
                    return new string[] { DEBT_ADD, DEBT_REPAYMENT, CREDIT_ADD, CREDIT_REPAYMENT, REMAINDER};
                case 1:
                    switch (path[0])
                    {
                        case DEBT_ADD:
                            return _GetDebtAdd();
                        case DEBT_REPAYMENT:
                            return _GetDebtRepayment();
                        case CREDIT_ADD:
                            return _GetCreditAdd();
                        case CREDIT_REPAYMENT:
                            return _GetCreditRepayment();
                        case REMAINDER:
                            // The remainder branch has a fixed second level; the balances
                            // themselves come one level deeper.
                            return new string[] { DEBT_REMAINDER, CREDIT_REMAINDER };
                    }
                    break;
                case 2:
                    switch (path[0])
                    {
                        case DEBT_ADD:
                            return _GetDebtAdd(path[1]);
                        case DEBT_REPAYMENT:
                            return _GetDebtRepayment(path[1]);
                        case CREDIT_ADD:
                            return _GetCreditAdd(path[1]);
                        case CREDIT_REPAYMENT:
                            return _GetCreditRepayment(path[1]);
                        case REMAINDER:
                            switch (path[1])
                            {
                                case DEBT_REMAINDER:
                                    return _GetDebtRemainder();
                                case CREDIT_REMAINDER:
                                    return _GetCreditRemainder();
                            }
                            break;
                    }
                    break;
                case 3:
                    switch (path[0])
                    {
                        case DEBT_ADD:
                            return _GetDebtAdd(path[1], path[2]);
                        case DEBT_REPAYMENT:
                            return _GetDebtRepayment(path[1], path[2]);
                        case CREDIT_ADD:
                            return _GetCreditAdd(path[1], path[2]);
                        case CREDIT_REPAYMENT:
                            return _GetCreditRepayment(path[1], path[2]);
                        // At depth three the remainder branch passes only path[2]; path[1] just
                        // chooses debt or credit.
                        case REMAINDER:
                            switch (path[1])
                            {
                                case DEBT_REMAINDER:
                                    return _GetDebtRemainder(path[2]);
                                case CREDIT_REMAINDER:
                                    return _GetCreditRemainder(path[2]);
                            }
                            break;
                    }
                    break;
            }

            return new string[0];
        }
        #endregion Overrides

        #region Methods
        /// <summary>
        /// Builds and runs one movement query and formats each row as "expr: sum_". {1} to {4}
        /// become the date filter: "AND (date_ &gt;= ?) AND (date_ &lt;= ?)" with both dates, "AND
        /// (date_ &lt;= ?)" with only the end date, nothing with neither. OLE DB parameters are
        /// positional, and in every template the caller's ? markers come before the date filter. So
        /// the caller's parameters are added first, then the start date, then the end date.
        /// </summary>
        private string[] _GetData(string query, string predicate, object[] parameters)
        {
            using (OleDbCommand command = _connection.CreateCommand())
            {
                command.CommandText = string.Format(query, predicate,
                    _start_date.HasValue || _end_date.HasValue ? "AND " : string.Empty, //1
                    _start_date.HasValue ? "(date_ >= ?)" : string.Empty, //2
                    _start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty, //3
                    _end_date.HasValue ? "(date_ <= ?)" : string.Empty); //4

                foreach (object item in parameters)
                    command.Parameters.AddWithValue("?", item);

                // Sets the provider type to Date explicitly instead of keeping the type
                // AddWithValue infers from the boxed value.
                if (_start_date.HasValue)
                    command.Parameters.AddWithValue("?", _start_date).OleDbType = OleDbType.Date;

                if (_end_date.HasValue)
                    command.Parameters.AddWithValue("?", _end_date).OleDbType = OleDbType.Date;

                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    List<string> items = new List<string>();
                    while (reader.Read())
                    {
                        // Date groups from the level-three templates are shown with
                        // ToShortDateString, which follows the current culture; any other expr
                        // uses ToString. The sum is also formatted with the current culture, so
                        // group X totalling 150.5 becomes "X: 150.5" under an invariant-style
                        // culture.
                        items.Add(
                            string.Format(
                                "{0}: {1}",
                                reader.GetFieldType(reader.GetOrdinal("expr")) != typeof (DateTime)
                                    ? reader["expr"].ToString()
                                    : ((DateTime) reader["expr"]).ToShortDateString(),
                                reader["sum_"]
                            ));
                    }
                    return items.ToArray();
                }
            }
        }
        /// <summary>
        /// Balance counterpart of _GetData. The template has a single {0} slot, filled with "AND
        /// (date_ &lt;= ?)" only when an end date is set, so balances stop at the end date and
        /// include everything before it. Caller parameters come before the date because their ?
        /// appears first in the SQL. Only expr and sum_ are read, so any extra selected columns are
        /// ignored.
        /// </summary>
        private string[] _GetRemainderData(string query, object[] parameters)
        {
            using (OleDbCommand command = _connection.CreateCommand())
            {
                command.CommandText = string.Format(query, _end_date.HasValue ? "AND (date_ <= ?)" : string.Empty);

                foreach (object item in parameters)
                    command.Parameters.AddWithValue("?", item);

                if (_end_date.HasValue)
                    command.Parameters.AddWithValue("?", _end_date).OleDbType = OleDbType.Date;

                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    List<string> items = new List<string>();
                    while (reader.Read())
                    {
                        items.Add(
                            string.Format(
                                "{0}: {1}",
                                reader.GetFieldType(reader.GetOrdinal("expr")) != typeof (DateTime)
                                    ? reader["expr"].ToString()
                                    : ((DateTime) reader["expr"]).ToShortDateString(),
                                reader["sum_"]
                            ));
                    }
                    return items.ToArray();
                }
            }
        }

        /// <summary>
        /// The predicate relies on AND binding tighter than OR, so it reads as two alternatives:
        /// debit '1' with a credit starting '6.', or a debit starting '2.' with a credit starting
        /// '6.'. _query0 groups by the debit side, which is the '1' or '2.' account.
        /// </summary>
        private string[] _GetDebtAdd()
        {
            return _GetData(_query0, "(debit='1') AND (credit LIKE '6.%') OR (debit LIKE '2.%') AND (credit LIKE '6.%')", new object[0]);
        }
        /// <summary>
        /// Same predicate shape with the sides reversed. _query0_1 groups by the credit account,
        /// which here is the '1' or '2.' side.
        /// </summary>
        private string[] _GetDebtRepayment()
        {
            return _GetData(_query0_1, "(debit LIKE '6.%') AND (credit='1') OR (debit LIKE '6.%') AND (credit LIKE '2.%')", new object[0]);
        }
        /// <summary>
        /// Movements from '7.' accounts into '1' or '2.' accounts, grouped by the credit side,
        /// again the '1' or '2.' account.
        /// </summary>
        private string[] _GetCreditAdd()
        {
            return _GetData(_query0_1, "(debit LIKE '7.%') AND (credit='1') OR (debit LIKE '7.%') AND (credit LIKE '2.%')", new object[0]);
        }
        /// <summary>
        /// Movements from '1' or '2.' accounts into '7.' accounts, grouped by the debit side.
        /// </summary>
        private string[] _GetCreditRepayment()
        {
            return _GetData(_query0, "(debit='1') AND (credit LIKE '7.%') OR (debit LIKE '2.%') AND (credit LIKE '7.%')", new object[0]);
        }
        /// <summary>
        /// Net balance per currency_id group. The first UNION ALL branch adds movements from '1' or
        /// '2.' accounts into '6.' accounts, and the second subtracts movements in the reverse
        /// direction. Both branches rename columns so they line up as contractor_id and
        /// currency_id. For example, 1000 added and 400 returned in one group gives 600. HAVING
        /// with ROUND to 2 places drops groups whose balance rounds to zero.
        /// </summary>
        private string[] _GetDebtRemainder()
        {
            return _GetRemainderData(@"
                SELECT accounts.describe_ AS expr, SUM(derivedtbl_1.sum_) AS sum_
                FROM 
                    (((SELECT date_, credit AS contractor_id, debit AS currency_id, sum_
                    FROM transactions_log
                    WHERE 
                        (debit LIKE '2.%') AND (credit LIKE '6.%') OR 
                        (debit = '1') AND (credit LIKE '6.%')
                    UNION ALL
                    SELECT date_, debit AS contractor_id, credit AS currency_id, -sum_ AS sum_
                    FROM transactions_log transactions_log_1
                    WHERE
                        (credit LIKE '2.%') AND (debit LIKE '6.%') OR 
                        (credit = '1') AND (debit LIKE '6.%')) derivedtbl_1 INNER JOIN
                    accounts accounts_1 ON derivedtbl_1.contractor_id = accounts_1.name_) INNER JOIN
                    accounts ON derivedtbl_1.currency_id = accounts.name_)
                WHERE 1=1 {0}
                GROUP BY accounts.describe_
                HAVING (ROUND(SUM(derivedtbl_1.sum_),2) <> 0)", new object[0]);
        }
        /// <summary>
        /// Same balance scheme for '7.' accounts. Movements out of '7.' accounts into '1' or '2.'
        /// count as positive, and the reverse direction counts as negative.
        /// </summary>
        private string[] _GetCreditRemainder()
        {
            return _GetRemainderData(@"
                SELECT accounts.describe_ AS expr, SUM(derivedtbl_1.sum_) AS sum_
                FROM 
                    (((SELECT date_, debit AS contractor_id, credit AS currency_id, sum_
                    FROM transactions_log
                    WHERE 
                        (credit LIKE '2.%') AND (debit LIKE '7.%') OR 
                        (credit = '1') AND (debit LIKE '7.%')
                    UNION ALL
                    SELECT date_, credit AS contractor_id, debit AS currency_id, -sum_ AS sum_
                    FROM transactions_log transactions_log_1
                    WHERE
                        (debit LIKE '2.%') AND (credit LIKE '7.%') OR 
                        (debit = '1') AND (credit LIKE '7.%')) derivedtbl_1 INNER JOIN
                    accounts accounts_1 ON derivedtbl_1.contractor_id = accounts_1.name_) INNER JOIN
                    accounts ON derivedtbl_1.currency_id = accounts.name_)
                WHERE 1=1 {0}
                GROUP BY accounts.describe_
                HAVING (ROUND(SUM(derivedtbl_1.sum_),2) <> 0)", new object[0]);
        }

        /// <summary>
        /// Level-two nodes: counterparts of the chosen group, with currencyName bound to the ? in
        /// _query1.
        /// </summary>
        private string[] _GetDebtAdd(string currencyName)
        {
            return _GetData(_query1, "(debit='1') AND (credit LIKE '6.%') OR (debit LIKE '2.%') AND (credit LIKE '6.%')", new object[] { currencyName });
        }
        /// <summary>
        /// Same as _GetDebtRepayment(), narrowed by currencyName on the credit side through
        /// _query1_1.
        /// </summary>
        private string[] _GetDebtRepayment(string currencyName)
        {
            return _GetData(_query1_1, "(debit LIKE '6.%') AND (credit='1') OR (debit LIKE '6.%') AND (credit LIKE '2.%')", new object[] { currencyName });
        }
        /// <summary>
        /// Same as _GetCreditAdd(), narrowed by currencyName on the credit side through _query1_1.
        /// </summary>
        private string[] _GetCreditAdd(string currencyName)
        {
            return _GetData(_query1_1, "(debit LIKE '7.%') AND (credit='1') OR (debit LIKE '7.%') AND (credit LIKE '2.%')", new object[] { currencyName });
        }
        /// <summary>
        /// Same as _GetCreditRepayment(), narrowed by currencyName on the debit side through
        /// _query1.
        /// </summary>
        private string[] _GetCreditRepayment(string currencyName)
        {
            return _GetData(_query1, "(debit='1') AND (credit LIKE '7.%') OR (debit LIKE '2.%') AND (credit LIKE '7.%')", new object[] { currencyName });
        }
        /// <summary>
        /// Balances per contractor within one currency_id group. currencyName binds the ? ahead of
        /// the optional end-date ?, and grouping by both describe_ values keeps one row per
        /// contractor. The extra currency_name column is selected but never read by
        /// _GetRemainderData.
        /// </summary>
        private string[] _GetDebtRemainder(string currencyName)
        {
            return _GetRemainderData(@"
                SELECT accounts_1.describe_ AS expr, accounts.describe_ AS currency_name, SUM(derivedtbl_1.sum_) AS sum_
                FROM 
                    (((SELECT date_, credit AS contractor_id, debit AS currency_id, sum_
                    FROM transactions_log
                    WHERE 
                        (debit LIKE '2.%') AND (credit LIKE '6.%') OR 
                        (debit = '1') AND (credit LIKE '6.%')
                    UNION ALL
                    SELECT date_, debit AS contractor_id, credit AS currency_id, -sum_ AS sum_
                    FROM transactions_log transactions_log_1
                    WHERE
                        (credit LIKE '2.%') AND (debit LIKE '6.%') OR 
                        (credit = '1') AND (debit LIKE '6.%')) derivedtbl_1 INNER JOIN
                    accounts accounts_1 ON derivedtbl_1.contractor_id = accounts_1.name_) INNER JOIN
                    accounts ON derivedtbl_1.currency_id = accounts.name_)
                WHERE accounts.describe_=? {0}
                GROUP BY accounts_1.describe_, accounts.describe_
                HAVING (ROUND(SUM(derivedtbl_1.sum_),2) <> 0)", new object[] { currencyName });
        }
        /// <summary>
        /// Credit-side version of the per-contractor balance. It uses the same signs as
        /// _GetCreditRemainder, restricted to the currency_id group named by currencyName.
        /// </summary>
        private string[] _GetCreditRemainder(string currencyName)
        {
            return _GetRemainderData(@"
                SELECT accounts_1.describe_ AS expr, accounts.describe_ AS currency_name, SUM(derivedtbl_1.sum_) AS sum_
                FROM 
                    (((SELECT date_, debit AS contractor_id, credit AS currency_id, sum_
                    FROM transactions_log
                    WHERE 
                        (credit LIKE '2.%') AND (debit LIKE '7.%') OR 
                        (credit = '1') AND (debit LIKE '7.%')
                    UNION ALL
                    SELECT date_, credit AS contractor_id, debit AS currency_id, -sum_ AS sum_
                    FROM transactions_log transactions_log_1
                    WHERE
                        (debit LIKE '2.%') AND (credit LIKE '7.%') OR 
                        (debit = '1') AND (credit LIKE '7.%')) derivedtbl_1 INNER JOIN
                    accounts accounts_1 ON derivedtbl_1.contractor_id = accounts_1.name_) INNER JOIN
                    accounts ON derivedtbl_1.currency_id = accounts.name_)
                WHERE accounts.describe_=? {0}
                GROUP BY accounts_1.describe_, accounts.describe_
                HAVING (ROUND(SUM(derivedtbl_1.sum_),2) <> 0)", new object[] { currencyName });
        }
        
        /// <summary>
        /// Date totals for one group and counterpart pair. The two values bind to the two ? markers
        /// in _query2 in this order, followed by any date parameters.
        /// </summary>
        private string[] _GetDebtAdd(string currencyName, string contractor)
        {
            return _GetData(_query2, "(debit='1') AND (credit LIKE '6.%') OR (debit LIKE '2.%') AND (credit LIKE '6.%')", new object[] { currencyName, contractor });
        }
        /// <summary>
        /// The pair binds to _query2_1, so currencyName is matched on the credit side and
        /// contractor on the debit side.
        /// </summary>
        private string[] _GetDebtRepayment(string currencyName, string contractor)
        {
            return _GetData(_query2_1, "(debit LIKE '6.%') AND (credit='1') OR (debit LIKE '6.%') AND (credit LIKE '2.%')", new object[] { currencyName, contractor });
        }
        /// <summary>
        /// Same binding as _GetDebtRepayment with the '7.' predicate.
        /// </summary>
        private string[] _GetCreditAdd(string currencyName, string contractor)
        {
            return _GetData(_query2_1, "(debit LIKE '7.%') AND (credit='1') OR (debit LIKE '7.%') AND (credit LIKE '2.%')", new object[] { currencyName, contractor });
        }
        /// <summary>
        /// Same binding as _GetDebtAdd with the '7.' predicate.
        /// </summary>
        private string[] _GetCreditRepayment(string currencyName, string contractor)
        {
            return _GetData(_query2, "(debit='1') AND (credit LIKE '7.%') OR (debit LIKE '2.%') AND (credit LIKE '7.%')", new object[] { currencyName, contractor });
        }
        #endregion Methods
    }
}
