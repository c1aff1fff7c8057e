/*
 * Manages expenses as a COM+ component over one shared OleDb connection. Expense types are group
 * accounts (is_group = -1) with codes '20.N', and expense names are non-group accounts '20.N.M'
 * beneath them. Each expense is a transactions_log row that debits a currency account ('1' or a
 * '2.' code) and credits a name account. Callers pass descriptions only: Add and Edit resolve
 * currency, name and type inside one statement, and the listing recovers the type by cutting a
 * name's code at its second dot. MergeExpensesName moves log rows before deleting the source name.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Collections;
using PELRILOR.ServerSideComponents.Reports;

namespace PELRILOR.ServerSideComponents
{
    /// <summary>
    /// No COM+ transaction is used, and calls into an instance are serialized. No class interface
    /// is generated, so COM clients see IHBExpenses as the default interface under the fixed class
    /// id.
    /// </summary>
    [Transaction(TransactionOption.NotSupported)]
    [ClassInterface(ClassInterfaceType.None)]
    [PrivateComponent]
    [Synchronization]
    [Description("Компонент HB 2.0 \"Расходы\"")]
    [ComVisible(true),
    Guid("76FE0BBA-7262-4a7d-B4BF-8AA3EA9F8F76"), 
    ComDefaultInterface(typeof(IHBExpenses))]
    public sealed class HBExpenses : 
        ServicedComponent, 
        IHBExpenses,
        IHBReportProvider,
        IHBOlapReportProvider
    {
        /// <summary>
        /// Set only through CreateHBExpenses. The class never opens or closes it, and the reporters
        /// share it.
        /// </summary>
        OleDbConnection _connection;

        public HBExpenses()
        {
        }

        /// <summary>
        /// This is the only path that sets the connection; an instance made with the public
        /// constructor has none.
        /// </summary>
        public static HBExpenses CreateHBExpenses(OleDbConnection connection)
        {
            HBExpenses expenses = new HBExpenses();
            expenses.InitializeComponent(connection);
            return expenses;
        }

        private void InitializeComponent(OleDbConnection connection)
        {
            _connection = connection;
        }

        #region IHBExpenses Members

        /// <summary>
        /// Returns the new log id. AutoComplete makes the COM+ context vote to complete on a normal
        /// return and to abort when an exception leaves the method.
        /// </summary>
        [AutoComplete(true)]
        public int Add(DateTime date,
            string expenseType,
            string expenseName,
            double sum,
            double count,
            string currency)
        {
            // добавляем сведения о расходах в таблицу журнала операций
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // derivedtbl_1 is the currency account whose description matches, carrying the
                // constant date, sum and count. It is crossed with the name account, which must
                // also lie under a type group with the given description. The prefix expression
                // cuts at the second dot: for '20.3.7' the inner InStr finds 3, the outer finds 5,
                // and LEFT keeps '20.3'. A name is thus resolved within its type, and a pair that
                // matches nothing inserts no row.
                comm.CommandText = 
                    "INSERT INTO transactions_log (date_, debit, credit, sum_, count_) " +
                    "SELECT derivedtbl_1.date_, derivedtbl_1.name_ AS debit, accounts.name_ AS credit, " +
    "          derivedtbl_1.sum_, derivedtbl_1.count_ " +
    "FROM accounts, " +
    "         (SELECT name_, ? AS date_, ? AS sum_, ? AS count_ " +
    "         FROM (SELECT name_, describe_ " +
    "               FROM accounts " +
    "               WHERE (is_group = 0) " +
    "                     AND (name_ = '1') OR " +
    "                     (is_group = 0) " +
    "                     AND (name_ LIKE '2.%')) derivedtbl_0 " +
    "         WHERE (describe_ = ?)) derivedtbl_1 " +
    "WHERE (accounts.describe_ = ?) AND " +
    "      (accounts.is_group = 0) AND " +
    "      (accounts.name_ LIKE '20.%') AND " +
    "      (LEFT(accounts.name_, InStr(InStr(accounts.name_, '.') + 1, accounts.name_, '.') - 1) " +
    "         IN " +
    "         (SELECT name_ " +
    "     FROM accounts accounts_1 " +
    "     WHERE (describe_ = ?) AND " +
    "     (is_group = -1) AND " +
    "    (name_ LIKE '20.%')))";

                // Positional binding: date, sum, count, currency, name and type must follow the
                // marker order above.
                comm.Parameters.AddWithValue("?", date.Date);
                comm.Parameters.AddWithValue("?", sum);
                comm.Parameters.AddWithValue("?", count);
                comm.Parameters.AddWithValue("?", currency);
                comm.Parameters.AddWithValue("?", expenseName);
                comm.Parameters.AddWithValue("?", expenseType);

                if (0 == comm.ExecuteNonQuery())
                {
                    throw new HBException("Не удалось добавить новую запись");
                }
            }
            
            // @@IDENTITY returns the last autonumber from this connection, so it must follow the
            // insert on the same connection.
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                comm.CommandText = "SELECT @@IDENTITY";
                return Convert.ToInt32(comm.ExecuteScalar());
            }
        }

        [AutoComplete(true)]
        public void Remove(int logId)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // The '20.' test limits the delete to expense rows, so an id that belongs to
                // another kind of entry deletes nothing and throws.
                comm.CommandText =
                    "DELETE FROM transactions_log " +
                    "WHERE (transactions_log.log_id = ?) AND " +
                    // является одной из проводок по расходам
                    "(transactions_log.credit LIKE '20.%')";
                comm.Parameters.AddWithValue("?", logId);

                if (0 == comm.ExecuteNonQuery())
                {
                    throw new HBException("Не удалось удалить запись");
                }
            }
        }

        [AutoComplete(true)]
        public void Edit(
            int logId,
            DateTime date,
            string expenseType,
            string expenseName,
            double sum,
            double count,
            string currency)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Builds one derived row holding the given log id and the resolved debit and
                // credit codes, using the same lookups as Add, and joins it to transactions_log on
                // log_id. If the currency, name or type does not resolve, the derived row is empty
                // and nothing is updated. HBException then follows and the old values stay.
                comm.CommandText =
    "UPDATE transactions_log INNER JOIN " +
    " (SELECT derivedtbl_1.log_id, derivedtbl_1.name_ AS debit, accounts.name_ AS credit, " +
    "       derivedtbl_1.date_, derivedtbl_1.sum_, derivedtbl_1.count_ " +
    "  FROM accounts, " +
    "      (SELECT name_, ? AS log_id, ? AS date_, ? AS sum_, ? AS count_ " +
    "      FROM (SELECT name_, describe_ " +
    "            FROM accounts " +
    "            WHERE (is_group = 0) " +
    "                  AND (name_ = '1') OR " +
    "                  (is_group = 0) " +
    "                  AND (name_ LIKE '2.%')) derivedtbl_0 " +
    "      WHERE (describe_ = ?)) derivedtbl_1 " +
    "WHERE (accounts.describe_ = ?) AND " +
    "     (accounts.is_group = 0) AND " +
    "     (accounts.name_ LIKE '20.%') AND " +
    "     (LEFT(accounts.name_, InStr(InStr(accounts.name_, '.') + 1, accounts.name_, '.') - 1) " +
    "        IN ( " +
    "       SELECT name_ " +
    "    FROM accounts accounts_1 " +
    "     WHERE (describe_ = ?) " +
    "             AND (is_group = -1) " +
    "             AND (name_ LIKE '20.%')))) AS tbl1 ON transactions_log.log_id=tbl1.log_id " +
    "     SET transactions_log.date_ = tbl1.date_, " +
    "    transactions_log.credit = tbl1.credit, " +
    "    transactions_log.debit = tbl1.debit, " +
    "    transactions_log.sum_ = tbl1.sum_, " +
    "    transactions_log.count_ = tbl1.count_ ";

                // The order must follow the markers: log id first, then date, sum, count,
                // currency, name and type.
                comm.Parameters.AddWithValue("?", logId);
                comm.Parameters.AddWithValue("?", date.Date);
                comm.Parameters.AddWithValue("?", sum);
                comm.Parameters.AddWithValue("?", count);
                comm.Parameters.AddWithValue("?", currency);
                comm.Parameters.AddWithValue("?", expenseName);
                comm.Parameters.AddWithValue("?", expenseType);

                if (0 == comm.ExecuteNonQuery())
                {
                    throw new HBException("Не удалось обновить запись");
                }
            }
        }

        /// <summary>
        /// Expense listing over an inclusive date range; a null bound leaves that side open.
        /// </summary>
        public System.Collections.IEnumerable this[DateTime? startDate, DateTime? endDate]
        {
            get
            {
                return new HBDataRecordCollection(_GetExpenses(startDate, endDate));
            }
        }

        [AutoComplete(true)]
        public void AddExpensesType(string expensesType)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Takes the number after the first dot of each type code, adds one to the highest
                // and prefixes '20.'. Example: '20.1' and '20.4' give '20.5'. With no types MAX is
                // NULL and IIF yields '20.1'. LTRIM strips the leading space STR adds to positive
                // numbers.
                comm.CommandText = 
                    "INSERT INTO accounts (name_, describe_, is_group) " +
                    "SELECT '20.' + LTRIM(Str(IIF(MAX(Val(RIGHT(name_, Len(name_) - InStr(name_, '.')))) IS NULL,1,MAX(Val(RIGHT(name_, Len(name_) - InStr(name_, '.'))))+1))) AS Expr1, " +
                    "? AS Expr2, -1 AS Expr3 " +
                    "FROM accounts accounts_1 " +
                    "WHERE (is_group = -1) AND " +
                    "(name_ LIKE '20.%')";

                comm.Parameters.AddWithValue("?", expensesType);

                // The fallback reuses this command, so its one bound parameter, the type
                // description, fills the single marker of the fixed '20.1' insert. HBException is
                // thrown only when that insert also affects no row.
                if (comm.ExecuteNonQuery() == 0)
                {
                    comm.CommandText = 
                        "INSERT INTO accounts (name_, describe_, is_group) " +
                        " VALUES ('20.1', ?, -1)";

                    if (comm.ExecuteNonQuery() == 0)
                    {
                        throw new HBException("Не удалось добавить группу расходов");
                    }
                }
            }
        }

        [AutoComplete(true)]
        public void EditExpensesType(string oldName, string newName)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Renames every type group with the old description; no match throws.
                comm.CommandText =
                    "UPDATE accounts " +
                    "SET describe_ = ? " +
                    "WHERE (accounts.is_group = -1) AND " +
                    "(accounts.name_ LIKE '20.%') AND " +
                    "(accounts.describe_ = ?)";

                comm.Parameters.AddWithValue("?", newName);
                comm.Parameters.AddWithValue("?", oldName);

                if (comm.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось изменить группу расходов");
                }
            }
        }

        [AutoComplete(true)]
        public void RemoveExpensesType(string expensesType)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Deletes the type group and every account whose code starts with the group's
                // code and a dot, e.g. '20.1' and '20.1.3' but not '20.10'.
                comm.CommandText = 
                    "DELETE FROM accounts " +
                    "WHERE (name_ IN(SELECT accounts_2.name_ " +
                    " FROM accounts accounts_2, " +
                    " (SELECT name_ " +
                    " FROM accounts accounts_1 " +
                    "        WHERE (is_group = -1) AND " +
                    "            (describe_ = ?) AND " +
                    "            (name_ LIKE '20.%')) derivedtbl_1 " +
                    "WHERE (accounts_2.name_ = derivedtbl_1.name_) OR (accounts_2.name_ LIKE derivedtbl_1.name_+'.%')))";

                // A description that matches no type deletes nothing and throws.
                comm.Parameters.AddWithValue("?", expensesType);

                if (comm.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось удалить группу расходов");
                }
            }
        }

        public System.Collections.IEnumerable ExpensesTypes
        {
            get 
            {
                using (OleDbCommand comm = _connection.CreateCommand())
                {
                    // Rows hold the name_ and describe_ of each type, sorted by description.
                    comm.CommandText = 
                        "SELECT name_, describe_ " +
                        "FROM accounts " +
                        "WHERE (is_group = -1) AND " +
                        "(name_ LIKE '20.%') ORDER BY describe_";

                    return new HBDataRecordCollection(comm.ExecuteReader());
                }
            }
        }

        [AutoComplete(true)]
        public void AddExpensesName(string expensesName, string expensesType)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Groups the type's existing names by their prefix up to the second dot and builds
                // the prefix, a dot and the highest trailing number plus one. Example: names
                // '20.3.1' and '20.3.5' under '20.3' give '20.3.6'. This query has GROUP BY,
                // unlike the type insert, so a type with no names yet yields no row at all, which
                // sends control to the fallback below.
                comm.CommandText =
    "INSERT INTO accounts (name_, describe_, is_group) " +
    "SELECT LEFT(name_, InStr(InStr(name_, '.') + 1, name_, '.') - 1) + '.' + " +
    "LTRIM(Str(MAX(Val(RIGHT(name_, Len(name_) - InStr(InStr(name_, '.') + 1, name_, '.')))) + 1)) AS Expr1, " +
    "? AS Expr2, 0 AS Expr3 " +
    "FROM accounts accounts_1 " +
    "WHERE (is_group = 0) AND " +
    "(name_ LIKE '20.%') AND " +
    "(LEFT(name_, InStr(InStr(name_, '.') + 1, name_, '.') - 1) IN(SELECT name_ " +
    "       FROM accounts accounts_1 " +
    "        WHERE (describe_ = ?) AND (is_group = -1))) " +
    "GROUP BY LEFT(name_, InStr(InStr(name_, '.') + 1, name_, '.') - 1)";

                // The name fills the Expr2 marker and the type fills the subquery marker, in that
                // order.
                comm.Parameters.AddWithValue("?", expensesName);
                comm.Parameters.AddWithValue("?", expensesType);

                if (comm.ExecuteNonQuery() == 0)
                {
                    using (OleDbCommand comm1 = _connection.CreateCommand())
                    {
                        // For a type's first name this appends '.1' to each group code with that
                        // description, e.g. '20.3' gives '20.3.1'. If the type does not exist
                        // either, nothing is inserted and HBException is thrown.
                        comm1.CommandText = 
                            "INSERT INTO accounts (name_, describe_, is_group) " +
                        "SELECT name_ + '.1' AS Expr1, ? AS Expr2, 0 AS Expr3 " +
                        "FROM accounts accounts_1 " +
                        "WHERE (is_group = -1) AND (describe_ = ?)";

                        comm1.Parameters.AddWithValue("?", expensesName);
                        comm1.Parameters.AddWithValue("?", expensesType);

                        if (comm1.ExecuteNonQuery() == 0)
                        {
                            throw new HBException("Не удалось добавить наименование расходов");
                        }

                    }
                }
            }
        }

        [AutoComplete(true)]
        public void EditExpensesName(string oldName, string newName)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Renames every expense name with the old description, under any type; no match
                // throws.
                comm.CommandText =
                    "UPDATE accounts " +
                    "SET describe_ = ? " +
                    "WHERE (accounts.is_group = 0) AND " +
                    "(accounts.name_ LIKE '20.%') AND " +
                    "(accounts.describe_ = ?)";

                comm.Parameters.AddWithValue("?", newName);
                comm.Parameters.AddWithValue("?", oldName);

                if (comm.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось изменить наименование расходов");
                }
            }
        }

        [AutoComplete(true)]
        public void RemoveExpensesName(string expensesName)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                comm.CommandText =
                    "DELETE FROM accounts " +
                    "WHERE (accounts.is_group = 0) AND " +
                    // и принадлежит к типу "расходы"
                    "(accounts.name_ LIKE '20.%') AND " +
                    // имя = заданному
                    "(accounts.describe_ = ?)";

                // Every name account with this description is deleted, under any type.
                comm.Parameters.AddWithValue("?", expensesName);

                if (comm.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось удалить наименование расходов");
                }
            }
        }

        [AutoComplete(true)]
        public void MergeExpensesName(string expensesNameSource, string expensesNameDest)
        {
            // An ordinal string comparison done before any SQL runs. A null source throws
            // NullReferenceException here.
            if (expensesNameSource.Equals(expensesNameDest))
            {
                throw new HBException("невозможно слить наименование с самим собой!");
            }

            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Pairs the source and destination name accounts by description. Each log row
                // credited to the source code is then rewritten to credit the destination code. A
                // source with no log rows updates nothing and throws, so merging an unused name
                // fails and that name is kept.
                comm.CommandText =
    "UPDATE transactions_log INNER JOIN " +
    "    (SELECT accounts.name_ AS source, accounts_1.name_ AS dest " +
    "     FROM accounts, accounts accounts_1 " +
    "    WHERE (accounts.name_ LIKE '20.%') AND " +
    "            (accounts_1.name_ LIKE '20.%') AND " +
    "            (accounts.is_group = 0) AND " +
    "            (accounts_1.is_group = 0) AND " +
    "            (accounts.describe_ = ?) AND " +
    "            (accounts_1.describe_ = ?)) AS tbl1 ON transactions_log.credit=tbl1.source " +
    "    SET transactions_log.credit=tbl1.dest";

                comm.Parameters.AddWithValue("?", expensesNameSource);
                comm.Parameters.AddWithValue("?", expensesNameDest);

                if (comm.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось объединить записи");
                }
            }

            // Runs only after the update changed at least one row, so the log rows credited to the
            // source code have already moved to the destination.
            RemoveExpensesName(expensesNameSource);
        }

        public System.Collections.IEnumerable ExpensesNames
        {
            get
            {
                using (OleDbCommand comm = _connection.CreateCommand())
                {
                    // Joins each name to its type group through the code prefix up to the second
                    // dot. It returns name_, describe_, type_ and type_describe_, sorted by name
                    // description.
                    comm.CommandText =
                        "SELECT accounts.name_, accounts.describe_, derivedtbl_1.name_ AS type_, " +
    "      derivedtbl_1.describe_ AS type_describe_ " +
    "FROM (accounts INNER JOIN " +
    "      (SELECT name_, describe_ " +
    "         FROM accounts accounts_1 " +
    "         WHERE (is_group = -1) AND " +
    "           (name_ LIKE '20.%')) derivedtbl_1 ON LEFT(accounts.name_, InStr(InStr(accounts.name_, '.') + 1, " +
    "                accounts.name_, '.') - 1) = derivedtbl_1.name_) " +
    "WHERE (accounts.is_group = 0) AND " +
    "(accounts.name_ LIKE '20.%')" +
    "ORDER BY accounts.describe_";

                    return new HBDataRecordCollection(comm.ExecuteReader());
                }
            }
        }

        #endregion

        /// <summary>
        /// Enumerates every expense with no date filter.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new HBDataRecordEnumerator(_GetExpenses(null, null));
        }

        private IDataReader _GetExpenses(
            DateTime? startDate,
            DateTime? endDate
            )
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // derivedtbl_1 keeps log rows that debit a currency account and credit an expense
                // code, and adds the currency description and the type prefix Expr1. accounts_1
                // then supplies the type description and accounts_2 the name description. Inner
                // joins drop rows whose type or name account no longer exists. Rows come newest
                // first, with ties ordered by log id.
                comm.CommandText = 
                    "SELECT derivedtbl_1.log_id, derivedtbl_1.date_, accounts_1.describe_ AS expense_type, " +
    "       accounts_2.describe_ AS expense_name, " +
    "       derivedtbl_1.sum_ AS expense_sum, derivedtbl_1.count_ AS expense_count, derivedtbl_1.[currency] " +
    "FROM (((SELECT log_id, date_, LEFT(credit, InStr(InStr(credit, '.') + 1, credit, '.') - 1) AS Expr1, " +
    "credit, sum_, count_, accounts.describe_ AS [currency] " +
    "FROM (transactions_log INNER JOIN " +
    "accounts ON transactions_log.debit = accounts.name_) " +
    "WHERE ((debit = '1') AND (credit LIKE '20%')) OR " +
    "((debit LIKE '2.%') AND " +
    "(credit LIKE '20%'))) derivedtbl_1 INNER JOIN " +
    "accounts accounts_1 ON derivedtbl_1.Expr1 = accounts_1.name_) INNER JOIN " +
    "accounts accounts_2 ON derivedtbl_1.credit = accounts_2.name_) " +
    "{0} {1}{2}{3} " +
    "ORDER BY date_ DESC,log_id";

                // Fills {0} to {3}: 'WHERE' appears only when a bound is given, and 'AND' only
                // when both are.
                comm.CommandText = string.Format(comm.CommandText, 
                    startDate.HasValue || endDate.HasValue ? "WHERE " : string.Empty,
                    startDate.HasValue ? "(derivedtbl_1.date_ >= ?)" : string.Empty,
                    (startDate.HasValue && endDate.HasValue) ? " AND " : string.Empty,
                    endDate.HasValue ? "(derivedtbl_1.date_ <= ?)" : string.Empty);

                // Start, then end, matching the marker order.
                if (startDate.HasValue) comm.Parameters.AddWithValue("?", startDate);
                if (endDate.HasValue) comm.Parameters.AddWithValue("?", endDate);
                return comm.ExecuteReader();
            }
        }

        #region IHBReportProvider Members

        public IHBReporter GetReporter(DateTime? startDate, DateTime? endDate)
        {
            return HBExpensesReporter.CreateExpensesReporter(_connection, startDate, endDate);
        }

        #endregion

        #region IHBOlapReportProvider Members

        /// <summary>
        /// Returns a single report, built on the shared connection with the given level and dates.
        /// </summary>
        public IHBOlapReport[] GetOlapReports(HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
        {
            return new IHBOlapReport[] {
                HBOlapExpensesReport.CreateOlapExpensesReport(_connection, level, startDate, endDate)
            };
        }

        #endregion
    }
}
