using System;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
	/// <summary>
	/// Получение информации о доходах
	/// </summary>
	[ComVisible(true), 
	Guid("00CF8769-431B-4149-8B6D-EB2B9CC01DFF"), 
	ClassInterface(ClassInterfaceType.None),
	ComDefaultInterface(typeof(IHBReporter)),
	Description("Компонент HB 2.0 \"Отчет по доходам\""),
	Transaction(TransactionOption.NotSupported),
	PrivateComponent]
	public sealed class HBProfitsReporter : HBReporterBase
	{
		#region Закрытые поля

		// Проводки по доходам: наименование дохода ('30.x') в дебете, валюта ('1' или '2.*')
		// в кредите.
		private const string _query = @"SELECT {0} FROM (((SELECT date_, debit, credit, sum_ FROM transactions_log WHERE (debit LIKE '30.%') AND (credit = '1') OR (debit LIKE '30.%') AND (credit LIKE '2.%')) derivedtbl_1 INNER JOIN accounts ON derivedtbl_1.debit = accounts.name_) INNER JOIN accounts accounts_2 ON derivedtbl_1.credit = accounts_2.name_) WHERE 1=1{1} GROUP BY {2}";

		// Уровни отчета: валюта, наименование дохода, день.
		private static readonly string[] _levels = { "accounts_2.describe_", "accounts.describe_", "derivedtbl_1.date_" };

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
		public HBProfitsReporter()
		{ }

		#endregion

		#region Предназначенные для экземпляра методы

		/// <summary>
		/// Null dates leave that end of the period open.
		/// </summary>
		public static HBProfitsReporter CreateProfitsReporter(OleDbConnection connection, DateTime? startDate, DateTime? endDate)
		{
			HBProfitsReporter profitsReporter = new HBProfitsReporter();

			profitsReporter.InitializeComponent(connection, startDate, endDate);

			return profitsReporter;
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
		/// Depth 0 gives the currencies, depth 1 (currency) the profit names, depth 2 (currency,
		/// name) the dates; every sum is in that one currency. Each node is "text: sum"; a path
		/// segment is the bare text before ": ".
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
				return new string[] { "Доходы" };
			}
		}

		#endregion
	}
}
