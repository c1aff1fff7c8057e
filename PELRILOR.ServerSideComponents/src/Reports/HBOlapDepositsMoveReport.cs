/*
 * Supplies one dimension of a pivot cube: signed sums of transfers into and out of '3.%' accounts.
 * The sums are broken down by deposit account, currency account and, depending on the detail
 * level, year, quarter and month. The static factory stores the connection, level and period, and
 * GetOlapData builds one query from them. The remaining properties say how the query's column
 * aliases map onto pivot rows, columns and data, so their names must stay equal to those aliases.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
	#region Отчеты для измерения "Перечисления на депозиты"

	#region class HBOlapDepositsMoveReport - Отчет по перечислениям на депозиты

	/// <summary>
	/// Отчет по перечислениям на депозиты
	/// </summary>
	[ComVisible(true),
	Guid("3604E3A2-7C95-47a3-8878-DAB37A2CB578"),
	ClassInterface(ClassInterfaceType.None),
	ComDefaultInterface(typeof(IHBOlapReport)),
	Description("Компонент HB 2.0 \"Измерение \"Перечисления на депозиты\" R-ROLAP-куба\""),
	Transaction(TransactionOption.NotSupported),
	PrivateComponent()]
	public sealed class HBOlapDepositsMoveReport : ServicedComponent, IHBOlapReport
	{
		#region Закрытые поля

		//Объект соединения с поставщиком данных
		//данных
		private OleDbConnection _connection;

		//Начало периода
		private DateTime? _start_date;

		//Окончание периода
		private DateTime? _end_date;

		#endregion

		#region Конструктор

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		/// <remarks>Подготавливает объект к построению R-ROLAP-куба</remarks>
		public HBOlapDepositsMoveReport()
		{
		}

		#endregion

		#region Предназначенные для экземпляра методы

		/// <summary>
		/// The level picks which date columns the query returns and what RowFields reports; the
		/// dates bound both real transactions and calendar rows.
		/// </summary>
		public static HBOlapDepositsMoveReport CreateOlapDepositsMoveReport(OleDbConnection connection, HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
		{
			HBOlapDepositsMoveReport olapDepositsMoveReport = new HBOlapDepositsMoveReport();

			olapDepositsMoveReport.InitializeComponent(connection, level, startDate, endDate);

			return olapDepositsMoveReport;
		}

		private void InitializeComponent(OleDbConnection connection, HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
		{
			_connection = connection;
			DetailLevel = level;
			_start_date = startDate;
			_end_date = endDate;
		}

		#endregion

		#region Члены IHBOlapReport

		/// <summary>
		/// Получить данные для построения R-ROLAP-куба
		/// </summary>
		/// <returns>Коллекция, содержащая данные для построени я R-ROLAP-куба</returns>
		public IEnumerable GetOlapData()
		{
			using (OleDbCommand command = _connection.CreateCommand())
			{
				// These extra columns are appended to both the outer SELECT and its GROUP BY. A
				// level outside the three cases leaves the string empty, giving totals per deposit
				// and currency only.
				String year_row = String.Empty;

				switch (DetailLevel)
				{
					case HBOlapDetailLevel.Month:
						year_row = @",[Год],[Квартал],[Месяц]";
						break;
					case HBOlapDetailLevel.Quarter:
						year_row = @",[Год],[Квартал]";
						break;
					case HBOlapDetailLevel.Year:
						year_row = @",[Год]";
						break;
				}

				// The helper needs the same connection; it reads the earliest and latest
				// transaction dates to choose the calendar's years when a bound is missing.
				HBReporterHelper helper = new HBReporterHelper();
				helper.Connection = _connection;

				// The calendar yields a zero-sum row dated the first of each month before now, for
				// each debit/credit pair matching the predicate, so months without transfers still
				// appear. The predicate repeats the inflow filter of the first inner query.
				string calendar = helper.CreateCalendar(_start_date, _end_date, @"(debit LIKE '2.%') AND (credit LIKE '3.%') OR (debit = '1') AND (credit LIKE '3.%')");

				// Inflows (debit '2.%' or '1' into credit '3.%') and calendar rows enter as
				// positive sums, and the reverse transfers as negated sums, so the outer SUM gives
				// net movement. The '3.%' side is named as the deposit and the other side as the
				// currency. A UNION takes column names from its first SELECT, so year_, quarter_
				// and month_ still surface as [Год], [Квартал] and [Месяц]. {4} is added to the
				// outer SELECT and GROUP BY.
				command.CommandText = string.Format(
@"
                    SELECT entity_name AS [Депозит],unit_price AS [Валюта],SUM(sum_) AS [Итого]{4}
                    FROM
                        (SELECT 
                            SUM(derivedtbl_1.sum_) AS sum_, 
                            accounts.describe_ AS unit_price,
                            accounts_1.describe_ AS entity_name,
                            datepart('yyyy',derivedtbl_1.date_) AS [Год],
                            datepart('q',derivedtbl_1.date_) AS [Квартал],
                            datepart('m',derivedtbl_1.date_) AS [Месяц]
                        FROM 
                            (((SELECT date_, debit, credit, sum_ 
                            FROM transactions_log 
                            WHERE 
                                (debit LIKE '2.%') AND (credit LIKE '3.%') OR 
                                (debit = '1') AND (credit LIKE '3.%')
                            UNION ALL
                            {5}) derivedtbl_1 INNER JOIN 
                            accounts ON derivedtbl_1.debit = accounts.name_) INNER JOIN 
                            accounts accounts_1 ON derivedtbl_1.credit = accounts_1.name_) 
                        {0}{1}{2}{3} 
                        GROUP BY 
                            accounts.describe_,
                            accounts_1.describe_,
                            datepart('yyyy',derivedtbl_1.date_),
                            datepart('q',derivedtbl_1.date_),
                            datepart('m',derivedtbl_1.date_)
                        UNION ALL
                        SELECT 
                            -SUM(derivedtbl_1.sum_) AS sum_, 
                            accounts.describe_ AS unit_price,
                            accounts_1.describe_ AS entity_name,
                            datepart('yyyy',derivedtbl_1.date_) AS year_,
                            datepart('q',derivedtbl_1.date_) AS quarter_,
                            datepart('m',derivedtbl_1.date_) AS month_
                        FROM 
                            (((SELECT date_, debit, credit, sum_ 
                            FROM transactions_log 
                            WHERE 
                                (debit LIKE '3.%') AND (credit LIKE '2.%') OR 
                                (debit LIKE '3.%') AND (credit = '1')) derivedtbl_1 INNER JOIN 
                            accounts ON derivedtbl_1.credit = accounts.name_) INNER JOIN 
                            accounts accounts_1 ON derivedtbl_1.debit = accounts_1.name_) 
                        {0}{1}{2}{3} 
                        GROUP BY 
                            accounts.describe_,
                            accounts_1.describe_,
                            datepart('yyyy',derivedtbl_1.date_),
                            datepart('q',derivedtbl_1.date_),
                            datepart('m',derivedtbl_1.date_))
                    GROUP BY entity_name,unit_price{4}",

				_start_date.HasValue || _end_date.HasValue ? "WHERE " : string.Empty,
				_start_date.HasValue ? "(date_ >= ?)" : string.Empty,
				_start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty,
				_end_date.HasValue ? "(date_ <= ?)" : string.Empty,
				year_row,
				calendar);

				// The date clause appears once in each half of the union, so the bounds are added
				// twice in text order: start and end for the first half, then start and end for
				// the second. OleDbType.Date is set so the provider binds the values as dates.
				if (_start_date.HasValue)
					command.Parameters.AddWithValue("?", _start_date).OleDbType = OleDbType.Date;

				if (_end_date.HasValue)
					command.Parameters.AddWithValue("?", _end_date).OleDbType = OleDbType.Date;

				if (_start_date.HasValue)
					command.Parameters.AddWithValue("?", _start_date).OleDbType = OleDbType.Date;

				if (_end_date.HasValue)
					command.Parameters.AddWithValue("?", _end_date).OleDbType = OleDbType.Date;

				return new HBDataRecordCollection(command.ExecuteReader());
			}
		}

		/// <summary>
		/// Получить название оси данных по размеру
		/// </summary>
		public string DimensionName
		{
			get
			{
				return "Перечисления на депозиты";
			}
		}

		/// <summary>
		/// This is set only by the factory. GetOlapData and RowFields both switch on it, so their
		/// choices of date columns have to agree.
		/// </summary>
		public HBOlapDetailLevel DetailLevel
		{
			get;
			private set;
		}

		/// <summary>
		/// Получить набор полей, проецируемых в строки сводной таблицы
		/// </summary>
		/// <remarks>Данный метод касается только группировки OLAP-уровня по дате</remarks>
		public string[] RowFields
		{
			get
			{
				// These names are the date aliases the query produces for the same level.
				switch (DetailLevel)
				{
					case HBOlapDetailLevel.Year:
						return new string[] { "Год" };
						
					case HBOlapDetailLevel.Quarter:
						return new string[] { "Год", "Квартал" };

					case HBOlapDetailLevel.Month:
					default:
						return new string[] { "Год", "Квартал", "Месяц" };
				}
			}
		}

		/// <summary>
		/// Получить набор полей, проецируемых на столбцы сводной таблицы
		/// </summary>
		public string[] ColumnField
		{
			get
			{
				// Both names are aliases in the outer SELECT: the currency account description and
				// the deposit account description.
				return new string[] { "Валюта", "Депозит" };
			}
		}

		/// <summary>
		/// Получить набор полей, проецируемых на страницы сводной таблицы
		/// </summary>
		public string[] PageFields
		{
			get
			{
				return new string[0];
			}
		}

		/// <summary>
		/// Получить поле, которое содержит данные для расчета
		/// </summary>
		public string DataField
		{
			get
			{
				// This matches the SUM alias of the outer query, whose values already carry the
				// sign of each movement.
				return "Итого";
			}
		}

		/// <summary>
		/// Summing keeps the signed inflows and outflows netting out when rows are combined.
		/// </summary>
		public HBOlapConsolidationFunction ConsolidationFunction
		{
			get
			{
				return HBOlapConsolidationFunction.Sum;
			}
		}

		#endregion
	}
	#endregion
	#endregion
}
