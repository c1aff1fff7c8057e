using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace PELRILOR.ServerSideComponents.Reports
{
	/// <summary> Вспомогательный класс для отчетов </summary>
	internal sealed class HBReporterHelper
	{
		/// <summary>
		/// Возвращает Sql-код текущей таблицы дат
		/// </summary>
		/// <param name="startDate">Начиная с какой даты нужно брать данные</param>
		/// <param name="endDate">По какую дату нужно брать данные</param>
		/// <param name="predicate">Условие отбора проводок</param>
		internal string CreateCalendar(DateTime? startDate, DateTime? endDate, string predicate)
		{
			using (OleDbCommand command = Connection.CreateCommand())
			{
				command.CommandText = "SELECT MIN(date_) AS min_date, MAX(date_) AS max_date FROM transactions_log";

				int startYear;
				int endYear;

				using (OleDbDataReader dataReader = command.ExecuteReader())
				{
					if (dataReader.Read())
					{
						// An explicit date wins. Otherwise the range comes from the earliest or
						// latest posting. The "is DateTime" test handles the DBNull that MIN and
						// MAX return on an empty log by falling back to the current year.
						startYear = startDate.HasValue ? startDate.Value.Year : (dataReader["MIN_DATE"] is DateTime ? ((DateTime)dataReader["MIN_DATE"]).Year : DateTime.Now.Year);
						endYear =   endDate.HasValue ?   endDate.Value.Year   : (dataReader["MAX_DATE"] is DateTime ? ((DateTime)dataReader["MAX_DATE"]).Year : DateTime.Now.Year);
					}
					else
					{
						startYear = endYear = DateTime.Now.Year;
					}
				}
				
				// This makes a cross join of 12 months, the years and the distinct debit and
				// credit pairs, each with sum 0. Each "TOP 1 n FROM accounts" yields one constant
				// row only if accounts has at least one row. Months after now are left out.
				string calendar = @"
SELECT 
    dateserial(derivedtbl_calendar_2.year_, derivedtbl_calendar_1.month_, 1) AS date_, 
    derivedtbl_calendar_3.debit, 
    derivedtbl_calendar_3.credit,
    derivedtbl_calendar_3.sum_
FROM
    (SELECT TOP 1 1 AS month_ FROM accounts
    UNION ALL
    SELECT TOP 1 2 AS month_ FROM accounts accounts_12
    UNION ALL
    SELECT TOP 1 3 AS month_ FROM accounts accounts_11
    UNION ALL
    SELECT TOP 1 4 AS month_ FROM accounts accounts_10
    UNION ALL
    SELECT TOP 1 5 AS month_ FROM accounts accounts_9
    UNION ALL
    SELECT TOP 1 6 AS month_ FROM accounts accounts_8
    UNION ALL
    SELECT TOP 1 7 AS month_ FROM accounts accounts_7
    UNION ALL
    SELECT TOP 1 8 AS month_ FROM accounts accounts_6
    UNION ALL
    SELECT TOP 1 9 AS month_ FROM accounts accounts_5
    UNION ALL
    SELECT TOP 1 10 AS month_ FROM accounts accounts_4
    UNION ALL
    SELECT TOP 1 11 AS month_ FROM accounts accounts_3
    UNION ALL
    SELECT TOP 1 12 AS month_ FROM accounts accounts_2) derivedtbl_calendar_1,
    ({0}) derivedtbl_calendar_2,
    (SELECT DISTINCT debit, credit, 0 AS sum_
    FROM transactions_log
    WHERE {1}) derivedtbl_calendar_3
WHERE (dateserial(derivedtbl_calendar_2.year_, derivedtbl_calendar_1.month_, 1) < NOW())";

				string tables = string.Empty;
				// This gives one row per year, inclusive. Start 2019 and end 2021 produce 3
				// SELECTs joined by 2 UNION ALLs. If start is after end, the start year alone is
				// made, and the period's own filter keeps only those of its months in the period.
				for (int i = 0; i <= Math.Max(endYear - startYear, 0); i++)
				{
					// The alias accounts_{year} never clashes with accounts_2 to accounts_12 in
					// the month list, because years are larger than 12.
					tables += String.Format("SELECT TOP 1 {0} AS year_ FROM accounts accounts_{0}", startYear + i);
					if (i < (endYear - startYear))
						tables += String.Format("{0}UNION ALL{0}", Environment.NewLine);
				}

				return string.Format(calendar, tables, predicate);
			}
		}
		/// <summary>
		/// The nodes under a path of a report whose levels group the rows of the query by the
		/// columns of levels in turn, path[i] being a value of levels[i]; each node is "text: sum".
		/// The query takes {0} the columns, {1} the filter and {2} the grouping, and has the columns
		/// derivedtbl_1.date_ and derivedtbl_1.sum_. Null dates leave that end of the period open.
		/// </summary>
		internal string[] GetLevelNodes(string query, string[] levels, string[] path, DateTime? startDate, DateTime? endDate)
		{
			List<string> items = new List<string>();
			if (path.Length >= levels.Length)
				return items.ToArray();

			using (OleDbCommand command = Connection.CreateCommand())
			{
				string filter = string.Empty;
				for (int i = 0; i < path.Length; i++)
				{
					filter += string.Format(" AND ({0} = ?)", levels[i]);
					command.Parameters.AddWithValue("?", path[i]);
				}
				if (startDate.HasValue)
				{
					filter += " AND (derivedtbl_1.date_ >= ?)";
					command.Parameters.AddWithValue("?", startDate);
				}
				if (endDate.HasValue)
				{
					filter += " AND (derivedtbl_1.date_ <= ?)";
					command.Parameters.AddWithValue("?", endDate);
				}
				command.CommandText = string.Format(query, levels[path.Length] + " AS expr, SUM(derivedtbl_1.sum_) AS sum_", filter, levels[path.Length]);

				using (OleDbDataReader reader = command.ExecuteReader())
					while (reader.Read())
						items.Add(string.Format("{0}: {1}", reader["expr"] is DateTime ? ((DateTime)reader["expr"]).ToShortDateString() : reader["expr"], reader["sum_"]));
			}
			return items.ToArray();
		}

		/// <summary>
		/// Возвращает или задает параметры соединения
		/// </summary>
		internal OleDbConnection Connection
		{
			get;
			set;
		}
	}
}
