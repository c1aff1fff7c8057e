/*
 * Manages profit records in a double-entry ledger kept in an OLE DB database. Profit categories
 * are leaf rows of the accounts table whose code starts with '30.'. Each profit is a
 * transactions_log row that debits such a category and credits a currency account, coded '1' or
 * under '2.'. The data members create their own commands on the one connection handed to
 * CreateHBProfits, so that factory must run before they are used. Callers pass names, which the
 * SQL resolves to account codes by matching describe_, and write methods turn a zero-row result
 * into HBException. Listings go through _GetProfits, and report and OLAP requests are passed on to
 * report classes with the same connection.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using PELRILOR.ServerSideComponents.Reports;

namespace PELRILOR.ServerSideComponents
{
    /// <summary>
    /// Runs as a private serviced component without transactions, and Synchronization serializes
    /// calls into an instance. With ClassInterfaceType.None no class interface is generated, so COM
    /// clients see IHBProfits by default.
    /// </summary>
    [
    PrivateComponent,
    Transaction(TransactionOption.NotSupported)
    ]
    [
    ComVisible(true),
    Guid("15EF52AB-BE69-4f84-AA79-5652CF8828C3"),
    System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None),
    ComDefaultInterface(typeof(IHBProfits))
    ]
    [
    Description("Компонент HB 2.0 \"Доходы\"")
    ]
    [Synchronization]
    public sealed class HBProfits : ServicedComponent, IHBProfits, IHBReportProvider, IHBOlapReportProvider
    {
        /// <summary>
        /// Shared by every query and handed on to report objects. It is assigned only in
        /// InitializeComponent, which only the factory calls, so an instance made with the public
        /// constructor keeps it null.
        /// </summary>
        private OleDbConnection _connect;

        #region Constructor & Factory

        /// <summary>
        /// ServicedComponent activation needs a public parameterless constructor, which is why
        /// setup lives in the factory instead.
        /// </summary>
        public HBProfits()
        {
        }

        public static HBProfits CreateHBProfits(OleDbConnection connection)
        {
            HBProfits profits = new HBProfits();

            profits.InitializeComponent(connection);

            return profits;
        }

        private void InitializeComponent(OleDbConnection connection)
        {
            _connect = connection;
        }

        #endregion

        #region IHBProfits Members

        /// <summary>
        /// Inserts one profit transaction and returns its log id. The inner derived tables pick the
        /// currency account, '1' or a '2.' leaf, whose describe_ equals currency, and the outer
        /// table picks the '30.' leaf whose describe_ equals profitName. Their cross product is
        /// what gets inserted, with count_ fixed at 1. AutoComplete votes to commit when the method
        /// returns and to abort when it throws.
        /// </summary>
        [AutoComplete]
        public int Add(DateTime date, string profitName, double sum, string currency)
        {
            using (OleDbCommand cmd = _connect.CreateCommand())
            {
                // If either name matches no account, the product is empty, nothing is inserted and
                // the check below throws. If a name matches several accounts, one row is inserted
                // per combination.
                cmd.CommandText = @"INSERT INTO transactions_log (debit, credit, date_, sum_, count_) 
                                    SELECT accounts.name_ AS profit_id, derivedtbl_1.name_ AS currenty_id, 
                                        derivedtbl_1.date_, derivedtbl_1.sum_, derivedtbl_1.count_ 
                                    FROM accounts, (SELECT name_, ? AS date_, ? AS sum_, 1 AS count_ 
                                                    FROM (SELECT name_, describe_ FROM accounts accounts_1 
                                                        WHERE (is_group = 0) AND (name_ = '1') 
                                                            OR (is_group = 0) AND (name_ LIKE '2.%')) derivedtbl_0 
                                                    WHERE (describe_ = ?)) derivedtbl_1 
                                    WHERE (accounts.name_ LIKE '30.%') AND (accounts.is_group = 0) 
                                        AND (accounts.describe_ = ?)";

                // OLE DB binds '?' by position, so these must stay in placeholder order: date,
                // sum, currency, then profit name. Date drops the time of day, so 14:30 on some
                // day is stored as midnight of that day.
                cmd.Parameters.AddWithValue("?", date.Date);
                cmd.Parameters.AddWithValue("?", sum);
                cmd.Parameters.AddWithValue("?", currency);
                cmd.Parameters.AddWithValue("?", profitName);

                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось добавить новую запись");
                }
            }

            // @@IDENTITY is read on the same connection straight after the insert, so it yields
            // the identity that insert produced, or the last one when several rows went in.
            using (OleDbCommand cmd = _connect.CreateCommand())
            {
                cmd.CommandText = "SELECT @@IDENTITY";
                
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Deletes a profit transaction by log id. The debit filter limits the delete to rows
        /// posted against a '30.' account, so an id of another kind of transaction matches nothing
        /// and throws HBException, just like an unknown id.
        /// </summary>
        [AutoComplete]
        public void Remove(int logId)
        {
            using (OleDbCommand cmd = _connect.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM transactions_log WHERE (transactions_log.debit LIKE '30.%') AND (transactions_log.log_id = ?)";

                cmd.Parameters.AddWithValue("?", logId);
                
                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось удалить запись");
                }
            }
        }

        /// <summary>
        /// Rewrites date, profit account, currency account and sum of one transaction, resolving
        /// names as Add does, and leaves count_ as stored. The derived table tbl1 carries logId as
        /// a column, so the join picks out the target row. An unknown id or name produces no joined
        /// row, no update and an HBException.
        /// </summary>
        [AutoComplete]
        public void Edit(int logId, DateTime date, string profitName, double sum, string currency)
        {
            using (OleDbCommand cmd = _connect.CreateCommand())
            {
                cmd.CommandText = @"UPDATE transactions_log INNER JOIN 
                                   (SELECT accounts.name_ AS profit_id, derivedtbl_1.name_ AS currency_id, 
                                        derivedtbl_1.log_id, derivedtbl_1.date_, derivedtbl_1.sum_, 
                                        derivedtbl_1.count_ 
                                    FROM accounts, (SELECT name_, ? AS log_id, ? AS date_, ? AS sum_, 1 AS count_ 
                                                    FROM (SELECT name_, describe_ FROM accounts accounts_1 
                                                        WHERE (is_group = 0) AND (name_ = '1') 
                                                            OR (is_group = 0) AND (name_ LIKE '2.%')) derivedtbl_0 
                                                    WHERE (describe_ = ?)) derivedtbl_1 
                                    WHERE (accounts.name_ LIKE '30.%') AND (accounts.is_group = 0) 
                                        AND (accounts.describe_ = ?)) tbl1
                                    ON transactions_log.log_id=tbl1.log_id
                                    SET transactions_log.date_=tbl1.date_,
                                        transactions_log.debit=tbl1.profit_id,
                                        transactions_log.credit=tbl1.currency_id,
                                        transactions_log.sum_=tbl1.sum_";

                // The positional order is logId, date, sum, currency, then profit name, which is
                // the order the placeholders appear from the inner to the outer select.
                cmd.Parameters.AddWithValue("?", logId);
                cmd.Parameters.AddWithValue("?", date.Date);
                cmd.Parameters.AddWithValue("?", sum);
                cmd.Parameters.AddWithValue("?", currency);
                cmd.Parameters.AddWithValue("?", profitName);

                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось обновить запись");
                }
            }
        }

        /// <summary>
        /// Either bound may be null to leave that side of the period open; with both null the
        /// result matches plain enumeration.
        /// </summary>
        public System.Collections.IEnumerable this[DateTime? startDate, DateTime? endDate]
        {
            get 
            {
                return new HBDataRecordCollection(_GetProfits(startDate, endDate));
            }
        }

        /// <summary>
        /// Adds a '30.' leaf with the next free number. The code takes the text after the first dot
        /// of each existing '30.' leaf, converts it with VAL, and uses the maximum plus one. The
        /// aggregate returns a row even when no leaf exists, and then the NULL case yields 1. Str
        /// puts a leading space before positive numbers, which LTRIM strips. Example: existing 30.2
        /// and 30.9 give 30.10. The name is stored as given, so a name added twice will match two
        /// accounts in Add and Edit.
        /// </summary>
        [AutoComplete]
        public void AddProfitName(string name)
        {
            using (OleDbCommand cmd = _connect.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO accounts (name_, describe_, is_group) 
                                    SELECT '30.'+LTRIM(Str(IIF(MAX(VAL(RIGHT(name_, Len(name_)-InStr(name_, '.')))) 
                                        IS NULL,1,MAX(VAL(RIGHT(name_, Len(name_)-InStr(name_, '.'))))+1))) AS Expr1, 
                                        ? AS Expr2, 0 AS Expr3 
                                    FROM accounts accounts_1 
                                    WHERE (is_group = 0) AND (name_ LIKE '30.%')";

                cmd.Parameters.AddWithValue("?", name);

                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось добавить наименование доходов");
                }
            }
        }

        /// <summary>
        /// Renames every '30.' leaf described by oldName. Codes are unchanged, so existing
        /// transactions show the new name. Zero matches throws.
        /// </summary>
        [AutoComplete]
        public void EditProfitName(string oldName, string newName)
        {
            using (OleDbCommand cmd = _connect.CreateCommand())
            {
                cmd.CommandText = @"UPDATE accounts SET describe_ = ? WHERE (accounts.is_group = 0) 
                                        AND (accounts.name_ LIKE '30.%') AND (accounts.describe_ = ?)";

                // newName fills the SET placeholder and oldName the WHERE placeholder, in that
                // positional order.
                cmd.Parameters.AddWithValue("?", newName);
                cmd.Parameters.AddWithValue("?", oldName);

                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось изменить наименование дохода");
                }
            }
        }

        /// <summary>
        /// Deletes the '30.' leaf accounts described by name, and throws when none match.
        /// </summary>
        [AutoComplete]
        public void RemoveProfitName(string name)
        {
            using (OleDbCommand cmd = _connect.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM accounts WHERE (accounts.is_group = 0) 
                                    AND (accounts.name_ LIKE '30.%') AND (accounts.describe_ = ?)";

                cmd.Parameters.AddWithValue("?", name);

                // Only the category row is deleted; the database refuses it while transactions
                // still reference its code.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось удалить наименование дохода");
                }
            }
        }

        /// <summary>
        /// Lists each profit category as code and name. The open reader is wrapped in
        /// HBDataRecordCollection for the caller to read.
        /// </summary>
        public IEnumerable ProfitsNames
        {
            get
            {
                using (OleDbCommand cmd = _connect.CreateCommand())
                {
                    cmd.CommandText = @"SELECT name_ AS profit_id, describe_ AS profit_name 
                                        FROM accounts WHERE (is_group = 0) AND (name_ LIKE '30.%')";

                    return new HBDataRecordCollection(cmd.ExecuteReader());
                }
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Enumerates every profit transaction without date bounds, using HBDataRecordEnumerator
        /// rather than a collection.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new HBDataRecordEnumerator(_GetProfits(null, null));
        }

        #endregion
        
        /// <summary>
        /// Joins each transaction to accounts twice: through debit for the profit name and through
        /// credit for the currency name. The WHERE has two OR branches, credit '1' and credit under
        /// '2.'. Because AND binds tighter than OR, the date fragment is spliced into both
        /// branches. Example: with only startDate set, {0}{1} become 'AND (transactions_log.date_
        /// &gt;= ?)' and {2}{3} are empty; with both dates set, ' AND ' joins the two conditions.
        /// Rows come newest date first, then by log_id.
        /// </summary>
        private IDataReader _GetProfits(DateTime? startDate, DateTime? endDate)
        {
            using (OleDbCommand cmd = _connect.CreateCommand())
            {
                cmd.CommandText = string.Format(@"SELECT transactions_log.log_id, transactions_log.date_, 
                                    accounts.describe_ AS profit_name, transactions_log.sum_, 
                                    accounts_1.describe_ AS currency_name 
                                    FROM ((transactions_log INNER JOIN accounts 
                                    ON transactions_log.debit = accounts.name_) INNER JOIN accounts accounts_1 
                                    ON transactions_log.credit = accounts_1.name_) 
                                    WHERE (transactions_log.debit LIKE '30.%') 
                                    AND (transactions_log.credit = '1') {0} {1}{2}{3} 
                                    OR (transactions_log.debit LIKE '30.%') 
                                    AND (transactions_log.credit LIKE '2.%') {0} {1}{2}{3} 
                                    ORDER BY date_ DESC,log_id",
                    (startDate != null || endDate != null) ? "AND " : string.Empty,
                    (startDate != null) ? "(transactions_log.date_ >= ?)" : string.Empty,
                    (startDate != null && endDate != null) ? " AND " : string.Empty,
                    (endDate != null) ? "(transactions_log.date_ <= ?)" : string.Empty);

                // Each branch carries its own placeholders, so the bounds are bound twice in the
                // order the '?' marks appear: start and end for the first branch, then start and
                // end again for the second.
                if (startDate != null)
                {
                    cmd.Parameters.AddWithValue("?", startDate);
                }
                if (endDate != null)
                {
                    cmd.Parameters.AddWithValue("?", endDate);
                }

                if (startDate != null)
                {
                    cmd.Parameters.AddWithValue("?", startDate);
                }
                if (endDate != null)
                {
                    cmd.Parameters.AddWithValue("?", endDate);
                }

                return cmd.ExecuteReader();
            }
        }

        #region IHBReportProvider Members

        /// <summary>
        /// Hands the connection and period unchanged to the profits reporter; no query runs here.
        /// </summary>
        public IHBReporter GetReporter(DateTime? startDate, DateTime? endDate)
        {
            return HBProfitsReporter.CreateProfitsReporter(_connect, startDate, endDate);
        }

        #endregion

        #region IHBOlapReportProvider Members

        /// <summary>
        /// Returns exactly two OLAP views over the same connection, level and period: profits at
        /// index 0 and the ratio of expenses to profits at index 1.
        /// </summary>
        public IHBOlapReport[] GetOlapReports(HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
        {
            IHBOlapReport[] result = new IHBOlapReport[2];

            result[0] =
                HBOlapProfitsReport.CreateOlapProfitsReport(
                    _connect, level, startDate, endDate);
            result[1] =
                HBOlapRatioOfExpensesToProfits.CreateOlapRatioOfExpensesToProfits(
                    _connect, level, startDate, endDate);

            return result;
        }

        #endregion
    }
}
