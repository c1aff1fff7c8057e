/*
 * Records and lists debts and credits in a double-entry ledger kept in two tables, accounts and
 * transactions_log, over an OleDb connection passed to CreateHBLiabilities. Each contractor is a
 * non-group account under parent '6' for LiabilityOperation.Debt or '7' for any other value. Each
 * operation is one transactions_log row whose debit and credit pair a contractor account with an
 * account named '1' or under '2.', and the side that holds the contractor tells an addition from a
 * repayment. Add, Repayment, Edit, AddContractor and EditContractor first run _CheckRequirements
 * so the two parent accounts exist, and every query binds its parameters by position. Reads go
 * through _GetData, which tags each row with its operation kind and hands an open reader to
 * HBDataRecordCollection or HBDataRecordEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents
{
    /// <summary>
    /// Компонент для работы с информацией о финансовых обязательствах.
    /// </summary>
    [
    Description("Компонент HB 2.0 \"Финансовые обязательства\"."),
    ComVisible(true),
    Guid("888A46D6-B9B7-4693-BCA6-9CA052A90C37"),
    PrivateComponent,
    Synchronization,
    ComDefaultInterface(typeof(IHBLiabilities)),
    ClassInterface(ClassInterfaceType.None),
    Transaction(TransactionOption.NotSupported)
    ]
    public sealed class HBLiabilities : ServicedComponent, IHBLiabilities, IEnumerable, Reports.IHBReportProvider
    {
        /// <summary>
        /// Only CreateHBLiabilities sets this, through InitializeComponent. Every query method
        /// creates its commands on it, so an instance made with the bare constructor has no
        /// connection to use.
        /// </summary>
        private OleDbConnection _connect = null;
        #region CreateInstance Section
        /// <summary>
        /// Пустой конструктор для класса HBLiabilities.
        /// </summary>
        public HBLiabilities()
        { }

        /// <summary>
        /// Статический метод, создающий экземпляр класса с определённым подключением к базе данных.
        /// </summary>
        /// <param name="connection">Соединение с базой данных.</param>
        /// <returns>Возвращает экземпляр класса HBLiabilities.</returns>
        public static HBLiabilities CreateHBLiabilities(OleDbConnection connection)
        {
            // ServicedComponent activation needs a public parameterless constructor, so the
            // connection is attached in a second step after construction.
            HBLiabilities _new_hb_liabilities_component = new HBLiabilities();
            _new_hb_liabilities_component.InitializeComponent(connection);
            return _new_hb_liabilities_component;
        }

        /// <summary>
        /// Внутренний метод, необходимый для инициализации классом полей.
        /// </summary>
        /// <param name="connection">Соединение с базой данных.</param>
        private void InitializeComponent(OleDbConnection connection)
        {
            _connect = connection;
        }
        #endregion

        #region IHBLiabilities Members
        /// <summary>
        /// Реализация метода, добавляющего информацию о новом долге. 
        /// </summary>
        /// <param name="operationType">Тип операции.</param>
        /// <param name="date">Дата операции.</param>
        /// <param name="contractor">Контрагент в долге.</param>
        /// <param name="value">Сумма долга.</param>
        /// <param name="currencyName">Валюта долга.</param>
        /// <returns>Возвращает идентификатор добавленной записи.</returns>
        public decimal Add(LiabilityOperation operationType, DateTime date, string contractor, decimal value, string currencyName)
        {
            // Makes sure the parent accounts '6' and '7' exist before any row refers to accounts
            // under them.
            _CheckRequirements();
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // The cross join of accounts with derivedtbl_1 pairs each contractor account under
                // the chosen parent whose describe_ equals contractor with each currency-side
                // account ('1' or any non-group '2.x') whose describe_ equals currencyName, and
                // inserts one row per pair. For Debt, {1} is 'credit,debit', so the contractor
                // lands in credit and the currency in debit; for the other type it is the reverse,
                // which is how _GetData later labels the row DEBT_ADD or CREDIT_ADD. If either
                // description matches nothing, no row is inserted.
                _cmd.CommandText = string.Format(@"
                    INSERT INTO transactions_log
                        ({1},date_,sum_,count_)
                    SELECT
                        accounts.name_ AS contactor_id,
                        derivedtbl_1.name_ AS currenty_id,
                        derivedtbl_1.date_,
                        derivedtbl_1.sum_,
                        derivedtbl_1.count_
                    FROM
                        accounts,
                        (SELECT name_,? AS date_,VAL(?) AS sum_,1 AS count_
                        FROM
                            (SELECT name_,describe_
                            FROM accounts accounts_1
                            WHERE
                                (is_group=0) AND (name_='1') OR
                                (is_group=0) AND (name_ LIKE '2.%')) derivedtbl_0
                        WHERE (describe_=?)) derivedtbl_1
                    WHERE
                        (accounts.name_ LIKE '{0}.%') AND
                        (accounts.is_group=0) AND
                        (accounts.describe_=?)"
                    , operationType == LiabilityOperation.Debt ? "6" : "7"
                    , operationType == LiabilityOperation.Debt ? "credit,debit" : "debit,credit");
                // OleDb binds '?' by position, so these four calls must stay in the order the
                // placeholders appear in the text: date, sum, currency, contractor. Only the
                // calendar date is stored because the time part is dropped, and VAL turns the
                // bound value into a number inside the query.
                _cmd.Parameters.AddWithValue("?", date.Date);
                _cmd.Parameters.AddWithValue("?", value);
                _cmd.Parameters.AddWithValue("?", currencyName);
                _cmd.Parameters.AddWithValue("?", contractor);
                // Zero rows means the contractor or the currency description was not found under
                // the expected accounts.
                if (_cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось добавить новую запись.");
                }
            }

            // @@IDENTITY returns the last identity value generated on this connection, so it must
            // run right after the insert and on the same connection; the value is converted to
            // Int32 and returned as decimal.
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                _cmd.CommandText = "SELECT @@IDENTITY";
                return Convert.ToInt32(_cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Реализация метода, добавляющего информацию о новом возврате долга.
        /// </summary>
        /// <param name="operationType">Тип операции.</param>
        /// <param name="date">Дата операции.</param>
        /// <param name="contractor">Контрагент долга.</param>
        /// <param name="value">Сумма долга.</param>
        /// <param name="currencyName">Валюта долга.</param>
        /// <returns>Возвращает идентификатор добавленной записи.</returns>
        public decimal Repayment(LiabilityOperation operationType, DateTime date, string contractor, decimal value, string currencyName)
        {
            _CheckRequirements();
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // This is the same query as in Add with the column pair reversed. For Debt the
                // contractor goes to debit and the currency to credit, matching _GetData's
                // DEBT_REPAYMENT branch; for the other type the contractor goes to credit,
                // matching CREDIT_REPAYMENT.
                _cmd.CommandText = string.Format(@"
                    INSERT INTO transactions_log
                        ({1},date_,sum_,count_)
                    SELECT
                        accounts.name_ AS contactor_id,
                        derivedtbl_1.name_ AS currenty_id,
                        derivedtbl_1.date_,
                        derivedtbl_1.sum_,
                        derivedtbl_1.count_
                    FROM
                        accounts,
                        (SELECT name_,? AS date_,VAL(?) AS sum_,1 AS count_
                        FROM
                            (SELECT name_,describe_
                            FROM accounts accounts_1
                            WHERE
                                (is_group=0) AND (name_='1') OR
                                (is_group=0) AND (name_ LIKE '2.%')) derivedtbl_0
                        WHERE (describe_=?)) derivedtbl_1
                    WHERE
                        (accounts.name_ LIKE '{0}.%') AND
                        (accounts.is_group=0) AND
                        (accounts.describe_=?)"
                    , operationType == LiabilityOperation.Debt ? "6" : "7"
                    , operationType == LiabilityOperation.Debt ? "debit,credit" : "credit,debit");
                // Positional binding in the same order as in Add: date, sum, currency, contractor.
                _cmd.Parameters.AddWithValue("?", date.Date);
                _cmd.Parameters.AddWithValue("?", value);
                _cmd.Parameters.AddWithValue("?", currencyName);
                _cmd.Parameters.AddWithValue("?", contractor);
                if (_cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось добавить новую запись.");
                }
            }

            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                _cmd.CommandText = "SELECT @@IDENTITY";
                return Convert.ToInt32(_cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Реализация метода, выполняющего редактирование информации о долге.
        /// </summary>
        /// <param name="operationType">Тип операции долга.</param>
        /// <param name="logId">Уникальный идентификатор записи.</param>
        /// <param name="date">Дата операции.</param>
        /// <param name="contractor">Контрагент долга.</param>
        /// <param name="value">Сумма долга.</param>
        /// <param name="currencyName">Валюта долга.</param>
        public void Edit(LiabilityOperation operationType, decimal logId, DateTime date, string contractor, decimal value, string currencyName)
        {
            _CheckRequirements();
            string _type = null;
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // Finds which column of record logId holds a contractor under the chosen parent:
                // 'C' if credit, 'D' if debit. ExecuteScalar takes the first row, so a record that
                // is not a liability of this type yields null and stops the edit below.
                _cmd.CommandText = string.Format(@"
                    SELECT 'C' AS expr1
                    FROM transactions_log
                    WHERE (log_id=?) AND (credit LIKE '{0}.%')
                    UNION ALL
                    SELECT 'D' AS expr1
                    FROM transactions_log transactions_log_1
                    WHERE (log_id=?) AND (debit LIKE '{0}.%')"
                    , operationType == LiabilityOperation.Debt ? "6" : "7");
                // Each half of the UNION ALL has its own log_id placeholder, so logId is bound
                // twice.
                _cmd.Parameters.AddWithValue("?", logId);
                _cmd.Parameters.AddWithValue("?", logId);
                _type = _cmd.ExecuteScalar() as string;
            }
            if (string.IsNullOrEmpty(_type))
            {
                throw new HBException("Не удалось извлечь информацию об операции.");
            }

            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // Rebuilds the contractor and currency accounts as in Add, carries logId through
                // derivedtbl_1 so it can join to the existing row, and writes them back. The
                // contractor stays on the side found above, so an addition stays an addition and a
                // repayment stays a repayment. Example: a Debt addition stored with credit '6.3'
                // gives 'C', so credit receives the new contractor account and debit the new
                // currency account.
                _cmd.CommandText = string.Format(@"
                    UPDATE 
                        transactions_log INNER JOIN
                        (SELECT
                            accounts.name_ AS contractor_id,
                            derivedtbl_1.name_ AS currency_id,
                            derivedtbl_1.log_id,
                            derivedtbl_1.date_,
                            derivedtbl_1.sum_,
                            derivedtbl_1.count_
                        FROM
                            accounts,
                            (SELECT name_, ? AS log_id, ? AS date_, VAL(?) AS sum_, 1 AS count_
                            FROM
                                (SELECT name_, describe_
                                FROM accounts accounts_1
                                WHERE
                                    (is_group=0) AND (name_ = '1') OR
                                    (is_group=0) AND (name_ LIKE '2.%')) derivedtbl_0
                            WHERE (describe_=?)) derivedtbl_1
                        WHERE
                            (accounts.name_ LIKE '{0}.%') AND
                            (accounts.is_group=0) AND
                            (accounts.describe_=?)) tbl1 ON transactions_log.log_id=tbl1.log_id
                    SET
                        transactions_log.date_=tbl1.date_,
                        transactions_log.{1}=tbl1.contractor_id,
                        transactions_log.{2}=tbl1.currency_id,
                        transactions_log.sum_=tbl1.sum_"
                    , operationType == LiabilityOperation.Debt ? "6" : "7"
                    , _type == "C" ? "credit" : "debit"
                    , _type == "C" ? "debit" : "credit");
                // The order follows the placeholders: log_id, date, sum, currency, contractor.
                _cmd.Parameters.AddWithValue("?", logId);
                _cmd.Parameters.AddWithValue("?", date.Date);
                _cmd.Parameters.AddWithValue("?", value);
                _cmd.Parameters.AddWithValue("?", currencyName);
                _cmd.Parameters.AddWithValue("?", contractor);
                // No row is updated when either description matches no account, because the inner
                // join then finds nothing to join.
                if (_cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось обновить запись.");
                }
            }
        }

        /// <summary>
        /// Реализация метода, выполняющего удаление информации о долге.
        /// </summary>
        /// <param name="logId">Уникальный идентификатор записи.</param>
        /// <param name="operationType">Тип операции долга.</param>
        public void Remove(LiabilityOperation operationType, decimal logId)
        {
            // A row is deleted only if its debit or credit lies under the chosen parent, so a
            // logId that belongs to another kind of operation is left in place and raises
            // HBException.
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                _cmd.CommandText = string.Format(@"
                    DELETE 
                    FROM transactions_log 
                    WHERE 
                        (transactions_log.debit LIKE '{0}.%') AND (transactions_log.log_id = ?)
                        OR
                        (transactions_log.credit LIKE '{0}.%') AND (transactions_log.log_id = ?)"
                    , operationType == LiabilityOperation.Debt ? "6" : "7");
                // logId is bound once for each OR branch.
                _cmd.Parameters.AddWithValue("?", logId);
                _cmd.Parameters.AddWithValue("?", logId);
                if (_cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException("Не удалось удалить запись.");
                }
            }
        }

        /// <summary>
        /// Реализация индексатора, возвращающего коллекцию записей.
        /// </summary>
        /// <param name="startDate">Начальная дата.</param>
        /// <param name="endDate">Конечная дата.</param>
        /// <returns>Возвращает коллекцию записей.</returns>
        public IEnumerable this[DateTime? startDate, DateTime? endDate]
        {
            // Either bound may be null to leave that end of the range open; if both are null,
            // every liability row is returned.
            get { return new HBDataRecordCollection(_GetData(startDate, endDate)); }
        }

        /// <summary>
        /// Реализация метода, выполняющего добавление информации о дебиторе кредиторе.
        /// </summary>
        /// <param name="contractorType">Тип контрагента.</param>
        /// <param name="name">Наименование контрагента.</param>
        /// <returns>Возвращает наименование контрагента.</returns>
        public string AddContractor(LiabilityOperation contractorType, string name)
        {
            _CheckRequirements();
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // Computes the next free number under the parent: for each existing child it takes
                // the text after the first '.', converts it with Val, and adds one to the maximum.
                // Example: children '6.1', '6.2' and '6.10' give 10, so the new account is '6.11';
                // the numeric maximum keeps '6.10' above '6.9'. With no children the aggregate
                // still yields one row with a null maximum, so the first account is '6.1'. LTRIM
                // removes the leading space that Str adds to positive numbers.
                _cmd.CommandText = string.Format(@"
                    INSERT INTO accounts
                        (name_,describe_,is_group)
                    SELECT 
                        '{0}.'+LTRIM(Str(IIF(MAX(Val(RIGHT(name_,Len(name_)-InStr(name_,'.')))) IS NULL,1,MAX(Val(RIGHT(name_,Len(name_)-InStr(name_,'.'))))+1))) AS Expr1, 
                        ? AS Expr2, 
                        0 AS Expr3 
                    FROM accounts accounts_1 
                    WHERE (is_group=0) AND (name_ LIKE '{0}.%')"
                    , contractorType == LiabilityOperation.Debt ? "6" : "7");
                // The new account stores name as its describe_, which is the value Add, Repayment
                // and Edit later match as contractor.
                _cmd.Parameters.AddWithValue("?", name);
                if (_cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException(string.Format("Не удалось добавить {0}."
                        , contractorType == LiabilityOperation.Debt ? "дебитора" : "кредитора"));
                }
            }
            // The caller gets back its own name, not the generated account number.
            return name;
        }

        /// <summary>
        /// Реализация метода, выполняющего изменение информации о контрагенте.
        /// </summary>
        /// <param name="contractorType">Тип контрагента.</param>
        /// <param name="oldName">Старое наименоване контрагента.</param>
        /// <param name="newName">Новое наименование контрагента.</param>
        /// <returns>Возвращает новое наименоване контрагента.</returns>
        public string EditContractor(LiabilityOperation contractorType, string oldName, string newName)
        {
            _CheckRequirements();
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // Only describe_ changes and the account number stays, so transactions already
                // pointing at the account follow the new name. Every account of this type with the
                // old description is renamed.
                _cmd.CommandText = string.Format(@"
                    UPDATE accounts
                    SET describe_=?
                    WHERE
                        (accounts.is_group=0) AND
                        (accounts.name_ LIKE '{0}.%') AND
                        (accounts.describe_=?)"
                    , contractorType == LiabilityOperation.Debt ? "6" : "7");
                // newName binds the SET placeholder and oldName the WHERE placeholder, in that
                // order.
                _cmd.Parameters.AddWithValue("?", newName);
                _cmd.Parameters.AddWithValue("?", oldName);
                if (_cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException(string.Format("Не удалось изменить {0}."
                        , contractorType == LiabilityOperation.Debt ? "дебитора" : "кредитора"));
                }
            }
            return newName;
        }

        /// <summary>
        /// Реализация метода, выполняющего удаление информации о контрагенте.
        /// </summary>
        /// <param name="contractorType">Тип контрагента.</param>
        /// <param name="name">Наименование контрагента.</param>
        public void RemoveContractor(LiabilityOperation contractorType, string name)
        {
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // Removes every contractor of this type with this description; the database refuses
                // it while transactions reference the account.
                _cmd.CommandText = string.Format(@"
                    DELETE FROM accounts
                    WHERE
                        (accounts.is_group=0) AND
                        (accounts.name_ LIKE '{0}.%') AND
                        (accounts.describe_=?)"
                    , contractorType == LiabilityOperation.Debt ? "6" : "7");
                _cmd.Parameters.AddWithValue("?", name);
                if (_cmd.ExecuteNonQuery() == 0)
                {
                    throw new HBException(string.Format("Не удалось удалить {0}."
                        , contractorType == LiabilityOperation.Debt ? "дебитора" : "кредитора"));
                }
            }
        }

        /// <summary>
        /// Реализация метода, возвращающего список контрагентов соответствующего типа.
        /// </summary>
        /// <param name="contractorType">Тип контрагентов.</param>
        /// <returns>Возвращает список контрагентов соответствующего типа.</returns>
        public IEnumerable GetContractor(LiabilityOperation contractorType)
        {
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // contractor_id is the account number, such as '6.2', and contractor_name is its
                // description.
                _cmd.CommandText = string.Format(@"
                    SELECT
                        name_ AS contractor_id,
                        describe_ AS contractor_name
                    FROM accounts
                    WHERE (is_group=0) AND (name_ LIKE '{0}.%')"
                    , contractorType == LiabilityOperation.Debt ? "6" : "7");
                return new HBDataRecordCollection(_cmd.ExecuteReader());
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Enumerates every liability row with no date filter, in the order _GetData sorts them.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new HBDataRecordEnumerator(_GetData(null, null));
        }

        #endregion

        /// <summary>
        /// Makes sure the parent accounts '6' and '7' exist, inserting each missing one as a group
        /// (is_group -1) with its description; contractor accounts created by AddContractor are
        /// children with is_group 0. An existing account is never changed, so each call costs two
        /// COUNT queries and inserts at most two rows.
        /// </summary>
        private void _CheckRequirements()
        {
            Dictionary<int, string> _requirements = new Dictionary<int, string>();
            _requirements.Add(6, "Дебиторская задолженность");
            _requirements.Add(7, "Кредиторская задолженность");
            foreach (KeyValuePair<int, string> _kvp in _requirements)
            {
                using (OleDbCommand _select = _connect.CreateCommand())
                {
                    _select.CommandText = @"SELECT COUNT(*) AS expr1 FROM accounts WHERE (name_=?)";
                    // The key is bound as a string, as name_ is text, in the check and the insert.
                    _select.Parameters.AddWithValue("?", _kvp.Key.ToString());
                    if (Convert.ToInt32(_select.ExecuteScalar()) == 0)
                    {
                        using (OleDbCommand _insert = _connect.CreateCommand())
                        {
                            _insert.CommandText = @"INSERT INTO accounts (name_,describe_,is_group) VALUES (?,?,-1)";
                            _insert.Parameters.AddWithValue("?", _kvp.Key.ToString());
                            _insert.Parameters.AddWithValue("?", _kvp.Value);
                            _insert.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every ledger row that pairs a liability account with an account named '1' or
        /// under '2.', as an open reader. Each of the four UNION ALL branches matches one direction
        /// for one parent and labels it: DEBT_ADD has the '6.' account in credit, DEBT_REPAYMENT in
        /// debit, CREDIT_ADD has the '7.' account in debit and CREDIT_REPAYMENT in credit. Each
        /// branch joins both sides to accounts, reading contractor_name from the liability side and
        /// currency_name from the other.
        /// </summary>
        private IDataReader _GetData(DateTime? startDate, DateTime? endDate)
        {
            using (OleDbCommand _cmd = _connect.CreateCommand())
            {
                // The filter is built from four pieces. Example: only startDate gives 'WHERE
                // (tbl_1.date_ >= ?)', both dates give 'WHERE (tbl_1.date_ >= ?) AND (tbl_1.date_
                // <= ?)', and neither gives no WHERE. Both bounds are inclusive, and rows come
                // newest date first, then by log_id.
                _cmd.CommandText = string.Format(@"
                    SELECT log_id,date_,contractor_name,sum_,currency_name,operation
                    FROM
                        (SELECT
                            transactions_log.log_id,
                            transactions_log.date_,
                            accounts_1.describe_ AS contractor_name,
                            transactions_log.sum_,
                            accounts.describe_ AS currency_name,
                            'DEBT_ADD' as operation
                        FROM 
                            ((transactions_log INNER JOIN
                            accounts ON transactions_log.debit = accounts.name_) INNER JOIN
                            accounts accounts_1 ON transactions_log.credit = accounts_1.name_)
                        WHERE
                            (transactions_log.debit = '1') AND (transactions_log.credit LIKE '6.%') 
                            OR
                            (transactions_log.debit LIKE '2.%') AND (transactions_log.credit LIKE '6.%') 
                        UNION ALL
                        SELECT
                            transactions_log.log_id,
                            transactions_log.date_,
                            accounts.describe_ AS contractor_name,
                            transactions_log.sum_,
                            accounts_1.describe_ AS currency_name,
                            'DEBT_REPAYMENT' as operation
                        FROM 
                            ((transactions_log INNER JOIN
                            accounts ON transactions_log.debit = accounts.name_) INNER JOIN
                            accounts accounts_1 ON transactions_log.credit = accounts_1.name_)
                        WHERE
                            (transactions_log.debit LIKE '6.%') AND (transactions_log.credit = '1') 
                            OR
                            (transactions_log.debit LIKE '6.%') AND (transactions_log.credit LIKE '2.%') 
                        UNION ALL
                        SELECT
                            transactions_log.log_id,
                            transactions_log.date_,
                            accounts.describe_ AS contractor_name,
                            transactions_log.sum_,
                            accounts_1.describe_ AS currency_name,
                            'CREDIT_ADD' as operation
                        FROM 
                            ((transactions_log INNER JOIN
                            accounts ON transactions_log.debit = accounts.name_) INNER JOIN
                            accounts accounts_1 ON transactions_log.credit = accounts_1.name_)
                        WHERE
                            (transactions_log.debit LIKE '7.%') AND (transactions_log.credit = '1') 
                            OR
                            (transactions_log.debit LIKE '7.%') AND (transactions_log.credit LIKE '2.%') 
                        UNION ALL
                        SELECT
                            transactions_log.log_id,
                            transactions_log.date_,
                            accounts_1.describe_ AS contractor_name,
                            transactions_log.sum_,
                            accounts.describe_ AS currency_name,
                            'CREDIT_REPAYMENT' as operation
                        FROM 
                            ((transactions_log INNER JOIN
                            accounts ON transactions_log.debit = accounts.name_) INNER JOIN
                            accounts accounts_1 ON transactions_log.credit = accounts_1.name_)
                        WHERE
                            (transactions_log.debit = '1') AND (transactions_log.credit LIKE '7.%') 
                            OR
                            (transactions_log.debit LIKE '2.%') AND (transactions_log.credit LIKE '7.%')) tbl_1
                    {0}{1}{2}{3}
                    ORDER BY date_ DESC,log_id"
                    , startDate.HasValue || endDate.HasValue ? "WHERE " : string.Empty
                    , startDate.HasValue ? "(tbl_1.date_ >= ?)" : string.Empty
                    , startDate.HasValue && endDate.HasValue ? " AND " : string.Empty
                    , endDate.HasValue ? "(tbl_1.date_ <= ?)" : string.Empty);
                // Parameters are added only for the bounds that are present, in the same order as
                // their placeholders (start before end), and each is typed explicitly as Date.
                if (startDate.HasValue) _cmd.Parameters.AddWithValue("?", startDate).OleDbType = OleDbType.Date;
                if (endDate.HasValue) _cmd.Parameters.AddWithValue("?", endDate).OleDbType = OleDbType.Date;
                return _cmd.ExecuteReader();
            }
        }
        #region IHBReportProvider Members

        /// <summary>
        /// Passes the same connection and date range to HBLiabilitiesReporter to build the report.
        /// </summary>
        public Reports.IHBReporter GetReporter(DateTime? startDate, DateTime? endDate)
        {
            return Reports.HBLiabilitiesReporter.CreateLiabilitiesReporter(_connect, startDate, endDate);
        }

        #endregion
    }
}
