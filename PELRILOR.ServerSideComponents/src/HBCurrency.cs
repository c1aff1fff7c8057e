/*
 * Records currency operations as double-entry rows in transactions_log over one OleDb connection,
 * keeps the list of currency accounts, and reads back operation history and balances. Account '1'
 * (whose describe_ SetNationalCurrency sets) and leaf accounts coded '2.N' (describe_ holds the
 * currency name) trade through account '5'. Every Buy, Sell or Conversion writes two legs that
 * share date_ and count_: one into '5' and one out of it. RemoveOperation and _GetCurrecyLog use
 * that shared pair to delete or rebuild an operation from either leg, and GetCurrencyRemainder
 * nets each account's credits against its debits. All members use the connection stored by
 * CreateHBCurrency, which is also passed to the report classes.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using PELRILOR.ServerSideComponents.Reports;

using System.Globalization;

namespace PELRILOR.ServerSideComponents
{
    /// <summary>
    /// Реализует работу с валютой
    /// </summary>
    [Guid("8599F221-4457-4252-9C10-CAE426A6F079")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IHBCurrency))]
    [Description("Компонент HB 2.0 \"Валюта\"")]
    [Synchronization, Transaction(TransactionOption.NotSupported), PrivateComponent]
    public sealed class HBCurrency : ServicedComponent, IHBCurrency, IEnumerable, IHBReportProvider, IHBOlapReportProvider
    {
        #region Private fields

        /// <summary>
        /// Подключение к источнику данных
        /// </summary>
        private OleDbConnection _connect;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Left empty so COM can create the component. Such an instance has a null _connect, so
        /// every member that builds a command would throw a NullReferenceException; code should use
        /// CreateHBCurrency instead.
        /// </summary>
        public HBCurrency()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Stores the caller's connection without opening or closing it, so its open state and
        /// lifetime stay with the caller.
        /// </summary>
        public static HBCurrency CreateHBCurrency(OleDbConnection connection)
        {
            HBCurrency currency = new HBCurrency();
            currency.InitializeComponent(connection);
            return currency;
        }

        /// <summary>
        /// Инициализация компонента
        /// </summary>
        /// <param name="connection">Подключение к источнику данных</param>
        private void InitializeComponent(OleDbConnection connection)
        {
            _connect = connection;
        }

        #endregion Methods

        #region Implementation of HBCurrency members

        /// <summary>
        /// Records a sale of currency. Leg one moves srcNumber from the '2.N' account named
        /// currencyName into '5', and leg two moves destNumber from '5' to '1'. An unknown name
        /// makes the first INSERT...SELECT match no account, so it throws before any row exists. If
        /// the second leg fails, the first row stays, since the component runs with
        /// TransactionOption.NotSupported.
        /// </summary>
        [AutoComplete(true)]
        public void Sell(DateTime date, string currencyName, Double srcNumber, Double destNumber)
        {

            //определяем счетчик
            int counter = 0;
            using (OleDbCommand command = _connect.CreateCommand())
            {
                // Numbers the day's operation as the highest count_ among that date's legs
                // crediting '5' from '1' or a '2.' account, plus one, or 1 when the day has none.
                // Example: legs numbered 1 and 3 exist, so the result is 4. Buy, Sell and
                // Conversion all use this query, so they share one sequence per day.
                command.CommandText =
                    @"SELECT IIF(MAX(count_) IS NULL,1,MAX(count_)+1) AS Expr1 
                    FROM transactions_log 
                    WHERE (date_ = ?) AND (debit = '1') AND (credit = '5') OR
                        (date_ = ?) AND (debit LIKE '2.%') AND (credit = '5')";

                // OleDb placeholders are positional, so the same date is bound once per mark, in
                // order. Date drops the time of day so every leg of a day compares equal.
                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", date.Date);

                // определили счетчик
                counter = Convert.ToInt32(command.ExecuteScalar());
            }

            // добавляем запись: продажа
            using (OleDbCommand command = _connect.CreateCommand())
            {
                // The debit code comes from accounts, so one row is written per leaf '2.' account
                // carrying that name; zero rows means the name is unknown.
                command.CommandText =
                   @"INSERT INTO transactions_log (date_, debit, credit, sum_, count_)
                   SELECT ? AS date_, name_ AS debit, 5 AS credit, ? AS sum_, ? AS count_ 
                   FROM accounts 
                   WHERE (is_group = 0) AND 
                        (name_ LIKE '2.%') AND (describe_ = ?)";

                // Values must follow placeholder order: date, sum, counter, name.
                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", srcNumber);
                command.Parameters.AddWithValue("?", counter);
                command.Parameters.AddWithValue("?", currencyName);

                // вставляем данные
                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось добавить запись");
            }

            // The second leg uses fixed codes and the same counter, which is what pairs it with
            // the first leg.
            using (OleDbCommand command = _connect.CreateCommand())
            {
                command.CommandText =
                    @"INSERT INTO transactions_log (date_, debit, credit, sum_, count_)
                    VALUES (?, 5, 1, ?, ?)";

                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", destNumber);
                command.Parameters.AddWithValue("?", counter);

                // вставляем данные
                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось добавить запись");
            }
        }

       
        /// <summary>
        /// Records buying currency: srcNumber moves '1'→'5', then destNumber moves '5'→ the named
        /// '2.N' account. The first leg is a plain VALUES insert that cannot detect an unknown
        /// name, so the account is checked before it.
        /// </summary>
        [AutoComplete(true)]
        public void Buy(DateTime date, string currencyName, Double srcNumber, Double destNumber)
        {
            //определяем счетчик
            int counter = 0;
            // Same numbering query as Sell, so buys and sells of one day never reuse a count_.
            using (OleDbCommand command = _connect.CreateCommand())
            {
                command.CommandText =
                    @"SELECT IIF(MAX(count_) IS NULL,1,MAX(count_)+1) AS Expr1 
                    FROM transactions_log 
                    WHERE (date_ = ?) AND (debit = '1') AND (credit = '5') OR
                        (date_ = ?) AND (debit LIKE '2.%') AND (credit = '5')";

                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", date.Date);

                // определили счетчик
                counter = Convert.ToInt32(command.ExecuteScalar());
            }

            // The currency account is looked up before the first leg, so an unknown name writes
            // nothing.
            _CheckCurrencyAccount(currencyName);

            // покупка
            using (OleDbCommand command = _connect.CreateCommand())
            {
                // This leg credits '5' from '1', which makes later counter queries for the day
                // count this operation.
                command.CommandText =
                    @"INSERT INTO transactions_log (date_, debit, credit, sum_, count_)
                    VALUES (?, 1, 5, ?, ?)";
                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", srcNumber);
                command.Parameters.AddWithValue("?", counter);

                // вставляем данные
                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось добавить запись");
            }

            using (OleDbCommand command = _connect.CreateCommand())
            {
                // The credit code is looked up by name; _CheckCurrencyAccount has already
                // confirmed at least one match.
                command.CommandText =
                   @"INSERT INTO transactions_log (date_, debit, credit, sum_, count_)
                   SELECT ? AS date_, 5 AS debit, name_ AS credit, ? AS sum_, ? AS count_ 
                   FROM accounts 
                   WHERE (is_group = 0) AND 
                        (name_ LIKE '2.%') AND (describe_ = ?)";

                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", destNumber);
                command.Parameters.AddWithValue("?", counter);
                command.Parameters.AddWithValue("?", currencyName);

                // вставляем данные
                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось добавить запись");
            }
        }

        /// <summary>
        /// Exchanges one foreign currency for another. A sale leg takes the source currency into
        /// '5', and a purchase leg pays the destination currency out of it, both with the same
        /// number. The equality test is an exact, case-sensitive string comparison.
        /// </summary>
        [AutoComplete(true)]
        public void Conversion(DateTime date, string sourceCurrencyName, Double sourceNumber, string destCurrencyName, Double destNumber)
        {
            if (sourceCurrencyName == destCurrencyName)
                throw new HBException("Исходная валюта и валюта назначения не могут быть одинаковыми");

            //определяем счетчик
            int counter = 0;
            using (OleDbCommand command = _connect.CreateCommand())
            {
                // Same daily numbering as Buy and Sell.
                command.CommandText =
                    @"SELECT IIF(MAX(count_) IS NULL,1,MAX(count_)+1) AS Expr1 
                    FROM transactions_log 
                    WHERE (date_ = ?) AND (debit = '1') AND (credit = '5') OR
                        (date_ = ?) AND (debit LIKE '2.%') AND (credit = '5')";

                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", date.Date);

                // определили счетчик
                counter = Convert.ToInt32(command.ExecuteScalar());
            }

            // The destination account is looked up before the first leg, so an unknown name writes
            // nothing.
            _CheckCurrencyAccount(destCurrencyName);

            // обмениваем - покупка/продажа

            // продажа
            using (OleDbCommand command = _connect.CreateCommand())
            {
                // A missing source account makes this insert affect no rows and throw before
                // anything is written, so only the destination needs the explicit check.
                command.CommandText =
                   @"INSERT INTO transactions_log (date_, debit, credit, sum_, count_)
                   SELECT ? AS date_, name_ AS debit, 5 AS credit, ? AS sum_, ? AS count_ 
                   FROM accounts 
                   WHERE (is_group = 0) AND 
                        (name_ LIKE '2.%') AND (describe_ = ?)";

                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", sourceNumber);
                command.Parameters.AddWithValue("?", counter);
                command.Parameters.AddWithValue("?", sourceCurrencyName);

                // вставляем данные
                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось добавить запись");
            }

            // покупка
            using (OleDbCommand command = _connect.CreateCommand())
            {
                // The credit account is resolved by destCurrencyName and the sum is destNumber.
                // This mirrors Buy's second leg.
                command.CommandText =
                   @"INSERT INTO transactions_log (date_, debit, credit, sum_, count_)
                   SELECT ? AS date_, 5 AS debit, name_ AS credit, ? AS sum_, ? AS count_ 
                   FROM accounts 
                   WHERE (is_group = 0) AND 
                        (name_ LIKE '2.%') AND (describe_ = ?)";

                command.Parameters.AddWithValue("?", date.Date);
                command.Parameters.AddWithValue("?", destNumber);
                command.Parameters.AddWithValue("?", counter);
                command.Parameters.AddWithValue("?", destCurrencyName);

                // вставляем данные
                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось добавить запись");
            }
        }

        /// <summary>
        /// Deletes a whole operation given the log_id of either leg. The inner query reads that
        /// row's date_ and count_. Every row with the same pair whose debit/credit has one of the
        /// four leg shapes around '5' is then removed. Example: Buy rows 10 (1→5) and 11 (5→2.3)
        /// share count 4 on one date; passing 11 deletes both. Throws when nothing was deleted,
        /// such as for an unknown id.
        /// </summary>
        [AutoComplete(true)]
        public void RemoveOperation(int logId)
        {
            using (OleDbCommand command = _connect.CreateCommand())
            {
                command.CommandText = 
                    @"DELETE FROM transactions_log 
                    WHERE (log_id IN(
                        SELECT transactions_log_2.log_id
                        FROM transactions_log AS transactions_log_2 INNER JOIN 
                        (SELECT date_,count_ FROM transactions_log AS transactions_log_1 WHERE log_id=?) 
                        AS derivedtbl_1 ON transactions_log_2.count_ = derivedtbl_1.count_
                        AND transactions_log_2.date_ = derivedtbl_1.date_
                        WHERE 
                        (transactions_log_2.debit = '1') AND (transactions_log_2.credit = '5') OR
                        (transactions_log_2.debit = '5') AND (transactions_log_2.credit = '1') OR
                        (transactions_log_2.debit LIKE '2.%') AND (transactions_log_2.credit = '5') OR 
                        (transactions_log_2.debit = '5') AND (transactions_log_2.credit LIKE '2.%') ) )";
 
                // The single mark is the log_id inside the innermost SELECT.
                command.Parameters.AddWithValue("?", logId);

                // удаляем запись
                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось удалить запись");

            }
        }

        /// <summary>
        /// A null bound leaves that side of the date range open, and two nulls give the whole
        /// history, as GetEnumerator does.
        /// </summary>
        public IEnumerable this[Nullable<DateTime> startDate, Nullable<DateTime> endDate]
        {
            get { return new HBDataRecordCollection(_GetCurrecyLog(startDate, endDate)); }
        }

        /// <summary>
        /// Lists account '1' and every '2.' account as currency_name/currency_id pairs, ordered by
        /// name_.
        /// </summary>
        public IEnumerable CurrencyNames
        {
            get
            {
                using (OleDbCommand command = _connect.CreateCommand())
                {
                    command.CommandText =
                        @"SELECT describe_ AS currency_name, name_ AS currency_id 
                    FROM accounts 
                    WHERE ( (name_ LIKE '2.%') OR (name_ = '1') )
                    ORDER BY name_";

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // The collection is built while the reader is open; the using blocks
                        // dispose the reader and command when the property returns.
                        return new HBDataRecordCollection(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a leaf account whose code is one above the highest numeric suffix among '2.'
        /// names. Example: '2.1' and '2.7' exist; Val gives 7, Str(8) gives " 8", and LTRIM strips
        /// the sign space, so the code is '2.8'. With no '2.' rows, MAX is NULL and IIF yields 1,
        /// giving '2.1'. Duplicate names are not rejected here.
        /// </summary>
        [AutoComplete(true)]
        public void AddCurrencyName(string name)
        {
            using (OleDbCommand command = _connect.CreateCommand())
            {
                // получим последний код валюты
                command.CommandText =
                    @"INSERT INTO accounts 
                    (name_, describe_, is_group) 
                    SELECT '2.'+LTRIM(Str(IIF(MAX(Val(RIGHT(name_, Len(name_)-InStr(name_, '.'))))  IS NULL,1,MAX(Val(RIGHT(name_, Len(name_)-InStr(name_, '.'))))  +1))) AS Expr1, ? AS Expr2, 0 AS Expr3 
                    FROM accounts AS accounts_1 
                    WHERE (name_ LIKE '2.%')";

                command.Parameters.AddWithValue("?", name);

                // если не добавили, бежим дальше, если возникнут ошибки - разбираться
                if (command.ExecuteNonQuery() == 0)
                {
                    // The fallback reuses the name parameter already bound, since its single
                    // placeholder keeps the same position.
                    command.CommandText = "INSERT INTO accounts (name_, describe_, is_group) VALUES ('2.1', ?, 0)";
                    if (command.ExecuteNonQuery() == 0)
                        throw new HBException("Не удалось добавить наименование валюты");
                }
            }
        }

        /// <summary>
        /// Removes every '2.' account with that name. Account '1' cannot be removed this way, and
        /// transactions_log rows using the code are left as they are. Throws when nothing matched.
        /// </summary>
        [AutoComplete(true)]
        public void RemoveCurrencyName(string name)
        {
            using (OleDbCommand command = _connect.CreateCommand())
            {
                command.CommandText = @"DELETE FROM accounts WHERE (name_ LIKE '2.%') AND (describe_ = ?)";
                command.Parameters.AddWithValue("?", name);

                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не могу удалить наименование валюты");
            }
        }

        /// <summary>
        /// Renames either a '2.' account or account '1'. Throws when neither matched.
        /// </summary>
        [AutoComplete(true)]
        public void EditCurrencyName(string oldName, string newName)
        {
            using (OleDbCommand command = _connect.CreateCommand())
            {
                command.CommandText =
                    @"UPDATE accounts SET describe_ = ? 
                    WHERE (name_ LIKE '2.%') AND (describe_ = ?) OR
                            (name_ = '1') AND (describe_ = ?)";

                command.Parameters.AddWithValue("?", newName);
                command.Parameters.AddWithValue("?", oldName);
                // The OR clause has two positional marks for the old name, so oldName is bound
                // twice after newName.
                command.Parameters.AddWithValue("?", oldName);

                if (command.ExecuteNonQuery() == 0)
                    throw new HBException("Не удалось изменить наименование валюты");
            }
        }

        /// <summary>
        /// The affected-row count is ignored, so if account '1' is absent this call changes nothing
        /// and raises no error.
        /// </summary>
        [AutoComplete(true)]
        public void SetNationalCurrency(string name)
        {
            using (OleDbCommand command = _connect.CreateCommand())
            {
                command.CommandText = @"UPDATE accounts SET describe_ = ? WHERE (name_ = '1')";
                command.Parameters.AddWithValue("?", name);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Nets every log row per account. A row counts +sum_ for its credit account when that is
        /// '1' or '2.', otherwise −sum_ for its debit account. Example: a Buy of 100 for 2 yields
        /// −100 for '1' (1→5) and +2 for the currency (5→2.N). Accounts whose total rounds to zero
        /// at two decimals are omitted.
        /// </summary>
        public string[] GetCurrencyRemainder()
        {

            List<string> list = new List<string>();


            using (OleDbCommand command = _connect.CreateCommand())
            {

                command.CommandText =
                    @"
                    SELECT 
                        SUM(derivedtbl_1.sum_) AS sum_, 
                        accounts.describe_ AS currency_name 
                    FROM 
                        ((SELECT date_,sum_*expr as sum_,iif(expr=1,credit,debit) AS currency_id
                        FROM
                            (SELECT date_,sum_,debit,credit,iif(credit='1' or credit LIKE '2.%',1,-1) as expr FROM transactions_log)) derivedtbl_1 INNER JOIN 
                        accounts ON derivedtbl_1.currency_id = accounts.name_) 
                    GROUP BY accounts.describe_ 
                    HAVING ROUND(SUM(derivedtbl_1.sum_),2) <> 0";

                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    // Each row becomes "name:sum". The invariant culture keeps '.' as the decimal
                    // separator, so 2.5 reads as "USD:2.5".
                    while (reader.Read())
                            list.Add(string.Format(CultureInfo.InvariantCulture, "{0}:{1}", reader["currency_name"], reader["sum_"]));
                }


            }

            return list.ToArray();

        }

        #endregion Implementation of HBCurrency members

        #region Implementation of IEnumerable members

        /// <summary>
        /// Enumerates the whole history with no date bounds.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new HBDataRecordEnumerator(_GetCurrecyLog(null, null));
        }

        #endregion Implementation of IEnumerable members

        #region Private methods

        // Throws when no currency account has the given name.
        private void _CheckCurrencyAccount(string currencyName)
        {
            // Uses the same leaf '2.' filter as the INSERT...SELECT legs, so passing here means
            // the later leg matches at least one account.
            using (OleDbCommand command = _connect.CreateCommand())
            {
                command.CommandText =
                    @"SELECT COUNT(*) FROM accounts WHERE (is_group = 0) AND (name_ LIKE '2.%') AND (describe_ = ?)";
                command.Parameters.AddWithValue("?", currencyName);
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                    throw new HBException("Не удалось добавить запись");
            }
        }

        /// <summary>
        /// Получает журнал операции с валютой
        /// </summary>
        private IDataReader _GetCurrecyLog(Nullable<DateTime> startDate, Nullable<DateTime> endDate)
        {
            // Rebuilds operations from leg pairs joined on date_ and count_. The BUY branch takes
            // each 5→'2.N' leg with its partner crediting '5': sum_/currency_name describe what
            // was received and source_* what was paid. The SELL branch takes each '2.N'→5 leg with
            // its partner debiting '5'. A Conversion fits both branches, so it appears once as BUY
            // and once as SELL. UNION column names come from the first SELECT, which the outer
            // select uses.
            using (OleDbCommand command = _connect.CreateCommand())
            {
                command.CommandText =
                    @"SELECT derivedtbl_1.log_id, derivedtbl_1.date_, derivedtbl_1.sum_, derivedtbl_1.currency_name, 
                        derivedtbl_1.source_sum_, derivedtbl_1.source_currency_name, derivedtbl_1.operation
                    FROM (SELECT transactions_log.log_id, transactions_log.date_, transactions_log.sum_, accounts.describe_ AS currency_name, 
                        derivedtbl_1.sum_ AS source_sum_, accounts_1.describe_ AS source_currency_name, 'BUY' AS operation
                    FROM (((transactions_log INNER JOIN accounts ON transactions_log.credit = accounts.name_) 
                        INNER JOIN (SELECT log_id, date_,debit,credit,sum_,count_ FROM transactions_log transactions_log_1 WHERE (credit = '5') AND (debit = '1') OR 
                        (credit = '5') AND (debit LIKE '2.%')) derivedtbl_1 
                        ON transactions_log.date_ = derivedtbl_1.date_ AND transactions_log.count_ = derivedtbl_1.count_) INNER JOIN accounts accounts_1 ON derivedtbl_1.debit = accounts_1.name_)
                    WHERE (transactions_log.debit = '5') AND (transactions_log.credit LIKE '2.%') 
                    UNION
                    SELECT transactions_log_2.log_id, transactions_log_2.date_, transactions_log_2.sum_, accounts_3.describe_ AS currency_name, 
                        derivedtbl_2.sum_ AS source_sum_, accounts_4.describe_ AS source_surrency_name, 'SELL' AS operation
                    FROM (((transactions_log transactions_log_2 INNER JOIN accounts accounts_3 ON transactions_log_2.debit = accounts_3.name_) 
                        INNER JOIN (SELECT log_id, date_,debit,credit,sum_,count_ FROM transactions_log transactions_log_3 WHERE (credit = '1') AND (debit = '5') OR
                        (credit LIKE '2.%') AND (debit = '5')) derivedtbl_2 
                        ON transactions_log_2.date_ = derivedtbl_2.date_ AND transactions_log_2.count_ = derivedtbl_2.count_) INNER JOIN accounts accounts_4 ON derivedtbl_2.credit = accounts_4.name_)
                    WHERE (transactions_log_2.debit LIKE '2.%') AND (transactions_log_2.credit = '5')) derivedtbl_1 {0} {1}{2}{3}                
                    ORDER BY date_ DESC, log_id";


                // Fills {0}-{3} with an optional inclusive filter. Both dates give "WHERE
                // (derivedtbl_1.date_ >= ?) AND (derivedtbl_1.date_ <= ?)", only an end date gives
                // "WHERE (derivedtbl_1.date_ <= ?)", and neither gives no WHERE. Bounds are not
                // truncated to the day, unlike the stored dates.
                command.CommandText = string.Format(command.CommandText,
                    (startDate != null || endDate != null) ? "WHERE " : string.Empty,
                    startDate != null ? "(derivedtbl_1.date_ >= ?)" : string.Empty,
                    (startDate != null && endDate != null) ? " AND " : string.Empty,
                    endDate != null ? "(derivedtbl_1.date_ <= ?)" : string.Empty);

                // Parameters are added in the same order as their marks appear.
                if (startDate != null)
                    command.Parameters.AddWithValue("?", startDate);

                if (endDate != null)
                    command.Parameters.AddWithValue("?", endDate);

                // Closing the returned reader falls to its consumer.
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// The reporter gets the shared connection and the same optional date range.
        /// </summary>
        public PELRILOR.ServerSideComponents.Reports.IHBReporter GetReporter(Nullable<DateTime> startDate, Nullable<DateTime> endDate)
        {
            return HBCurrencyReporter.CreateCurrencyReporter(_connect, startDate, endDate);
        }
        /// <summary>
        /// Returns a single remainder report whatever the level, with the same connection and
        /// dates.
        /// </summary>
        public PELRILOR.ServerSideComponents.Reports.IHBOlapReport[] GetOlapReports(HBOlapDetailLevel level, Nullable<DateTime> startDate, Nullable<DateTime> endDate)
        {
            return new PELRILOR.ServerSideComponents.Reports.IHBOlapReport[] { HBOlapCurrencyRemainder.CreateOlapCurrencyRemainder(_connect, level, startDate, endDate) };
        }

        #endregion Private methods

    }
}
