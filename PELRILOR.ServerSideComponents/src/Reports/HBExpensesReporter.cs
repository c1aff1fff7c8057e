using System;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
	/// <summary>
	/// Получение информации о расходах
	/// </summary>
	[ComVisible(true), 
	Guid("C821BEFB-E0E3-4817-B607-391D8BDDB9C4"), 
	ClassInterface(ClassInterfaceType.None),
	ComDefaultInterface(typeof(IHBReporter)),
	Description("Компонент HB 2.0 \"Отчет по расходам\""),
	Transaction(TransactionOption.NotSupported),
	PrivateComponent]
	public sealed class HBExpensesReporter : HBReporterBase
	{
		#region Закрытые поля

		// Проводки по расходам: валюта ('1' или '2.*') в дебете, наименование расхода
		// ('20.x.y') в кредите; type_id - код вида расхода ('20.x').
		private const string _query = @"SELECT {0} FROM ((((SELECT date_, debit, credit, LEFT(credit, InStr(InStr(credit, '.') + 1, credit, '.') - 1) AS type_id, sum_ FROM transactions_log WHERE (debit = '1') AND (credit LIKE '20.%') OR (debit LIKE '2.%') AND (credit LIKE '20.%')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.type_id = accounts.name_) INNER JOIN accounts accounts_1 ON derivedtbl_1.credit = accounts_1.name_) INNER JOIN accounts accounts_2 ON derivedtbl_1.debit = accounts_2.name_) WHERE 1=1{1} GROUP BY {2}";

		// Уровни отчета: валюта, вид расхода, наименование, день.
		private static readonly string[] _levels = { "accounts_2.describe_", "accounts.describe_", "accounts_1.describe_", "derivedtbl_1.date_" };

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
		public HBExpensesReporter()
		{ }

		#endregion

		#region Предназначенные для экземпляра методы

		/// <summary>
		/// Null dates leave that end of the period open.
		/// </summary>
		public static HBExpensesReporter CreateExpensesReporter(OleDbConnection connection, DateTime? startDate, DateTime? endDate)
		{
			HBExpensesReporter expensesReporter = new HBExpensesReporter();

			expensesReporter.InitializeComponent(connection, startDate, endDate);

			return expensesReporter;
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
		/// Depth 0 gives the currencies, depth 1 (currency) the expense types, depth 2 (currency,
		/// type) the names of that type, depth 3 (currency, type, name) the dates; every sum is in
		/// that one currency. Each node is "text: sum"; a path segment is the bare text before ": ".
		/// </summary>
		protected override string[] GetReportNodesCore(string[] path)
		{
			try
			{
				return new HBReporterHelper { Connection = _connection }.GetLevelNodes(_query, _levels, path, _start_date, _end_date);
			}
			catch (NullReferenceException) when (path == null)
			{
				// A null path returns a single placeholder node, as in the other reporters.
				return new string[] { "Расходы" };
			}
		}

		#endregion
	}
}
