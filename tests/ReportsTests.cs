/*
 * Checks the report trees and OLAP rows of the expenses, profits, currency, deposits and
 * liabilities providers against strings worked out by hand. Filled posts a fixed set of operations
 * on days A, B and C. Walk turns a reporter into "path/node" lines by recursing on each node
 * stripped of its ": total" suffix, and Tree compares the unbounded tree with the one bounded by A
 * and C. For OLAP data, Data and Sums reduce rows to "value period: sum" strings, and Expected and
 * Period build the same strings from known amounts, so both sides are sorted ordinally and
 * compared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;
using PELRILOR.ServerSideComponents.Reports;
using Xunit;

namespace PELRILOR.Tests
{
    // The report trees and the OLAP data of the five providers.
    public class ReportsTests
    {
        /// <summary>
        /// The three days fall in different years, so at every detail level each day gets its own
        /// period; B in May and C in November fall in quarters 2 and 4.
        /// </summary>
        static readonly DateTime A = new DateTime(2022, 12, 20), B = new DateTime(2023, 5, 3), C = new DateTime(2024, 11, 20);

        /// <summary>
        /// Each OLAP test loops over these levels; Period turns a level into the number of date
        /// parts it keeps.
        /// </summary>
        static readonly HBOlapDetailLevel[] Levels = { HBOlapDetailLevel.Year, HBOlapDetailLevel.Quarter, HBOlapDetailLevel.Month };

        // A database that holds operations of every kind, on the days A, B and C of three years.
        static HBConnection Filled()
        {
            HBConnection connection = TestDatabase.Connect();
            IHBExpenses expenses = connection.CreateExpenses();
            IHBProfits profits = connection.CreateProfits();
            IHBCurrency currency = connection.CreateCurrency();
            IHBDeposits deposits = connection.CreateDeposits();
            IHBLiabilities liabilities = connection.CreateLiabilities();
            expenses.AddExpensesType("Еда");
            expenses.AddExpensesType("Дом");
            expenses.AddExpensesName("Хлеб", "Еда");
            expenses.AddExpensesName("Молоко", "Еда");
            expenses.AddExpensesName("Свет", "Дом");
            currency.AddCurrencyName("Доллар");
            profits.AddProfitName("Зарплата");
            deposits.AddDepositName("Вклад");
            liabilities.AddContractor(LiabilityOperation.Debt, "Иван");
            liabilities.AddContractor(LiabilityOperation.Credit, "Банк");
            expenses.Add(A, "Еда", "Хлеб", 60, 1, "Рубль");
            expenses.Add(B, "Еда", "Молоко", 80, 1, "Рубль");
            expenses.Add(C, "Дом", "Свет", 10, 1, "Доллар");
            profits.Add(A, "Зарплата", 1000, "Рубль");
            profits.Add(C, "Зарплата", 200, "Рубль");
            // Buys 100 Доллар for 9000 Рубль at A and sells 10 for 950 at B, as the ruble and
            // dollar remainders in the currency OLAP test bear out.
            currency.Buy(A, "Доллар", 9000, 100);
            currency.Sell(B, "Доллар", 10, 950);
            deposits.AddOperation(A, "Вклад", DepositOperation.Increase, 500, "Рубль");
            deposits.AddOperation(B, "Вклад", DepositOperation.Decrease, 100, "Рубль");
            deposits.AddOperation(B, "Вклад", DepositOperation.Percent, 7, "Рубль");
            // Debt reduces rubles by 300 at A, and 100 comes back at B. Credit adds 5000 at A, and
            // 1000 is repaid at C. Together these leave 200 and 4000 owed.
            liabilities.Add(LiabilityOperation.Debt, A, "Иван", 300, "Рубль");
            liabilities.Repayment(LiabilityOperation.Debt, B, "Иван", 100, "Рубль");
            liabilities.Add(LiabilityOperation.Credit, A, "Банк", 5000, "Рубль");
            liabilities.Repayment(LiabilityOperation.Credit, C, "Банк", 1000, "Рубль");
            return connection;
        }

        static string D(DateTime date)
        {
            // Day nodes are named with the current culture's short date, so the expected strings
            // are built the same way instead of being written out.
            return date.ToShortDateString();
        }

        static string[] Sorted(IEnumerable<string> lines)
        {
            // Ordinal order makes each comparison independent of culture and of the order in which
            // a report lists its nodes.
            return lines.OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        // Every node under the path, as "path/node", the way the client walks the tree.
        static List<string> Walk(IHBReporter reporter, string path)
        {
            List<string> lines = new List<string>();
            // The path must be empty or end with "/", since node names are appended to it
            // directly.
            foreach (string node in reporter.GetReportNodes(path))
            {
                lines.Add(path + node);
                // A node with a total reads "name: total". Searching for the last ": " keeps any
                // ": " inside the name as part of the name.
                int colon = node.LastIndexOf(": ");
                // Recursion stops at nodes whose path yields no children, so each leaf costs one
                // extra GetReportNodes call.
                lines.AddRange(Walk(reporter, path + (colon < 0 ? node : node.Substring(0, colon)) + "/"));
            }
            return lines;
        }

        // The whole tree; with bounds on the first and last day of the operations it is the same.
        static string[] Tree(object provider)
        {
            string[] tree = Sorted(Walk(((IHBReportProvider)provider).GetReporter(null, null), string.Empty));
            // A and C are the first and last operation days, so any difference here means a bound
            // drops the operations on its own day.
            Assert.Equal(tree, Sorted(Walk(((IHBReportProvider)provider).GetReporter(A, C), string.Empty)));
            return tree;
        }

        static string Period(DateTime date, HBOlapDetailLevel level)
        {
            return string.Join("/", new[] { date.Year, (date.Month + 2) / 3, date.Month }.Take((int)level));
        }

        // The rows of a report as "value-of-column period" and DataField; RowFields, ColumnField and
        // DataField must name columns of every row.
        static List<KeyValuePair<string, double>> Data(IHBOlapReport report, string column)
        {
            List<KeyValuePair<string, double>> rows = new List<KeyValuePair<string, double>>();
            foreach (IDataRecord row in report.GetOlapData())
            {
                // ColumnField is a sequence of names and is concatenated after RowFields, followed
                // by DataField and the requested column.
                foreach (string field in report.RowFields.Concat(report.ColumnField).Concat(new[] { report.DataField, column }))
                {
                    // GetOrdinal throws for a missing column, so a row that lacks any named field
                    // fails the test even if its value is never read.
                    row.GetOrdinal(field);
                }
                // Rows whose data value is DBNull are skipped, not counted as zero.
                if (!(row[report.DataField] is DBNull))
                {
                    // The key joins the column value with the RowFields values using "/", for
                    // example "Еда 2023/2/5" for B's expense at Month level.
                    rows.Add(new KeyValuePair<string, double>(row[column] + " " + string.Join("/", report.RowFields.Select(f => row[f])),
                        Convert.ToDouble(row[report.DataField])));
                }
            }
            return rows;
        }

        // The sums of DataField per value of the column and period, the periods without any left out.
        static string[] Sums(IHBOlapReport report, string column)
        {
            // Equal keys are summed, and a group whose text ends with ": 0" is removed, so periods
            // with no nonzero total vanish. A sum of 10 stays, since its text ends with ": 10".
            return Sorted(Data(report, column).GroupBy(r => r.Key).Select(g => g.Key + ": " + g.Sum(r => r.Value)).Where(s => !s.EndsWith(": 0")));
        }

        // What Sums gives for these amounts at the level.
        static string[] Expected(HBOlapDetailLevel level, params Tuple<string, DateTime, double>[] amounts)
        {
            // Groups by key and period as Data and Sums do, but applies no zero filter, so callers
            // pass only amounts whose totals are nonzero.
            return Sorted(amounts.GroupBy(a => a.Item1 + " " + Period(a.Item2, level)).Select(g => g.Key + ": " + g.Sum(a => a.Item3)));
        }

        static Tuple<string, DateTime, double> T(string key, DateTime date, double sum)
        {
            return Tuple.Create(key, date, sum);
        }

        [Fact]
        public void ExpensesReportGivesCurrenciesTypesNamesAndDaysWithTheirTotals()
        {
            using (HBConnection connection = Filled())
            {
                // This extra dollar expense puts Еда/Хлеб under two currencies, and the dollar
                // total becomes 5 + 10 = 15.
                connection.CreateExpenses().Add(C, "Еда", "Хлеб", 5, 1, "Доллар");
                Assert.Equal(Sorted(new[] { "Рубль: 140", "Рубль/Еда: 140", "Рубль/Еда/Молоко: 80", "Рубль/Еда/Молоко/" + D(B) + ": 80",
                    "Рубль/Еда/Хлеб: 60", "Рубль/Еда/Хлеб/" + D(A) + ": 60", "Доллар: 15", "Доллар/Еда: 5", "Доллар/Еда/Хлеб: 5",
                    "Доллар/Еда/Хлеб/" + D(C) + ": 5", "Доллар/Дом: 10", "Доллар/Дом/Свет: 10", "Доллар/Дом/Свет/" + D(C) + ": 10" }),
                    Tree(connection.CreateExpenses()));
            }
        }

        [Fact]
        public void ProfitsReportGivesCurrenciesNamesAndDaysWithTheirTotals()
        {
            using (HBConnection connection = Filled())
            {
                // A dollar profit puts Зарплата under both currencies, each with its own totals.
                connection.CreateProfits().Add(C, "Зарплата", 5, "Доллар");
                Assert.Equal(Sorted(new[] { "Рубль: 1200", "Рубль/Зарплата: 1200", "Рубль/Зарплата/" + D(A) + ": 1000",
                    "Рубль/Зарплата/" + D(C) + ": 200", "Доллар: 5", "Доллар/Зарплата: 5", "Доллар/Зарплата/" + D(C) + ": 5" }),
                    Tree(connection.CreateProfits()));
            }
        }

        [Fact]
        public void CurrencyReportGivesPurchasesAndSalesPerCurrencyAndDay()
        {
            using (HBConnection connection = Filled())
            {
                // The top nodes Покупка and Продажа carry no total, unlike the currency and day
                // nodes below them.
                Assert.Equal(Sorted(new[] { "Покупка", "Покупка/Доллар: 100", "Покупка/Доллар/" + D(A) + ": 100",
                    "Продажа", "Продажа/Доллар: 10", "Продажа/Доллар/" + D(B) + ": 10" }), Tree(connection.CreateCurrency()));
            }
        }

        [Fact]
        public void DepositsReportGivesEveryKindPerCurrencyDepositAndDay()
        {
            using (HBConnection connection = Filled())
            {
                const string inc = "Перечислено на депозиты/Рубль", dec = "Перечислено с депозитов/Рубль", balance = "Сальдо по депозитам/Рубль",
                    percent = "Доходность депозитов/Рубль", remainder = "Остаток/Рубль";
                // The balance is increases minus decreases, 500 - 100 = 400, with B's day shown as
                // -100. The remainder adds the percent, 400 + 7 = 407, and has no day nodes.
                Assert.Equal(Sorted(new[] {
                    "Перечислено на депозиты", inc + ": 500", inc + "/Вклад: 500", inc + "/Вклад/" + D(A) + ": 500",
                    "Перечислено с депозитов", dec + ": 100", dec + "/Вклад: 100", dec + "/Вклад/" + D(B) + ": 100",
                    "Сальдо по депозитам", balance + ": 400", balance + "/Вклад: 400", balance + "/Вклад/" + D(A) + ": 500", balance + "/Вклад/" + D(B) + ": -100",
                    "Доходность депозитов", percent + ": 7", percent + "/Вклад: 7", percent + "/Вклад/" + D(B) + ": 7",
                    "Остаток", remainder + ": 407", remainder + "/Вклад: 407" }), Tree(connection.CreateDeposits()));
            }
        }

        [Fact]
        public void LiabilitiesReportGivesEveryKindPerCurrencyContractorAndDayAndWhatIsOwed()
        {
            using (HBConnection connection = Filled())
            {
                const string debt = "Образование дебиторской задолженности/Рубль", debtBack = "Возврат дебиторской задолженности/Рубль",
                    credit = "Образование кредиторской задолженности/Рубль", creditBack = "Возврат кредиторской задолженности/Рубль",
                    debts = "Остаток/Дебиторская задолженность", credits = "Остаток/Кредиторская задолженность";
                // Remainders are what is still owed: 300 - 100 = 200 for Иван and 5000 - 1000 =
                // 4000 for Банк. Under Остаток the kind comes first and the currency second.
                Assert.Equal(Sorted(new[] {
                    "Образование дебиторской задолженности", debt + ": 300", debt + "/Иван: 300", debt + "/Иван/" + D(A) + ": 300",
                    "Возврат дебиторской задолженности", debtBack + ": 100", debtBack + "/Иван: 100", debtBack + "/Иван/" + D(B) + ": 100",
                    "Образование кредиторской задолженности", credit + ": 5000", credit + "/Банк: 5000", credit + "/Банк/" + D(A) + ": 5000",
                    "Возврат кредиторской задолженности", creditBack + ": 1000", creditBack + "/Банк: 1000", creditBack + "/Банк/" + D(C) + ": 1000",
                    "Остаток", debts, debts + "/Рубль: 200", debts + "/Рубль/Иван: 200", credits, credits + "/Рубль: 4000", credits + "/Рубль/Банк: 4000" }),
                    Tree(connection.CreateLiabilities()));
            }
        }

        [Fact]
        public void ExpensesOlapDataSumsPerPeriod()
        {
            using (HBConnection connection = Filled())
            {
                foreach (HBOlapDetailLevel level in Levels)
                {
                    IHBOlapReport[] reports = ((IHBOlapReportProvider)connection.CreateExpenses()).GetOlapReports(level, null, null);
                    // Expenses give exactly one OLAP report, summed by the Вид расхода column.
                    Assert.Equal(Expected(level, T("Еда", A, 60), T("Еда", B, 80), T("Дом", C, 10)), Sums(reports.Single(), "Вид расхода"));
                }
            }
        }

        [Fact]
        public void ProfitsAndRatioOlapDataSumPerPeriod()
        {
            using (HBConnection connection = Filled())
            {
                foreach (HBOlapDetailLevel level in Levels)
                {
                    IHBOlapReport[] reports = ((IHBOlapReportProvider)connection.CreateProfits()).GetOlapReports(level, null, null);
                    Assert.Equal(Expected(level, T("Зарплата", A, 1000), T("Зарплата", C, 200)), Sums(reports[0], "Наименование дохода"));
                    // The second profits report holds the expenses as Затраты and the profits as
                    // Прибыль, both positive, under the Тип column.
                    Assert.Equal(Expected(level, T("Затраты", A, 60), T("Затраты", B, 80), T("Затраты", C, 10), T("Прибыль", A, 1000), T("Прибыль", C, 200)),
                        Sums(reports[1], "Тип"));
                }
            }
        }

        [Fact]
        public void CurrencyRemainderOlapDataGivesTheBalancesOfTheDays()
        {
            using (HBConnection connection = Filled())
            {
                foreach (HBOlapDetailLevel level in Levels)
                {
                    // At Month level the rows also carry the day.
                    Func<DateTime, string> day = date => Period(date, level) + (level == HBOlapDetailLevel.Month ? "/" + date.Day : string.Empty);
                    // Data is used instead of Sums because each row holds a running balance, which
                    // must not be added across rows.
                    IHBOlapReport report = ((IHBOlapReportProvider)connection.CreateCurrency()).GetOlapReports(level, null, null).Single();
                    string[] balances = Data(report, "Валюта").Select(r => r.Key + ": " + r.Value).ToArray();
                    // Рубль at A: 1000 - 60 - 9000 - 500 - 300 + 5000 = -3860. B adds -80 + 950 +
                    // 100 + 100 for -2790, and C adds 200 - 1000 for -3590. The percent is not
                    // counted. Доллар goes 100, then 90, then 80.
                    foreach (string balance in new[] { "Доллар " + day(A) + ": 100", "Доллар " + day(B) + ": 90", "Доллар " + day(C) + ": 80",
                        "Рубль " + day(A) + ": -3860", "Рубль " + day(B) + ": -2790", "Рубль " + day(C) + ": -3590" })
                    {
                        Assert.Contains(balance, balances);
                    }
                }
            }
        }

        [Fact]
        public void DepositsOlapDataSumsPerPeriodAndCarriesTheBalance()
        {
            using (HBConnection connection = Filled())
            {
                foreach (HBOlapDetailLevel level in Levels)
                {
                    IHBOlapReport[] reports = ((IHBOlapReportProvider)connection.CreateDeposits()).GetOlapReports(level, null, null);
                    // reports[1] holds signed deposit movements, increases positive and decreases
                    // negative; reports[2] holds only the percent.
                    Assert.Equal(Expected(level, T("Вклад", A, 500), T("Вклад", B, -100)), Sums(reports[1], "Депозит"));
                    Assert.Equal(Expected(level, T("Вклад", B, 7)), Sums(reports[2], "Депозит"));
                    // reports[0] holds balances; Contains is used because the list may hold rows
                    // for other periods too.
                    string[] balances = Sums(reports[0], "Депозит");
                    Assert.Contains("Вклад " + Period(A, level) + ": 500", balances);
                    // At B the balance is 500 - 100 + 7 = 407, so the percent counts toward the
                    // balance. C has no deposit operation, and the same balance carries forward.
                    Assert.Contains("Вклад " + Period(B, level) + ": 407", balances);
                    Assert.Contains("Вклад " + Period(C, level) + ": 407", balances);
                }
            }
        }

        [Fact]
        public void ReportsKeepToThePeriodRemaindersToItsEndAndAReversedPeriodThrows()
        {
            using (HBConnection connection = Filled())
            {
                // Bounds from B to C drop A's 60 in rubles, leaving B's 80 and C's dollar 10.
                Assert.Equal(new[] { "Доллар: 10", "Рубль: 80" }, Sorted(((IHBReportProvider)connection.CreateExpenses()).GetReporter(B, C).GetReportNodes("")));
                IHBReporter deposits = ((IHBReportProvider)connection.CreateDeposits()).GetReporter(C, null);
                // A start at C excludes the increase at A, yet the remainder on the next line
                // still counts every operation up to the end.
                Assert.Empty(deposits.GetReportNodes("Перечислено на депозиты"));
                Assert.Equal(new[] { "Рубль: 407" }, deposits.GetReportNodes("Остаток"));
                IHBReporter liabilities = ((IHBReportProvider)connection.CreateLiabilities()).GetReporter(null, B);
                // Ending at B excludes C's repayment of 1000, so the whole 5000 credit is still
                // owed.
                Assert.Equal(new[] { "Рубль: 5000" }, liabilities.GetReportNodes("Остаток/Кредиторская задолженность"));
                IHBOlapReport expenses = ((IHBOlapReportProvider)connection.CreateExpenses()).GetOlapReports(HBOlapDetailLevel.Month, B, C).Single();
                // With A's 60 out of range, only two keys remain, each reading year/quarter/month.
                Assert.Equal(new[] { "Дом 2024/4/11: 10", "Еда 2023/2/5: 80" }, Sums(expenses, "Вид расхода"));
                // A period that starts in a year after the last posting has nothing in it.
                Assert.Empty(Sums(((IHBOlapReportProvider)connection.CreateExpenses()).GetOlapReports(HBOlapDetailLevel.Month, new DateTime(2025, 1, 1), null).Single(), "Вид расхода"));
                // A start after the end raises HBException for the currency and deposits
                // providers.
                Assert.Throws<HBException>(() => ((IHBOlapReportProvider)connection.CreateCurrency()).GetOlapReports(HBOlapDetailLevel.Year, C, A));
                Assert.Throws<HBException>(() => ((IHBOlapReportProvider)connection.CreateDeposits()).GetOlapReports(HBOlapDetailLevel.Year, C, A));
            }
        }

        [Fact]
        public void OlapReportsAnswerOnAnEmptyLog()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                // The interest goes to profits_of_deposits, so the log stays empty and the calendar
                // takes the current year.
                IHBDeposits deposits = connection.CreateDeposits();
                deposits.AddDepositName("Вклад");
                deposits.AddOperation(DateTime.Today, "Вклад", DepositOperation.Percent, 7, "Рубль");
                foreach (object provider in new object[] { connection.CreateExpenses(), connection.CreateProfits(), connection.CreateCurrency() })
                {
                    foreach (IHBOlapReport report in ((IHBOlapReportProvider)provider).GetOlapReports(HBOlapDetailLevel.Month, null, null))
                    {
                        // Every report of these three providers is read by its first column field
                        // and yields no nonzero sums.
                        Assert.Empty(Sums(report, report.ColumnField[0]));
                    }
                }
                string[] year = { "Вклад " + DateTime.Today.Year + ": 7" };
                IHBOlapReport[] reports = ((IHBOlapReportProvider)deposits).GetOlapReports(HBOlapDetailLevel.Year, null, null);
                // The balance and percent reports each give 7 for the current year, while the
                // movements report is empty.
                Assert.Equal(new[] { year, new string[0], year }, reports.Select(r => Sums(r, "Депозит")));
            }
        }
    }
}
