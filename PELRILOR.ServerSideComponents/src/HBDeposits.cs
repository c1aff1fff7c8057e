/*
 * Records deposit activity in an accounts database through one shared OleDb connection, exposed as
 * a COM+ component. Deposits are non-group accounts whose codes start with '3.'. An increase or
 * decrease becomes a transactions_log row between a deposit account and a currency account (code
 * '1' or a '2.' code), while interest goes to profits_of_deposits. Operations and deposit edits
 * identify accounts by their describe_ text, not by code. The listing merges both tables into one
 * reader and negates interest ids, so any id it shows can be passed back to RemoveOperation, which
 * picks the table by sign.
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
    /// COM+ settings: no transaction is started or joined, and calls into an instance are
    /// serialized. No class interface is generated, so COM clients see IHBDeposits as the default
    /// interface under the fixed class id.
    /// </summary>
    [Transaction(TransactionOption.NotSupported)]
    [PrivateComponent]
    [Synchronization]
    [Description("Компонент HB 2.0 \"Депозиты\"")]
    [ComVisible(true),
    Guid("15A20C89-D5C7-4a8b-BA46-373437BAE158"),
    ComDefaultInterface(typeof(IHBDeposits))]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class HBDeposits :
        ServicedComponent,
        IHBDeposits,
        IHBReportProvider,
        IHBOlapReportProvider
    {
        /// <summary>
        /// Set only by CreateHBDeposits. Every query and every report built here uses this one
        /// connection, and the class never opens or closes it.
        /// </summary>
        OleDbConnection _connection;

        public HBDeposits()
        {
        }

        /// <summary>
        /// Only this path sets the connection, so an instance made with the public constructor has
        /// no connection for its members to use.
        /// </summary>
        public static HBDeposits CreateHBDeposits(OleDbConnection connection)
        {
            HBDeposits deposits = new HBDeposits();
            deposits.InitializeComponent(connection);
            return deposits;
        }

        private void InitializeComponent(OleDbConnection connection)
        {
            _connection = connection;
        }

        #region IHBDeposits Members

        /// <summary>
        /// INSERT ... SELECT turns the two names into account codes inside the statement and
        /// inserts one row for each matching deposit/currency pair. A name that matches no account
        /// inserts nothing and ends in HBException.
        /// </summary>
        [AutoComplete(true)]
        public int AddOperation(DateTime date, string depositName, DepositOperation operation, double sum, string currecyName)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                switch (operation)
                {
                    // For an increase the deposit is credited and the currency account debited.
                    // Decrease swaps the two columns, and the listing tells the two apart only by
                    // which side holds the '3.' code.
                    case DepositOperation.Increase:
                        comm.CommandText =
    "INSERT INTO transactions_log (credit, debit, date_, sum_, count_) " +
    "SELECT accounts.name_ AS deposit_id, derivedtbl_1.name_ AS currency_id, ? AS date_, ? AS sum_, " +
    "   1 AS count_ " +
    "FROM accounts, (SELECT name_, describe_ " +
    "                   FROM accounts accounts_1 " +
    "                    WHERE (is_group = 0) " +
    "                   AND (name_ = '1') OR (is_group = 0) " +
    "                   AND (name_ LIKE '2.%')) derivedtbl_1 " +
    "WHERE (accounts.name_ LIKE '3.%') " +
    "AND (derivedtbl_1.describe_ = ?) " +
    "AND (accounts.describe_ = ?)";
                        break;
                    case DepositOperation.Decrease:
                        comm.CommandText =
    "INSERT INTO transactions_log (credit, debit, date_, sum_, count_) " +
    "SELECT derivedtbl_1.name_ AS currency_id, accounts.name_ AS deposit_id, ? AS date_, ? AS sum_, " +
    "     1 AS count_ " +
    "FROM accounts, (SELECT name_, describe_ " +
    "                FROM accounts accounts_1 " +
    "                 WHERE (is_group = 0) AND (name_ = '1') OR " +
    "               (is_group = 0) AND (name_ LIKE '2.%')) derivedtbl_1 " +
    "WHERE (accounts.name_ LIKE '3.%') AND (derivedtbl_1.describe_ = ?) AND (accounts.describe_ = ?)";
                        break;

                    case DepositOperation.Percent:
                        comm.CommandText = 
    "INSERT INTO profits_of_deposits (deposit_id, currency_id, date_, sum_) " +
    "SELECT accounts.name_ AS deposit_id, derivedtbl_1.name_ AS currency_id, ? AS date_, ? AS sum_ " +
    "FROM accounts, (SELECT name_, describe_ " +
    "               FROM accounts accounts_1 " +
    "                WHERE (is_group = 0) AND (name_ = '1') OR " +
    "                (is_group = 0) AND (name_ LIKE '2.%')) derivedtbl_1 " +
    "WHERE (accounts.name_ LIKE '3.%') AND (derivedtbl_1.describe_ = ?) AND (accounts.describe_ = ?)";
                        break;
                }
                // OleDb binds '?' markers by position, not by name, so these four calls must stay
                // in the order the SQL uses: date, sum, currency, deposit. The time of day is
                // dropped from the date.
                comm.Parameters.AddWithValue("?", date.Date);
                comm.Parameters.AddWithValue("?", sum);
                comm.Parameters.AddWithValue("?", currecyName);
                comm.Parameters.AddWithValue("?", depositName);

                if (0 == comm.ExecuteNonQuery())
                    throw new HBException("Не удалось добавить запись");
            }

            // @@IDENTITY gives the last autonumber produced on this connection, so it must run
            // right after the insert on the same connection. Example: a new interest row with id
            // 17 is returned as -17.
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // For interest this returns the id in profits_of_deposits negated, as the listing
                // shows it and RemoveOperation takes it.
                comm.CommandText = "SELECT @@IDENTITY";
                return (operation == DepositOperation.Percent ? -1 : 1) * Convert.ToInt32(comm.ExecuteScalar());
            }
        }

        [AutoComplete(true)]
        public void RemoveOperation(int logId)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Positive ids address transactions_log, and zero or negative ones address
                // profits_of_deposits. Either delete also requires a '3.' account on the row, so
                // an id that belongs to another kind of entry deletes nothing and throws.
                if (logId > 0)
                {
                    comm.CommandText =
                        "DELETE FROM transactions_log " +
                        "WHERE (log_id IN( SELECT log_id " +
                        "   FROM (SELECT log_id FROM transactions_log transactions_log_1 " +
                        "   WHERE (debit LIKE '3.%') OR (credit LIKE '3.%')) derivedtbl_1 " +
                        "WHERE (log_id = ?)))";
                }
                else
                {
                    comm.CommandText = 
                        "DELETE FROM profits_of_deposits " +
                        "WHERE (profits_of_deposits.deposit_id LIKE '3.%') AND " +
                        "(profits_of_deposits.log_id = ?)";
                }

                // Example: -17 deletes profits_of_deposits row 17. Math.Abs throws
                // OverflowException for int.MinValue.
                comm.Parameters.AddWithValue("?", Math.Abs(logId));

                if (0 == comm.ExecuteNonQuery())
                    throw new HBException("Не удалось удалить запись");
            }
        }

        /// <summary>
        /// Gives the same listing as GetEnumerator, narrowed to an inclusive date range; either
        /// bound may be null to leave that side open.
        /// </summary>
        public IEnumerable this[DateTime? startDate, DateTime? endDate]
        {
            get
            {
                return new HBDataRecordCollection(
                    _GetDepositsOperations(startDate, endDate)
                    );
            }
        }


        [AutoComplete(true)]
        public void AddDepositName(string name)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Builds the next code from the highest number after the first dot of the existing
                // '3.' codes. Example: '3.2' and '3.10' give VAL values 2 and 10, so the new
                // account is '3.11'. With no deposits the aggregate still yields one row whose MAX
                // is NULL, and IIF turns it into '3.1'. LTRIM removes the leading space that STR
                // puts before positive numbers.
                comm.CommandText =
                    "INSERT INTO accounts (name_, describe_, is_group) " +
                    "SELECT '3.'+LTRIM(STR(IIF(MAX(VAL(RIGHT(name_, LEN(name_)-INSTR(name_, '.')))) IS NULL, 1, " +
                    "MAX(VAL(RIGHT(name_, LEN(name_)-INSTR(name_, '.'))))+1))) AS Expr1, ? AS Expr2, 0 AS Expr3 " +
                    "FROM accounts " +
                    "WHERE (is_group = 0) AND (name_ LIKE '3.%')";

                comm.Parameters.AddWithValue("?", name);

                if (0 == comm.ExecuteNonQuery())
                    throw new HBException("Не удалось добавить наименование депозита");
            }
        }

        [AutoComplete(true)]
        public void EditDepositName(string oldName, string newName)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Renames every deposit with the old description; if none is found, HBException is
                // thrown.
                comm.CommandText =
                    "UPDATE accounts " +
                    "SET describe_ = ? " +
                    "WHERE (accounts.is_group = 0) AND (accounts.name_ LIKE '3.%') AND (accounts.describe_ = ?)";

                comm.Parameters.AddWithValue("?", newName);
                comm.Parameters.AddWithValue("?", oldName);

                if (comm.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось изменить наименование депозита");
            }
        }

        [AutoComplete(true)]
        public void RemoveDepositName(string name)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // Deletes every deposit account with this description and throws if there is none.
                comm.CommandText = 
                    "DELETE FROM accounts " +
                    "WHERE (accounts.is_group = 0) AND " +
                    "(accounts.name_ LIKE '3.%') AND " +
                    "(accounts.describe_ = ?)";

                comm.Parameters.AddWithValue("?", name);

                if (0 == comm.ExecuteNonQuery())
                    throw new HBException("Не удалось удалить наименование депозита");
            }
        }

        public IEnumerable DepositsNames
        {
            get 
            {
                using (OleDbCommand comm = _connection.CreateCommand())
                {
                    // Rows carry deposit_id and deposit_name, sorted by description.
                    comm.CommandText = 
                        "SELECT name_ AS deposit_id, describe_ AS deposit_name FROM accounts " + 
                        "WHERE (is_group = 0) AND (name_ LIKE '3.%') ORDER BY describe_";

                    return new HBDataRecordCollection(comm.ExecuteReader());
                }
            }
        }

        #endregion

        /// <summary>
        /// Enumerates every operation with no date filter.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new HBDataRecordEnumerator(
                _GetDepositsOperations(null, null));
        }

        private IDataReader _GetDepositsOperations(DateTime? startDate, DateTime? endDate)
        {
            using (OleDbCommand comm = _connection.CreateCommand())
            {
                // The query has three branches. INC holds rows where the deposit is credited from
                // a currency, DEC holds rows where it is debited to one, and PERCENT reads
                // profits_of_deposits with negated ids. UNION takes column names from the first
                // branch, which is why the outer select reads currecy_name although the third
                // branch spells it currency_name. Inner joins drop rows whose accounts no longer
                // exist.
                comm.CommandText =
                    "SELECT derivedtbl_1.log_id, derivedtbl_1.date_, derivedtbl_1.deposit_name, " +
    "derivedtbl_1.sum_, derivedtbl_1.currecy_name, derivedtbl_1.operation " +
    "FROM (SELECT transactions_log.log_id, transactions_log.date_, accounts.describe_ AS deposit_name, transactions_log.sum_, " +
    "accounts_1.describe_ as currecy_name, 'INC' as operation " +
    "FROM ((transactions_log INNER JOIN accounts ON transactions_log.credit = accounts.name_) INNER JOIN accounts accounts_1 ON " +
    "transactions_log.debit = accounts_1.name_) WHERE (transactions_log.debit = '1') AND " +
    "(transactions_log.credit LIKE '3.%') OR (transactions_log.debit LIKE '2.%') AND " +
    "(transactions_log.credit LIKE '3.%') " +
    "UNION " +
    "SELECT transactions_log_1.log_id, transactions_log_1.date_, accounts_2.describe_ AS deposit_name, transactions_log_1.sum_, accounts_3.describe_ as currecy_name, " +
    "'DEC' as operation " +
    "FROM ((transactions_log transactions_log_1 INNER JOIN accounts accounts_3 ON transactions_log_1.credit = accounts_3.name_) INNER JOIN " +
    "accounts accounts_2 ON transactions_log_1.debit = accounts_2.name_) WHERE (transactions_log_1.debit LIKE '3.%') AND " +
    "(transactions_log_1.credit = '1') OR (transactions_log_1.debit LIKE '3.%') AND " +
    "(transactions_log_1.credit LIKE '2.%') " +
    "UNION " +
    "SELECT -profits_of_deposits.log_id AS log_id, profits_of_deposits.date_, accounts_4.describe_ AS deposit_name, " +
    "profits_of_deposits.sum_, accounts_5.describe_ AS currency_name, 'PERCENT' AS operation " +
    "FROM ((profits_of_deposits INNER JOIN accounts accounts_4 ON " +
    "profits_of_deposits.deposit_id = accounts_4.name_) INNER JOIN accounts accounts_5 ON " +
    "profits_of_deposits.currency_id = accounts_5.name_) " +
    "WHERE (profits_of_deposits.deposit_id LIKE '3.%') AND (profits_of_deposits.currency_id = '1') OR " +
    "(profits_of_deposits.deposit_id LIKE '3.%') AND (profits_of_deposits.currency_id LIKE '2.%')) derivedtbl_1 " +
    "{0} {1}{2}{3} ORDER BY date_ DESC";

                // Example: only startDate gives 'WHERE (derivedtbl_1.date_ >= ?)', and both bounds
                // give the two tests joined by AND. With neither, the placeholders stay empty and
                // every row is returned.
                comm.CommandText = string.Format(comm.CommandText,
                    (startDate.HasValue || endDate.HasValue) ? "WHERE " : string.Empty,
                    startDate.HasValue ? "(derivedtbl_1.date_ >= ?)" : string.Empty,
                    (startDate.HasValue && endDate.HasValue) ? " AND " : string.Empty,
                    endDate.HasValue ? "(derivedtbl_1.date_ <= ?)" : string.Empty);

                // Added in the same order as their markers, start first, as positional binding
                // requires.
                if (startDate.HasValue) comm.Parameters.AddWithValue("?", startDate);
                if (endDate.HasValue) comm.Parameters.AddWithValue("?", endDate);

                return comm.ExecuteReader();
            }
        }

        #region IHBReportProvider Members

        public IHBReporter GetReporter(DateTime? startDate, DateTime? endDate)
        {
            return HBDepositsReporter.CreateDepositsReporter(_connection, startDate, endDate);
        }

        #endregion

        #region IHBOlapReportProvider Members

        /// <summary>
        /// Returns three reports in this order: all deposits, movements and profits. Each is built
        /// on this component's connection with the same level and dates.
        /// </summary>
        public IHBOlapReport[] GetOlapReports(HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
        {
            return new IHBOlapReport[] 
            {
                HBOlapDepositsAllReport.CreateOlapDepositsAllReport(_connection, level, startDate, endDate),
                HBOlapDepositsMoveReport.CreateOlapDepositsMoveReport(_connection, level, startDate, endDate),
                HBOlapDepositsProfitsReport.CreateOlapDepositsProfitsReport(_connection, level, startDate, endDate) 
            };
        }

        #endregion
    }
}
