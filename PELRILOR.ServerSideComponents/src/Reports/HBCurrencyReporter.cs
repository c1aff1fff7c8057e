/*
 * Builds a two-level drill-down of currency operations as text nodes read from an OLE DB
 * connection. A static factory stores the connection and the optional period bounds.
 * GetReportNodesCore then picks a query by path depth: the root gives the two direction names, one
 * element gives per-currency totals, and two elements give per-date totals for one currency. Each
 * query method builds its date clause from whichever bounds are set and adds positional parameters
 * in the same order. The connection is only used through CreateCommand here, so it must already be
 * open when nodes are requested.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
	/// <summary>
	/// Получение информации о валютных операциях фирмы
	/// </summary>
	[ComVisible(true), 
	Guid("1D07CBC6-99B4-4b74-B3E0-C93279563E04"), 
	ClassInterface(ClassInterfaceType.None),
	ComDefaultInterface(typeof(IHBReporter)),
	Description("Компонент HB 2.0 \"Отчет по валютным операциям\""),
	Transaction(TransactionOption.NotSupported),
	PrivateComponent]
	public sealed class HBCurrencyReporter : HBReporterBase
	{
		#region Закрытые поля

		// Объект соединения с поставщиком данных
		private OleDbConnection _connection;

		// Начало периода
		private DateTime? _start_date = null;

		// Окончание периода
		private DateTime? _end_date = null;

		#endregion

		#region Конструктор

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		/// <remarks>Подготавливает объект к получению отчета</remarks>
		public HBCurrencyReporter()
		{ }

		#endregion

		#region Предназначенные для экземпляра методы

		/// <summary>
		/// Requests at path depth one or two need the connection set through this factory; the
		/// public constructor leaves it unset. Either date may be null to leave that end of the
		/// period open.
		/// </summary>
		public static HBCurrencyReporter CreateCurrencyReporter(OleDbConnection connection, DateTime? startDate, DateTime? endDate)
		{
			HBCurrencyReporter currencyReporter = new HBCurrencyReporter();

			currencyReporter.InitializeComponent(connection, startDate, endDate);

			return currencyReporter;
		}

		private void InitializeComponent(OleDbConnection connection, DateTime? startDate, DateTime? endDate)
		{
			_connection = connection;
			_start_date = startDate;
			_end_date = endDate;
		}

		#endregion

		#region Перекрытые методы HBReporterBase

		/// <summary>
		/// An empty path gives the root nodes. One element picks a direction and two add a
		/// currency. A deeper path or an unrecognised direction yields an empty array. Direction
		/// matching accepts the English or Russian word in any case, via ToLower.
		/// </summary>
		protected override string[] GetReportNodesCore(string[] path)
		{
			try
			{
				switch (path.Length)
				{ 
					case 0:
						// These names lowercase to the Russian cases below, so a root node passed
						// back as path[0] reaches the matching query.
						return new string[] { "Покупка", "Продажа" };

					case 1:
						switch (path[0].ToLower())
						{ 
							case "sell":
							case "продажа":
								return _GetReportNodes_SELL();

							case "buy":
							case "покупка":
								return _GetReportNodes_BUY();

							default:
								return new string[0];
						}

					case 2:
						switch (path[0].ToLower())
						{
							case "sell":
							case "продажа":
								// path[1] is compared for equality with accounts.describe_, so it
								// must be an exact account description; otherwise the query finds
								// no rows and the array is empty.
								return _GetReportNodes_SELL(path[1]);

							case "buy":
							case "покупка":
								return _GetReportNodes_BUY(path[1]);

							default:
								return new string[0];
						}

					default:
						return new string[0];
				}
			}
			catch (NullReferenceException) when (path == null)
			{
				// A null path lands here and returns the report's single title node.
				return new string[] { "Валюта" };
			}
		}

		/// <summary>
		/// Totals per currency for transactions with debit LIKE '2.%' and credit '5', joined to
		/// accounts by the debit code, so each row is one debited account's description with its
		/// summed amount.
		/// </summary>
		private string[] _GetReportNodes_SELL()
		{
			List<string> items = new List<string>();

			using (OleDbCommand command = _connection.CreateCommand())
			{
				// The four slots form an optional date clause. With both bounds it reads "AND
				// (transactions_log.date_ >= ?) AND (transactions_log.date_ <= ?)". With only an
				// end date it is "AND (transactions_log.date_ <= ?)". With neither it is empty.
				command.CommandText = string.Format(@"SELECT accounts.describe_ AS currency_name, SUM(transactions_log.sum_) AS sum_ FROM (transactions_log INNER JOIN accounts ON transactions_log.debit = accounts.name_) WHERE (transactions_log.debit LIKE '2.%') AND (transactions_log.credit = '5') {0}{1}{2}{3} GROUP BY accounts.describe_",
					_start_date.HasValue || _end_date.HasValue ? "AND " : string.Empty,
					_start_date.HasValue ? "(transactions_log.date_ >= ?)" : string.Empty,
					_start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty,
					_end_date.HasValue ? "(transactions_log.date_ <= ?)" : string.Empty);

				// OLE DB parameters are positional, so the start value must be added before the
				// end value to match the order of the ? marks.
				if (_start_date.HasValue)
					command.Parameters.AddWithValue("?", _start_date);

				if (_end_date.HasValue)
					command.Parameters.AddWithValue("?", _end_date);

				// Each row becomes "description: sum", with the sum formatted under the current
				// culture.
				using (OleDbDataReader reader = command.ExecuteReader())
					while (reader.Read())
						items.Add(string.Format("{0}: {1}", reader["currency_name"], reader["sum_"]));

				return items.ToArray();
			}
		}
		
		/// <summary>
		/// Mirror of the sell query with the codes swapped: debit '5', credit LIKE '2.%', and
		/// accounts joined by the credit code, so the currency comes from the credited account.
		/// </summary>
		private string[] _GetReportNodes_BUY()
		{
			List<string> items = new List<string>();

			using (OleDbCommand command = _connection.CreateCommand())
			{
				command.CommandText = string.Format(@"SELECT accounts.describe_ AS currency_name, SUM(transactions_log.sum_) AS sum_ FROM (transactions_log INNER JOIN accounts ON transactions_log.credit = accounts.name_) WHERE (transactions_log.debit = '5') AND (transactions_log.credit LIKE '2.%') {0}{1}{2}{3} GROUP BY accounts.describe_",
					_start_date.HasValue || _end_date.HasValue ? "AND " : string.Empty,
					_start_date.HasValue ? "(transactions_log.date_ >= ?)" : string.Empty,
					_start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty,
					_end_date.HasValue ? "(transactions_log.date_ <= ?)" : string.Empty);

				if (_start_date.HasValue)
					command.Parameters.AddWithValue("?", _start_date);

				if (_end_date.HasValue)
					command.Parameters.AddWithValue("?", _end_date);

				using (OleDbDataReader reader = command.ExecuteReader())
					while (reader.Read())
						items.Add(string.Format("{0}: {1}", reader["currency_name"], reader["sum_"]));

				return items.ToArray();
			}
		}

		/// <summary>
		/// Grouping by describe_ and date_ gives one node per distinct transaction date of the
		/// chosen currency.
		/// </summary>
		private string[] _GetReportNodes_SELL(string currencyName)
		{
			List<string> items = new List<string>();

			using (OleDbCommand command = _connection.CreateCommand())
			{
                command.CommandText = string.Format(
@"SELECT SUM(transactions_log.sum_) AS sum_, transactions_log.date_ FROM (transactions_log INNER JOIN accounts ON transactions_log.debit = accounts.name_) WHERE (transactions_log.debit LIKE '2.%') AND (transactions_log.credit = '5') AND (accounts.describe_ = ?) {0}{1}{2}{3} GROUP BY accounts.describe_, transactions_log.date_",
					_start_date.HasValue || _end_date.HasValue ? "AND " : string.Empty,
					_start_date.HasValue ? "(transactions_log.date_ >= ?)" : string.Empty,
					_start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty,
					_end_date.HasValue ? "(transactions_log.date_ <= ?)" : string.Empty);

				// The currency ? precedes the date ?s in the SQL text, so its parameter is added
				// first.
				command.Parameters.AddWithValue("?", currencyName);

				if (_start_date.HasValue)
					command.Parameters.AddWithValue("?", _start_date);

				if (_end_date.HasValue)
					command.Parameters.AddWithValue("?", _end_date);

				// date_ is cast directly to DateTime, so the grouped column must hold a date;
				// ToShortDateString follows the current culture.
				using (OleDbDataReader reader = command.ExecuteReader())
					while (reader.Read())
						items.Add(string.Format("{0}: {1}", ((DateTime)reader["date_"]).ToShortDateString(), reader["sum_"]));

				return items.ToArray();
			}
		}

		/// <summary>
		/// Buy counterpart of the per-date query, with the same parameter order: currency, then
		/// start, then end.
		/// </summary>
		private string[] _GetReportNodes_BUY(string currencyName)
		{
			List<string> items = new List<string>();

			using (OleDbCommand command = _connection.CreateCommand())
			{
                command.CommandText = string.Format(
@"SELECT SUM(transactions_log.sum_) AS sum_, transactions_log.date_ FROM (transactions_log INNER JOIN accounts ON transactions_log.credit = accounts.name_) WHERE (transactions_log.debit = '5') AND (transactions_log.credit LIKE '2.%') AND (accounts.describe_ = ?) {0}{1}{2}{3} GROUP BY accounts.describe_, transactions_log.date_ ",
					_start_date.HasValue || _end_date.HasValue ? "AND " : string.Empty,
					_start_date.HasValue ? "(transactions_log.date_ >= ?)" : string.Empty,
					_start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty,
					_end_date.HasValue ? "(transactions_log.date_ <= ?)" : string.Empty);

				command.Parameters.AddWithValue("?", currencyName);

				if (_start_date.HasValue)
					command.Parameters.AddWithValue("?", _start_date);

				if (_end_date.HasValue)
					command.Parameters.AddWithValue("?", _end_date);

				using (OleDbDataReader reader = command.ExecuteReader())
					while (reader.Read())
						items.Add(string.Format("{0}: {1}", ((DateTime)reader["date_"]).ToShortDateString(), reader["sum_"]));

				return items.ToArray();
			}
		}

		#endregion
	}
}
