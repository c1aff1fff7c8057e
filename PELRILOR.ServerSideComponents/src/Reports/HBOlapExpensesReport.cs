/*
 * Supplies the expenses dimension of a pivot cube: totals of transactions credited to '20.%'
 * accounts from account '1' or from '2.%' accounts. Rows are grouped by expense type, expense
 * name, currency and optional date parts. The factory stores the connection, level and period.
 * GetOlapData assembles the SQL from the level's date columns, a calendar of zero-sum monthly rows
 * and an optional date filter. The other properties name the query's column aliases for pivot
 * rows, columns and data, so they must match the SQL.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

namespace PELRILOR.ServerSideComponents.Reports
{
	#region Отчеты для измерения "Расходы"

	#region class HBOlapExpensesReport - Отчет по расходам

	/// <summary>
	/// Отчет по расходам
	/// </summary>
	[ComVisible(true),
	Guid("E4481CFF-9C09-41a5-B793-FE1A7587A405"), 
	ClassInterface(ClassInterfaceType.None),
	ComDefaultInterface(typeof(IHBOlapReport)), 
	Description("Компонент HB 2.0 \"Измерение \"Расходы\" R-ROLAP-куба\""),
	Transaction(TransactionOption.NotSupported),
	PrivateComponent()]
	public sealed class HBOlapExpensesReport : ServicedComponent, IHBOlapReport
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
		public HBOlapExpensesReport()
		{
		}

		#endregion

		#region Предназначенные для экземпляра методы

		/// <summary>
		/// Either date may be null to leave that end of the period open.
		/// </summary>
		public static HBOlapExpensesReport CreateOlapExpensesReport(OleDbConnection connection, HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate)
		{
			HBOlapExpensesReport olapExpensesReport = new HBOlapExpensesReport();

			olapExpensesReport.InitializeComponent(connection, level, startDate, endDate);

			return olapExpensesReport;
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
				string fields = string.Empty;
				// This is kept apart from fields because GROUP BY needs the same expressions
				// without their AS aliases.
				string group_by_fields = string.Empty;

				// Any level other than these three leaves both strings empty, so grouping is by
				// type, name and currency only.
				switch (DetailLevel)
				{
					case HBOlapDetailLevel.Month:
						// Each date column here must also appear in group_by_fields, because the SELECT
						// and GROUP BY lists have to match.
						fields = @",datepart('yyyy', derivedtbl_1.date_) AS [Год], datepart('q', derivedtbl_1.date_) AS [Квартал], datepart('m', derivedtbl_1.date_) AS [Месяц]";

						group_by_fields = @",datepart('yyyy', derivedtbl_1.date_), datepart('q', derivedtbl_1.date_), datepart('m', derivedtbl_1.date_)";
						break;
					case HBOlapDetailLevel.Quarter:
						fields = @",datepart('yyyy', derivedtbl_1.date_) AS [Год], datepart('q', derivedtbl_1.date_) AS [Квартал]";

						group_by_fields = @",datepart('yyyy', derivedtbl_1.date_), datepart('q', derivedtbl_1.date_)";
						break;
					case HBOlapDetailLevel.Year:
						fields = @",datepart('yyyy', derivedtbl_1.date_) AS [Год]";

						group_by_fields = @",datepart('yyyy', derivedtbl_1.date_)";
						break;
				}

				HBReporterHelper helper = new HBReporterHelper();
				helper.Connection = _connection;

				// The calendar gets the same predicate as the real rows. Every matching
				// debit/credit pair thus gets a zero-sum row per month up to now, and months
				// without expenses still appear.
				string calendar = helper.CreateCalendar(_start_date, _end_date, @"(debit = '1') AND (credit LIKE '20.%') OR (debit LIKE '2.%') AND (credit LIKE '20.%')");
				
				// The type id is the credit code cut before its second dot. For '20.3.7' the first
				// dot is at 3, the next search starts at 4 and finds a dot at 5, and LEFT(credit,
				// 4) gives '20.3'. Currency, type and name are looked up in accounts by debit,
				// that prefix and the full credit code. The calendar branch's columns take the
				// first branch's names. {4} and {5} add the date columns and {6} is the calendar.
				command.CommandText = string.Format(
						@"
                    SELECT 
                        accounts_1.describe_ AS [Вид расхода],
                        accounts_2.describe_ AS [Наименование расхода], 
                        accounts.describe_ AS [Валюта],
                        SUM(derivedtbl_1.sum_) AS [Итого]{4}
                    FROM 
                        ((((SELECT 
                            date_, 
                            debit AS currency_id, 
                            credit AS expemses_name_id, 
                            LEFT(credit, InStr(InStr(credit, '.')+1, credit, '.')-1) AS expemses_type_id, 
                            sum_ 
                        FROM transactions_log 
                        WHERE 
                            (debit = '1') AND (credit LIKE '20.%') 
                            OR 
                            (debit LIKE '2.%') AND (credit LIKE '20.%')
                        UNION ALL
                        SELECT 
                            date_,
                            debit,
                            credit,
                            LEFT(credit, InStr(InStr(credit, '.')+1, credit, '.')-1) AS expemses_type_id,
                            sum_ 
                        FROM ({6})) derivedtbl_1 INNER JOIN 
                        accounts ON derivedtbl_1.currency_id = accounts.name_) INNER JOIN 
                        accounts accounts_1 ON derivedtbl_1.expemses_type_id = accounts_1.name_) INNER JOIN 
                        accounts accounts_2 ON derivedtbl_1.expemses_name_id = accounts_2.name_) 
                    {0}{1}{2}{3}
                    GROUP BY 
                        accounts_1.describe_,
                        accounts_2.describe_,
                        accounts.describe_{5}",
					_start_date.HasValue || _end_date.HasValue ? "WHERE " : string.Empty,
					_start_date.HasValue ? "(date_ >= ?)" : string.Empty,
					_start_date.HasValue && _end_date.HasValue ? " AND " : string.Empty,
					_end_date.HasValue ? "(date_ <= ?)" : string.Empty,
					fields, group_by_fields, calendar);


				// The date clause appears once, in the outer WHERE, so one parameter per set bound
				// is enough, start before end. The same filter also drops calendar rows outside
				// the period.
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
				return "Расходы";
			}
		}

		/// <summary>
		/// This is set only by the factory. GetOlapData and RowFields both switch on it and must
		/// stay in step.
		/// </summary>
		public HBOlapDetailLevel DetailLevel
		{
			get; private set;
		}

		/// <summary>
		/// Получить набор полей, проецируемых в строки сводной таблицы
		/// </summary>
		/// <remarks>Данный метод касается только группировки OLAP-уровня по дате</remarks>
		public string[] RowFields
		{
			get
			{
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
				// Both names are aliases of the outer SELECT: the currency account description and
				// the expense type description.
				return new string[] { "Валюта", "Вид расхода" };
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
				// This matches the SUM alias in the outer query.
				return "Итого";
			}
		}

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
