/*
 * Serves a COM+ reporting component that answers tree-navigation requests about deposit movements.
 * It runs aggregate SQL over an OLE DB connection and returns each result row as a "label: sum"
 * string. A factory stores the connection and an optional date range in fields, and every later
 * query reads them. GetReportNodesCore picks a worker by path depth and by the first path segment,
 * and each deeper level narrows the same aggregate: first to the currency named in path[1], then
 * to the deposit in path[2], where amounts are listed per date. Every worker appends SQL fragments
 * to the command text, then adds positional parameters in exactly the order their placeholders
 * appear.
 */
using System;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using System.Data.OleDb;
using System.Collections.Generic;

namespace PELRILOR.ServerSideComponents.Reports
{
	/// <summary>
	/// ClassInterfaceType.None hides the generated class interface, so COM clients see only the
	/// IHBReporter members. The fixed Guid is the class identity written at registration, and
	/// changing it breaks clients registered against the old value. TransactionOption.NotSupported
	/// keeps calls out of any COM+ transaction, and PrivateComponent limits activation to the
	/// component's own COM+ application.
	/// </summary>
	[ComVisible(true)]
	[Transaction(TransactionOption.NotSupported)]
	[Description("Компонент PELRILOR 2.0 \"Отчет по депозитам\"")]
	[PrivateComponent()]
	[ComDefaultInterface(typeof(IHBReporter))]
	[Guid("21C36350-6617-4B04-9D76-7A30CA0851A5")]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class HBDepositsReporter : HBReporterBase
	{
		#region Private members

		/// <summary>
		/// These lower-case labels for the five root branches are used twice. They are capitalized
		/// to form the root node text, and they are the case labels matched against path[0] after
		/// ToLower, so a capitalized root label sent back as a path maps to its branch. Editing one
		/// changes both the shown text and the accepted path.
		/// </summary>
		private const string _inc = "перечислено на депозиты";
		private const string _dec = "перечислено с депозитов";
		private const string _balance = "сальдо по депозитам";
		private const string _percent = "доходность депозитов";
		private const string _remainder = "остаток";
		/// <summary>
		/// Set only by InitializeComponent and null after the parameterless constructor; in that
		/// state any query at depth one or more throws NullReferenceException from CreateCommand.
		/// ExecuteReader needs the connection already open, and this class neither opens nor
		/// disposes it.
		/// </summary>
		private OleDbConnection _connection = null;
		/// <summary>
		/// Optional inclusive bounds on date_. A null bound drops both its predicate and its
		/// parameter from every query. The remainder queries apply only the end date, so they total
		/// every row up to it.
		/// </summary>
		private DateTime? _start_date = null;
		private DateTime? _end_date = null;

		#endregion

		#region Constructors

		/// <summary>
		/// COM activation creates the object through this argument-free constructor. An instance
		/// made this way has no connection or dates, so only depth 0 and the null-path fallback
		/// work until the fields are set.
		/// </summary>
		public HBDepositsReporter()
			: base() { }

		#endregion

		#region Static constructors

		/// <summary>
		/// Builds a usable reporter in one step; this is the only shown path that supplies the
		/// connection and the date range. Passing null for either date leaves that side of the
		/// range open.
		/// </summary>
		public static HBDepositsReporter CreateDepositsReporter(OleDbConnection connection, DateTime? startDate, DateTime? endDate)
		{
			HBDepositsReporter hbReporter = new HBDepositsReporter();

			hbReporter.InitializeComponent(connection, startDate, endDate);

			return hbReporter;
		}

		#endregion

		#region Initializer

		/// <summary>
		/// Plain assignment with no validation, so a null connection is accepted here and fails
		/// only when a query runs.
		/// </summary>
		private void InitializeComponent(OleDbConnection connection, DateTime? startDate, DateTime? endDate)
		{
			_connection = connection;
			_start_date = startDate;
			_end_date = endDate;
		}

		#endregion

		#region IHBReporter members

		/// <summary>
		/// Returns the children of the node named by path, with path[0] choosing a branch by its
		/// label or its English keyword. Depth 0 gives the five capitalized labels, depth 1 gives
		/// per-currency totals, depth 2 gives per-deposit totals for the currency in path[1], and
		/// depth 3 gives per-date totals for the deposit in path[2]. Unknown branches, remainder at
		/// depth 3, and deeper paths all yield an empty array rather than an exception.
		/// </summary>
		protected override string[] GetReportNodesCore(string[] path)
		{
			try
			{
				switch (path.Length)
				{
					//root of the tree
					case 0:
						// Only the first character is upper-cased, so "остаток" becomes "Остаток"
						// and the rest of each label stays as written. The order of this array has
						// no effect on lookup, which goes by text.
						return new string[5]{_inc.Substring(0, 1).ToUpper() + _inc.Substring(1),
											 _dec.Substring(0, 1).ToUpper() + _dec.Substring(1),
											 _balance.Substring(0, 1).ToUpper() + _balance.Substring(1),
											 _percent.Substring(0, 1).ToUpper() + _percent.Substring(1),
											 _remainder.Substring(0, 1).ToUpper() + _remainder.Substring(1)};
					//first level
					case 1:
						// ToLower uses the current culture. It lets a capitalized root label match
						// its lower-case constant and makes the English keywords case-insensitive,
						// so "INC" and "Inc" reach the same worker as "inc".
						switch (path[0].ToLower())
						{
							//по которым была инкассация для счета
							case _inc:
							case "inc":
								return _GetReportNodes_INC();
							//по которым была кредитовка для счета
							case _dec:
							case "dec":
								return _GetReportNodes_DEC();
							case _balance:
							case "balance":
								return _GetReportNodes_BALANCE();
							//по которым была начислена доходность для счета
							case _percent:
							case "percent":
								return _GetReportNodes_PERCENT();
							//остаток в разрезе валют
							case _remainder:
							case "remainder":
								return _GetReportNodes_REMAINDER();
							// An unrecognized first segment returns no children instead of
							// throwing.
							default:
								return new string[0];
						}
					//second level
					case 2:
						// path[1] is not lower-cased; the workers compare it for exact equality
						// with the currency-side accounts.describe_, so it must match the stored
						// text exactly.
						switch (path[0].ToLower())
						{
							//по которым была инкассация для счета 
							//в выбранной валюте
							case _inc:
							case "inc":
								return _GetReportNodes_INC(path[1]);
							//по которым была кредитовка для счета
							//в выбранной валюте
							case _dec:
							case "dec":
								return _GetReportNodes_DEC(path[1]);
							case _balance:
							case "balance":
								return _GetReportNodes_BALANCE(path[1]);
							//по которым была начислена доходность для счета
							//в выбранной валюте
							case _percent:
							case "percent":
								return _GetReportNodes_PERCENT(path[1]);
							//остаток по депозитам
							//в выбранной валюте
							case _remainder:
							case "remainder":
								return _GetReportNodes_REMAINDER(path[1]);
							default:
								return new string[0];
						}
					//third level
					//here name of second node of the tree is 
					//an ID of deposit
					case 3:
						// No remainder case exists at this depth, so a remainder path that carries
						// a currency and a deposit falls to default and returns an empty array.
						// path[2] is matched exactly against the deposit-side describe_.
						switch (path[0].ToLower())
						{
							//по которым была инкассация для счета 
							//в выбранной валюте и по выбранному депозиту
							//пояснение: результат разбит посуточно
							case _inc:
							case "inc":
								return _GetReportNodes_INC(path[1], path[2]);
							//по которым была кредитовка для счета
							//в выбранной валюте и по выбранному депозиту
							case _dec:
							case "dec":
								return _GetReportNodes_DEC(path[1], path[2]);
							case _balance:
							case "balance":
								return _GetReportNodes_BALANCE(path[1], path[2]);
							//по которым была начислена доходность для счета
							//в выбранной валюте и по выбранному депозиту
							case _percent:
							case "percent":
								return _GetReportNodes_PERCENT(path[1], path[2]);
							default:
								return new string[0];
						}
					// Depths above 3 have no children.
					default:
						return new string[0];
				}
			}
			catch (NullReferenceException) when (path == null)
			{
				// A null path ends up here and gets a single root label instead of an exception.
				// Other exceptions, including database errors and a missing connection, propagate
				// to the caller.
				return new string[1] {"Депозиты"};
			}
		}

		#region Private worker

		/// <summary>
		/// Totals per currency the transactions_log rows whose credit starts with '3.' and whose
		/// debit is either account '1' or starts with '2.'. Each row joins accounts on debit, so
		/// currency_name is the debit account's describe_. AND binds tighter than OR, so the inner
		/// WHERE reads as two complete alternatives.
		/// </summary>
		private string[] _GetReportNodes_INC()
		{
			List<string> nodes = new List<string>();
			using(OleDbCommand command = _connection.CreateCommand())
			{
				// Five fragments are appended in order: the base query, ending in WHERE only when
				// some bound exists; the start predicate; AND only when both bounds exist; the end
				// predicate; and GROUP BY. With only _end_date set the tail reads "WHERE (date_ <=
				// ?) GROUP BY accounts.describe_", and with neither bound set no WHERE appears. A
				// new command's CommandText starts empty, so += builds the whole statement.
				foreach (string s in new string[5]{@"SELECT SUM(derivedtbl_1.sum_) AS sum_, accounts.describe_ AS currency_name FROM ((SELECT date_, debit, credit, sum_ FROM transactions_log WHERE (debit LIKE '2.%') AND (credit LIKE '3.%') OR (debit = '1') AND (credit LIKE '3.%')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.debit = accounts.name_) " + ((_start_date != null || _end_date != null) ? "WHERE " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY accounts.describe_"})
					command.CommandText += s;
				// OLE DB parameters are positional: the "?" name is ignored and each value binds
				// to the next placeholder in the text. The start value must therefore be added
				// before the end value, matching the fragment order.
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					// Each row becomes "currency_name: sum_" with default formatting, and a DBNull
					// sum formats as an empty string. No rows gives an empty array. Returning
					// inside both using blocks disposes the reader first, then the command.
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["currency_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Mirror of the incoming total: it takes rows whose debit starts with '3.' and whose
		/// credit is account '1' or starts with '2.', and joins on credit, so amounts group under
		/// the credit account's describe_. Date handling and parameter order match the incoming
		/// worker.
		/// </summary>
		private string[] _GetReportNodes_DEC()
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				foreach (string s in new string[5] { "SELECT SUM(derivedtbl_1.sum_) AS sum_, accounts.describe_ AS currency_name FROM ((SELECT date_, debit, credit, sum_ FROM transactions_log WHERE (debit LIKE '3.%') AND (credit LIKE '2.%') OR (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.credit = accounts.name_) " + ((_start_date != null || _end_date != null) ? "WHERE " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY accounts.describe_" })
					command.CommandText += s;
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["currency_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Reads profits_of_deposits instead of transactions_log. It keeps rows whose deposit_id
		/// starts with '3.' and whose currency_id is '1' or starts with '2.', joins accounts on
		/// currency_id, and sums per currency_name. Both OR branches demand the same deposit_id
		/// pattern, so the filter is that pattern plus either currency condition.
		/// </summary>
		private string[] _GetReportNodes_PERCENT()
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				// Same five-fragment assembly and date binding as the other depth-1 totals; here
				// date_ is the profits_of_deposits column.
				foreach (string s in new string[5] { "SELECT SUM(derivedtbl_1.sum_) AS sum_, accounts.describe_ AS currency_name FROM ((SELECT date_, deposit_id, currency_id, sum_ FROM profits_of_deposits WHERE (deposit_id LIKE '3.%') AND (currency_id = '1') OR (deposit_id LIKE '3.%') AND (currency_id LIKE '2.%')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.currency_id = accounts.name_) " + ((_start_date != null || _end_date != null) ? "WHERE " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY accounts.describe_" })
					command.CommandText += s;
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["currency_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Net movement per currency. The inner UNION ALL stacks incoming totals and negated
		/// outgoing totals, each already grouped by currency, and the outer query sums them again
		/// by currency_name. For example, incoming 500 and outgoing 120 in one currency give rows
		/// 500 and -120, reported as "name: 380"; a currency with only outgoing movement shows a
		/// negative sum.
		/// </summary>
		private string[] _GetReportNodes_BALANCE()
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				// Nine fragments: the date predicate group appears once for each half of the
				// union. When no bound is set, both halves lose their WHERE entirely.
				foreach (string s in new string[9] { @"
                    SELECT
                        SUM(sum_) AS sum_,
                        currency_name
                    FROM
                        (SELECT 
                            SUM(derivedtbl_1.sum_) AS sum_, 
                            accounts.describe_ AS currency_name 
                        FROM 
                            ((SELECT date_, debit, credit, sum_ 
                            FROM transactions_log 
                            WHERE 
                                (debit LIKE '2.%') AND (credit LIKE '3.%') OR 
                                (debit = '1') AND (credit LIKE '3.%')) derivedtbl_1 INNER JOIN 
                            accounts ON derivedtbl_1.debit = accounts.name_) " + ((_start_date != null || _end_date != null) ? "WHERE " : string.Empty), ((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), @" 
                        GROUP BY accounts.describe_
                        UNION ALL
                        SELECT 
                            -SUM(derivedtbl_1.sum_) AS sum_, 
                            accounts.describe_ AS currency_name 
                        FROM 
                            ((SELECT date_, debit, credit, sum_ 
                            FROM transactions_log 
                            WHERE 
                                (debit LIKE '3.%') AND (credit LIKE '2.%') OR 
                                (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN 
                            accounts ON derivedtbl_1.credit = accounts.name_) " + ((_start_date != null || _end_date != null) ? "WHERE " : string.Empty), ((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), @" 
                        GROUP BY accounts.describe_)
                    GROUP BY currency_name" })
					command.CommandText += s;
				// Placeholders run start, end in the first half and then start, end in the second,
				// so the values are added in that order twice. Adding them as start, start, end,
				// end would bind the wrong bounds whenever both are set.
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["currency_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Running balance per currency. UNION ALL stacks three sources: profits_of_deposits rows;
		/// incoming transfers, re-projected so credit is deposit_id and debit is currency_id; and
		/// outgoing transfers, with debit as deposit_id, credit as currency_id and sum_ negated.
		/// The result is summed per currency. _start_date is not applied, so the total includes
		/// every row up to _end_date.
		/// </summary>
		private string[] _GetReportNodes_REMAINDER()
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				// The HAVING clause drops currencies whose total rounds to zero at two decimals: a
				// net of 0.004 becomes 0.00 and is omitted, while 0.01 stays. With no end date,
				// the query covers every stored row.
				foreach (string s in new string[3] { @"SELECT accounts.describe_ AS currency_name, SUM(derivedtbl_1.sum_) AS sum_ FROM ((SELECT date_, deposit_id, currency_id, sum_ FROM profits_of_deposits WHERE (deposit_id LIKE '3.%') AND (currency_id = '1') OR (deposit_id LIKE '3.%') AND (currency_id LIKE '2.%') UNION ALL SELECT date_, credit AS deposit_id, debit AS currency_id, sum_ FROM transactions_log WHERE (debit LIKE '2.%') AND (credit LIKE '3.%') OR (debit = '1') AND (credit LIKE '3.%') UNION ALL SELECT date_, debit AS deposit_id, credit AS currency_id, -sum_ AS sum_ FROM transactions_log transactions_log_1 WHERE (debit LIKE '3.%') AND (credit LIKE '2.%') OR (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.currency_id = accounts.name_) ",  (_end_date != null) ? "WHERE (date_ <= ?)" : string.Empty, " GROUP BY accounts.describe_ HAVING ROUND(SUM(derivedtbl_1.sum_),2) <> 0" })
					command.CommandText += s;
				// This text can hold only one placeholder, so a single optional parameter keeps
				// the count matched.
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["currency_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Per-deposit incoming totals within one currency. It uses the same rows as the depth-1
		/// query but joins accounts twice: once on debit, filtered to currencyName, and once as
		/// accounts_1 on credit, whose describe_ becomes deposit_name. A currencyName that matches
		/// no describe_ returns an empty array.
		/// </summary>
		private string[] _GetReportNodes_INC(string currencyName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				// The base text already holds a WHERE for the currency, so date predicates join
				// with AND instead. With both bounds set the tail reads "WHERE (accounts.describe_
				// = ?) AND (date_ >= ?) AND (date_ <= ?) GROUP BY accounts_1.describe_".
				foreach (string s in new string[5] { "SELECT SUM(derivedtbl_1.sum_) AS sum_, accounts_1.describe_ AS deposit_name FROM (((SELECT date_, debit, credit, sum_ FROM transactions_log WHERE (debit LIKE '2.%') AND (credit LIKE '3.%') OR (debit = '1') AND (credit LIKE '3.%')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.debit = accounts.name_) INNER JOIN accounts accounts_1 ON derivedtbl_1.credit = accounts_1.name_) WHERE (accounts.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY accounts_1.describe_" })
					command.CommandText += s;
				// The currency is bound first because its placeholder precedes the date
				// placeholders.
				command.Parameters.AddWithValue("?", currencyName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["deposit_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Outgoing counterpart: the currency side is the credit account, filtered to currencyName,
		/// and accounts_1 joins on debit to supply deposit_name. Parameters bind currency, then
		/// start, then end.
		/// </summary>
		private string[] _GetReportNodes_DEC(string currencyName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				foreach (string s in new string[5] { "SELECT SUM(derivedtbl_1.sum_) AS sum_, accounts_1.describe_ AS deposit_name FROM (((SELECT date_, debit, credit, sum_ FROM transactions_log WHERE (debit LIKE '3.%') AND (credit LIKE '2.%') OR (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.credit = accounts.name_) INNER JOIN accounts accounts_1 ON derivedtbl_1.debit = accounts_1.name_) WHERE (accounts.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY accounts_1.describe_" })
					command.CommandText += s;
				command.Parameters.AddWithValue("?", currencyName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["deposit_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Yield per deposit within one currency, from profits_of_deposits: currency_id joins the
		/// filtered currency row, and deposit_id joins accounts_1 to supply deposit_name.
		/// </summary>
		private string[] _GetReportNodes_PERCENT(string currencyName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				foreach (string s in new string[5] { "SELECT SUM(derivedtbl_1.sum_) AS sum_, accounts_1.describe_ AS deposit_name FROM (((SELECT date_, deposit_id, currency_id, sum_ FROM profits_of_deposits WHERE (deposit_id LIKE '3.%') AND (currency_id = '1') OR (deposit_id LIKE '3.%') AND (currency_id LIKE '2.%')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.currency_id = accounts.name_) INNER JOIN accounts accounts_1 ON derivedtbl_1.deposit_id = accounts_1.name_) WHERE (accounts.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY accounts_1.describe_" })
					command.CommandText += s;
				command.Parameters.AddWithValue("?", currencyName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["deposit_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Net per deposit within one currency: incoming totals and negated outgoing totals per
		/// deposit_name are unioned and summed again. Each half carries its own currency
		/// placeholder, so parameters run currency, start, end, currency, start, end, with absent
		/// dates skipped in both runs.
		/// </summary>
		private string[] _GetReportNodes_BALANCE(string currencyName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				foreach (string s in new string[9] { @"
                    SELECT
                        SUM(sum_) AS sum_,
                        deposit_name
                    FROM
                        (SELECT 
                            SUM(derivedtbl_1.sum_) AS sum_, 
                            accounts_1.describe_ AS deposit_name 
                        FROM 
                            (((SELECT date_, debit, credit, sum_ 
                            FROM transactions_log 
                            WHERE 
                                (debit LIKE '2.%') AND (credit LIKE '3.%') OR 
                                (debit = '1') AND (credit LIKE '3.%')) derivedtbl_1 INNER JOIN 
                            accounts ON derivedtbl_1.debit = accounts.name_) INNER JOIN 
                            accounts accounts_1 ON derivedtbl_1.credit = accounts_1.name_) 
                        WHERE 
                            (accounts.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), ((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), @" 
                        GROUP BY accounts_1.describe_
                        UNION ALL
                        SELECT 
                            -SUM(derivedtbl_1.sum_) AS sum_, 
                            accounts_1.describe_ AS deposit_name 
                        FROM 
                            (((SELECT date_, debit, credit, sum_ 
                            FROM transactions_log 
                            WHERE 
                                (debit LIKE '3.%') AND (credit LIKE '2.%') OR 
                                (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN 
                            accounts ON derivedtbl_1.credit = accounts.name_) INNER JOIN 
                            accounts accounts_1 ON derivedtbl_1.debit = accounts_1.name_) 
                        WHERE 
                            (accounts.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), ((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), @" 
                        GROUP BY accounts_1.describe_)
                    GROUP BY deposit_name" })
					command.CommandText += s;
				command.Parameters.AddWithValue("?", currencyName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				// The second half of the union starts here, and the currency is bound again
				// because each "?" takes its own parameter.
				command.Parameters.AddWithValue("?", currencyName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["deposit_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Running per-deposit balance within one currency up to _end_date. It uses the same
		/// three-part union as the depth-1 remainder and groups by accounts_1.describe_ as
		/// deposit_name. The HAVING clause leaves out deposits whose total rounds to zero at two
		/// decimals.
		/// </summary>
		private string[] _GetReportNodes_REMAINDER(string currencyName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				foreach (string s in new string[3] { @"SELECT SUM(derivedtbl_1.sum_) AS sum_, accounts_1.describe_ AS deposit_name FROM (((SELECT date_, deposit_id, currency_id, sum_ FROM profits_of_deposits WHERE (deposit_id LIKE '3.%') AND (currency_id = '1') OR (deposit_id LIKE '3.%') AND (currency_id LIKE '2.%') UNION ALL SELECT date_, credit AS deposit_id, debit AS currency_id, sum_ FROM transactions_log WHERE (debit LIKE '2.%') AND (credit LIKE '3.%') OR (debit = '1') AND (credit LIKE '3.%') UNION ALL SELECT date_, debit AS deposit_id, credit AS currency_id, - sum_ AS sum_ FROM transactions_log transactions_log_1 WHERE (debit LIKE '3.%') AND (credit LIKE '2.%') OR (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.currency_id = accounts.name_) INNER JOIN accounts accounts_1 ON derivedtbl_1.deposit_id = accounts_1.name_) WHERE (accounts.describe_ = ?) ", (_end_date != null) ? "AND (date_ <= ?)" : string.Empty, " GROUP BY accounts_1.describe_ HAVING ROUND(SUM(derivedtbl_1.sum_),2) <> 0" })
					command.CommandText += s;
				command.Parameters.AddWithValue("?", currencyName);
				// Only this worker sets OleDbType.Date explicitly on the end-date parameter; the
				// others leave the type to be inferred from the value.
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date).OleDbType = OleDbType.Date;
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", reader["deposit_name"], reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Incoming amounts for one currency and one deposit, grouped by date_, so each node is the
		/// total for one distinct date_ value. Parameters bind currency, deposit, then the optional
		/// dates, matching the placeholder order in the text.
		/// </summary>
		private string[] _GetReportNodes_INC(string currencyName, string depositName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				foreach (string s in new string[5] { "SELECT SUM(derivedtbl_1.sum_) AS sum_, derivedtbl_1.date_ FROM (((SELECT date_, debit, credit, sum_ FROM transactions_log WHERE (debit LIKE '2.%') AND (credit LIKE '3.%') OR (debit = '1') AND (credit LIKE '3.%')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.debit = accounts.name_) INNER JOIN accounts accounts_1 ON derivedtbl_1.credit = accounts_1.name_) WHERE (accounts.describe_ = ?) AND (accounts_1.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY derivedtbl_1.date_" })
					command.CommandText += s;
				command.Parameters.AddWithValue("?", currencyName);
				command.Parameters.AddWithValue("?", depositName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					// date_ is cast to DateTime and shown with ToShortDateString, so the label
					// format follows the current culture.
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", ((DateTime)reader["date_"]).ToShortDateString(), reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Outgoing amounts per date for one currency and one deposit. The currency filter is on
		/// the credit account and the deposit filter on the debit account, the reverse of the
		/// incoming version.
		/// </summary>
		private string[] _GetReportNodes_DEC(string currencyName, string depositName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				foreach (string s in new string[5] { "SELECT SUM(derivedtbl_1.sum_) AS sum_, derivedtbl_1.date_ FROM (((SELECT date_, debit, credit, sum_ FROM transactions_log WHERE (debit LIKE '3.%') AND (credit LIKE '2.%') OR (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.credit = accounts.name_) INNER JOIN accounts accounts_1 ON derivedtbl_1.debit = accounts_1.name_) WHERE (accounts.describe_ = ?) AND (accounts_1.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY derivedtbl_1.date_" })
					command.CommandText += s;
				command.Parameters.AddWithValue("?", currencyName);
				command.Parameters.AddWithValue("?", depositName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", ((DateTime)reader["date_"]).ToShortDateString(), reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Yield per date for one currency and one deposit, read from profits_of_deposits;
		/// currency_id and deposit_id supply the two filtered names.
		/// </summary>
		private string[] _GetReportNodes_PERCENT(string currencyName, string depositName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				foreach (string s in new string[5] { "SELECT SUM(derivedtbl_1.sum_) AS sum_, derivedtbl_1.date_ FROM (((SELECT date_, deposit_id, currency_id, sum_ FROM profits_of_deposits WHERE (deposit_id LIKE '3.%') AND (currency_id = '1') OR (deposit_id LIKE '3.%') AND (currency_id LIKE '2.%')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.currency_id = accounts.name_) INNER JOIN accounts accounts_1 ON derivedtbl_1.deposit_id = accounts_1.name_) WHERE (accounts.describe_ = ?) AND (accounts_1.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), 
					((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), " GROUP BY derivedtbl_1.date_" })
					command.CommandText += s;
				command.Parameters.AddWithValue("?", currencyName);
				command.Parameters.AddWithValue("?", depositName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", ((DateTime)reader["date_"]).ToShortDateString(), reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		/// <summary>
		/// Net movement per date for one currency and one deposit: per-date incoming sums and
		/// negated outgoing sums are unioned and summed per date_. For example, 200 in and 50 out
		/// on one date give 150, and a date with only outgoing movement shows a negative amount.
		/// </summary>
		private string[] _GetReportNodes_BALANCE(string currencyName, string depositName)
		{
			List<string> nodes = new List<string>();
			using (OleDbCommand command = _connection.CreateCommand())
			{
				// The date predicate group appears once per half. The unqualified date_ in each
				// half refers to that half's derived table.
				foreach (string s in new string[9] { @"
                    SELECT
                        SUM(sum_) AS sum_,
                        date_
                    FROM
                        (SELECT 
                            SUM(derivedtbl_1.sum_) AS sum_, 
                            derivedtbl_1.date_
                        FROM 
                            (((SELECT date_, debit, credit, sum_ 
                            FROM transactions_log 
                            WHERE 
                                (debit LIKE '2.%') AND (credit LIKE '3.%') OR 
                                (debit = '1') AND (credit LIKE '3.%')) derivedtbl_1 INNER JOIN 
                            accounts ON derivedtbl_1.debit = accounts.name_) INNER JOIN 
                            accounts accounts_1 ON derivedtbl_1.credit = accounts_1.name_) 
                        WHERE 
                            (accounts.describe_ = ?) AND 
                            (accounts_1.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), ((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), @" 
                        GROUP BY derivedtbl_1.date_
                        UNION ALL
                        SELECT 
                            -SUM(derivedtbl_1.sum_) AS sum_, 
                            derivedtbl_1.date_
                        FROM 
                            (((SELECT date_, debit, credit, sum_ 
                            FROM transactions_log 
                            WHERE 
                                (debit LIKE '3.%') AND (credit LIKE '2.%') OR 
                                (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN 
                            accounts ON derivedtbl_1.credit = accounts.name_) INNER JOIN 
                            accounts accounts_1 ON derivedtbl_1.debit = accounts_1.name_) 
                        WHERE 
                            (accounts.describe_ = ?) AND 
                            (accounts_1.describe_ = ?) " + ((_start_date != null || _end_date != null) ? "AND " : string.Empty), ((_start_date != null) ? "(date_ >= ?)" : string.Empty), ((_start_date != null && _end_date != null) ? " AND " : string.Empty), ((_end_date != null) ? "(date_ <= ?)" : string.Empty), @" 
                        GROUP BY derivedtbl_1.date_)
                    GROUP BY date_" })
					command.CommandText += s;
				command.Parameters.AddWithValue("?", currencyName);
				command.Parameters.AddWithValue("?", depositName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				// The same four-value group repeats for the second half of the union: currency,
				// deposit, then the optional dates.
				command.Parameters.AddWithValue("?", currencyName);
				command.Parameters.AddWithValue("?", depositName);
				if (_start_date != null)
					command.Parameters.AddWithValue("?", _start_date);
				if (_end_date != null)
					command.Parameters.AddWithValue("?", _end_date);
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					// The outer GROUP BY date_ merges incoming and outgoing rows for the same date
					// into one node, labelled with the culture-dependent short date.
					while (reader.Read())
						nodes.Add(string.Format("{0}: {1}", ((DateTime)reader["date_"]).ToShortDateString(), reader["sum_"]));
					return nodes.ToArray();
				}
			}
		}

		#endregion

		#endregion
	}
}
