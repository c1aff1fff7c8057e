/*
 * Runs the bookkeeping components of an HBConnection end to end. Each test opens a database with
 * TestDatabase.Connect and builds the components from the connection. It then adds the names,
 * types and contractors that postings need, posts operations, and checks the listings and the
 * currency remainders. Rows turns each listing into strings of column values joined by spaces, and
 * Remainder sorts the remainder strings so their order does not matter. A name a component does
 * not know is expected to give HBException, and removing an account still in use is expected to
 * give ExternalException, the base of OleDbException.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;
using Xunit;

namespace PELRILOR.Tests
{
    // Expenses, profits, currency, deposits and liabilities through HBConnection.
    public class BookkeepingTests
    {
        /// <summary>
        /// Three posting dates in increasing order. The listings asserted below put later dates
        /// first, so C, then B, then A.
        /// </summary>
        static readonly DateTime A = new DateTime(2023, 2, 10), B = new DateTime(2023, 5, 3), C = new DateTime(2024, 11, 20);

        // The rows of a listing, each as the values of the columns named, dates as yyyy-MM-dd.
        static string[] Rows(IEnumerable listing, params string[] columns)
        {
            // Cast fails unless every item of the listing is an IDataRecord. Dates print as
            // yyyy-MM-dd and other values in the invariant culture, so 50.5 prints with a dot in
            // any locale. With no columns, each row becomes an empty string, which the tests use
            // to count rows through Length.
            return listing.Cast<IDataRecord>().Select(row => string.Join(" ", columns.Select(column => row[column] is DateTime
                ? ((DateTime)row[column]).ToString("yyyy-MM-dd") : Convert.ToString(row[column], CultureInfo.InvariantCulture)))).ToArray();
        }

        static string[] Remainder(IHBCurrency currency)
        {
            // GetCurrencyRemainder gives strings such as "Доллар:100". The ordinal sort puts them
            // in code-point order, with Доллар and Евро before Рубль, and the expected arrays are
            // written in that order.
            return currency.GetCurrencyRemainder().OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ExpensesAreAddedEditedAndRemovedAndTheirTypesAndNamesKept()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBExpenses expenses = connection.CreateExpenses();
                expenses.AddExpensesType("Еда");
                expenses.AddExpensesName("Хлеб", "Еда");
                // The tests never add Рубль, so each fresh database is expected to hold it
                // already.
                int id = expenses.Add(A, "Еда", "Хлеб", 50.5, 2, "Рубль");
                // The id that Add returns is expected back as log_id, and the sum is expected to
                // keep its fraction.
                Assert.Equal(new[] { id + " 2023-02-10 Еда Хлеб 50.5 2 Рубль" }, Rows(expenses[null, null],
                    "log_id", "date_", "expense_type", "expense_name", "expense_sum", "expense_count", "currency"));
                expenses.Edit(id, B, "Еда", "Хлеб", 60, 3, "Рубль");
                // Here the component itself is enumerated, and it is expected to list the edited
                // row with its new date, sum and count.
                Assert.Equal(new[] { "2023-05-03 60 3" }, Rows(expenses, "date_", "expense_sum", "expense_count"));
                expenses.Remove(id);
                Assert.Empty(Rows(expenses[null, null]));
                expenses.EditExpensesType("Еда", "Продукты");
                expenses.EditExpensesName("Хлеб", "Батон");
                // Renaming the type is expected to carry over to the type_describe_ column of its
                // name, and the renamed name keeps its row.
                Assert.Equal(new[] { "Батон Продукты" }, Rows(expenses.ExpensesNames, "describe_", "type_describe_"));
                expenses.RemoveExpensesName("Батон");
                Assert.Empty(Rows(expenses.ExpensesNames));
                expenses.RemoveExpensesType("Продукты");
                Assert.Empty(Rows(expenses.ExpensesTypes));
            }
        }

        [Fact]
        public void ProfitsAreAddedEditedAndRemovedAndTheirNamesKept()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBProfits profits = connection.CreateProfits();
                profits.AddProfitName("Зарплата");
                int id = profits.Add(A, "Зарплата", 1000, "Рубль");
                Assert.Equal(new[] { id + " 2023-02-10 Зарплата 1000 Рубль" }, Rows(profits[null, null], "log_id", "date_", "profit_name", "sum_", "currency_name"));
                profits.Edit(id, B, "Зарплата", 1200, "Рубль");
                Assert.Equal(new[] { "2023-05-03 1200" }, Rows(profits, "date_", "sum_"));
                profits.EditProfitName("Зарплата", "Премия");
                // The renamed profit name keeps the code 30.1 it got when it was added.
                Assert.Equal(new[] { "30.1 Премия" }, Rows(profits.ProfitsNames, "profit_id", "profit_name"));
                profits.Remove(id);
                Assert.Empty(Rows(profits[null, null]));
                profits.RemoveProfitName("Премия");
                Assert.Empty(Rows(profits.ProfitsNames));
            }
        }

        [Fact]
        public void CurrencyIsBoughtSoldAndConvertedAndItsNamesKept()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBCurrency currency = connection.CreateCurrency();
                currency.AddCurrencyName("Доллар");
                currency.AddCurrencyName("Евро");
                currency.EditCurrencyName("Евро", "EUR");
                currency.SetNationalCurrency("RUB");
                // The national currency is expected under code 1 and first in the listing. The
                // added currencies take 2.1 and 2.2 in the order they were added, and renaming
                // Евро keeps its 2.2.
                Assert.Equal(new[] { "1 RUB", "2.1 Доллар", "2.2 EUR" }, Rows(currency.CurrencyNames, "currency_id", "currency_name"));
                currency.Buy(A, "Доллар", 9000, 100);
                currency.Sell(B, "Доллар", 10, 950);
                currency.Conversion(B, "Доллар", 20, "EUR", 18);
                string[] columns = { "date_", "operation", "sum_", "currency_name", "source_sum_", "source_currency_name" };
                // A conversion is expected as two rows on the same day: a sale of 20 dollars for
                // 18 euros and a purchase of 18 euros for 20 dollars. Buying and selling show the
                // national currency, RUB after the rename, as the source.
                Assert.Equal(new[] { "2023-05-03 SELL 10 Доллар 950 RUB", "2023-05-03 SELL 20 Доллар 18 EUR", "2023-05-03 BUY 18 EUR 20 Доллар",
                    "2023-02-10 BUY 100 Доллар 9000 RUB" }, Rows(currency[null, null], columns));
                // The last row listed is the oldest one, the purchase on A. Removing it by its
                // log_id leaves three rows.
                currency.RemoveOperation(Convert.ToInt32(Rows(currency, "log_id").Last()));
                Assert.Equal(3, Rows(currency[null, null]).Length);
                currency.AddCurrencyName("Фунт");
                currency.RemoveCurrencyName("Фунт");
                // Adding and then removing Фунт leaves the three names RUB, Доллар and EUR.
                Assert.Equal(3, Rows(currency.CurrencyNames).Length);
            }
        }

        [Fact]
        public void DepositOperationsAreAddedAndRemovedAndTheirNamesKept()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBDeposits deposits = connection.CreateDeposits();
                deposits.AddDepositName("Вклад");
                int id = deposits.AddOperation(A, "Вклад", DepositOperation.Increase, 500, "Рубль");
                // AddOperation returns the log id, which is used later to remove each operation.
                int decrease = deposits.AddOperation(B, "Вклад", DepositOperation.Decrease, 100, "Рубль");
                Assert.Equal(new[] { "2023-05-03 DEC Вклад 100 Рубль", "2023-02-10 INC Вклад 500 Рубль" },
                    Rows(deposits[null, null], "date_", "operation", "deposit_name", "sum_", "currecy_name"));
                deposits.RemoveOperation(id);
                // Removing the increase leaves only the decrease.
                Assert.Equal(new[] { "DEC" }, Rows(deposits, "operation"));
                deposits.EditDepositName("Вклад", "Депозит");
                Assert.Equal(new[] { "3.1 Депозит" }, Rows(deposits.DepositsNames, "deposit_id", "deposit_name"));
                // Both operations are removed before the name. A deposit name still in use is
                // refused, as AnAccountThatPostingsOrInterestUseIsNotRemoved checks.
                deposits.RemoveOperation(decrease);
                deposits.RemoveDepositName("Депозит");
                Assert.Empty(Rows(deposits.DepositsNames));
            }
        }

        [Fact]
        public void DebtsAndCreditsAreAddedRepaidEditedAndRemovedAndTheirContractorsKept()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBLiabilities liabilities = connection.CreateLiabilities();
                liabilities.AddContractor(LiabilityOperation.Debt, "Иван");
                liabilities.AddContractor(LiabilityOperation.Credit, "Банк");
                // Add and Repayment return the id of the posting as a decimal, which is passed
                // back to Edit and Remove.
                decimal debt = liabilities.Add(LiabilityOperation.Debt, A, "Иван", 300, "Рубль");
                liabilities.Repayment(LiabilityOperation.Debt, B, "Иван", 100, "Рубль");
                decimal credit = liabilities.Add(LiabilityOperation.Credit, A, "Банк", 5000, "Рубль");
                decimal repayment = liabilities.Repayment(LiabilityOperation.Credit, C, "Банк", 1000, "Рубль");
                // Editing the debt to 350 keeps its date and kind, so it lists as DEBT_ADD 350 on
                // 2023-02-10.
                liabilities.Edit(LiabilityOperation.Debt, debt, A, "Иван", 350, "Рубль");
                string[] columns = { "date_", "operation", "contractor_name", "sum_", "currency_name" };
                Assert.Equal(new[] { "2024-11-20 CREDIT_REPAYMENT Банк 1000 Рубль", "2023-05-03 DEBT_REPAYMENT Иван 100 Рубль",
                    "2023-02-10 DEBT_ADD Иван 350 Рубль", "2023-02-10 CREDIT_ADD Банк 5000 Рубль" }, Rows(liabilities[null, null], columns));
                liabilities.Remove(LiabilityOperation.Credit, credit);
                // Removing the credit by its id leaves the other three rows, the repayment of that
                // credit among them.
                Assert.Equal(3, Rows(liabilities).Length);
                liabilities.EditContractor(LiabilityOperation.Credit, "Банк", "Кредит");
                Assert.Equal(new[] { "7.1 Кредит" }, Rows(liabilities.GetContractor(LiabilityOperation.Credit), "contractor_id", "contractor_name"));
                // The credit repayment still names Кредит, so it is removed before the contractor.
                liabilities.Remove(LiabilityOperation.Credit, repayment);
                liabilities.RemoveContractor(LiabilityOperation.Credit, "Кредит");
                Assert.Empty(Rows(liabilities.GetContractor(LiabilityOperation.Credit)));
            }
        }

        [Fact]
        public void AnAccountThatPostingsOrInterestUseIsNotRemoved()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBExpenses expenses = connection.CreateExpenses();
                IHBProfits profits = connection.CreateProfits();
                IHBCurrency currency = connection.CreateCurrency();
                IHBDeposits deposits = connection.CreateDeposits();
                IHBLiabilities liabilities = connection.CreateLiabilities();
                expenses.AddExpensesType("Еда");
                expenses.AddExpensesName("Хлеб", "Еда");
                currency.AddCurrencyName("Доллар");
                profits.AddProfitName("Зарплата");
                deposits.AddDepositName("Вклад");
                liabilities.AddContractor(LiabilityOperation.Debt, "Иван");
                expenses.Add(A, "Еда", "Хлеб", 5, 1, "Рубль");
                profits.Add(A, "Зарплата", 100, "Рубль");
                deposits.AddOperation(A, "Вклад", DepositOperation.Percent, 7, "Доллар");
                // Every account now has a posting. The percent is in dollars, so Доллар is in use
                // as well.
                liabilities.Add(LiabilityOperation.Debt, A, "Иван", 30, "Рубль");
                // The remainder is taken before the refused removals, to show at the end that they
                // change no balance.
                string[] remainder = Remainder(currency);
                Assert.ThrowsAny<ExternalException>(() => expenses.RemoveExpensesName("Хлеб"));
                Assert.ThrowsAny<ExternalException>(() => expenses.RemoveExpensesType("Еда"));
                Assert.ThrowsAny<ExternalException>(() => profits.RemoveProfitName("Зарплата"));
                Assert.ThrowsAny<ExternalException>(() => currency.RemoveCurrencyName("Доллар"));
                Assert.ThrowsAny<ExternalException>(() => deposits.RemoveDepositName("Вклад"));
                Assert.ThrowsAny<ExternalException>(() => liabilities.RemoveContractor(LiabilityOperation.Debt, "Иван"));
                Assert.Equal(new[] { "Хлеб Еда" }, Rows(expenses.ExpensesNames, "describe_", "type_describe_"));
                Assert.Equal(new[] { "Зарплата" }, Rows(profits.ProfitsNames, "profit_name"));
                // Skip(1) drops the national currency, which is listed first.
                Assert.Equal(new[] { "Доллар" }, Rows(currency.CurrencyNames, "currency_name").Skip(1));
                Assert.Equal(new[] { "Вклад" }, Rows(deposits.DepositsNames, "deposit_name"));
                Assert.Equal(new[] { "Иван" }, Rows(liabilities.GetContractor(LiabilityOperation.Debt), "contractor_name"));
                Assert.Equal(remainder, Remainder(currency));
            }
        }

        [Fact]
        public void ExpenseTypesAndNamesTakeTheNextCodesAndUnknownOnesAreRefused()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBExpenses expenses = connection.CreateExpenses();
                expenses.AddExpensesType("Еда");
                expenses.AddExpensesType("Дом");
                expenses.AddExpensesName("Свет", "Дом");
                expenses.AddExpensesName("Газ", "Дом");
                expenses.AddExpensesName("Хлеб", "Еда");
                Assert.Equal(new[] { "20.2 Дом", "20.1 Еда" }, Rows(expenses.ExpensesTypes, "name_", "describe_"));
                // Names are numbered under the code of their type in the order they were added, so
                // Свет is 20.2.1 and Газ is 20.2.2. Higher codes come first in both listings.
                Assert.Equal(new[] { "20.2.2 Газ", "20.2.1 Свет", "20.1.1 Хлеб" }, Rows(expenses.ExpensesNames, "name_", "describe_"));
                // Add refuses a type or a name that was never added.
                Assert.Throws<HBException>(() => expenses.Add(A, "Одежда", "Хлеб", 1, 1, "Рубль"));
                Assert.Throws<HBException>(() => expenses.Add(A, "Еда", "Сыр", 1, 1, "Рубль"));
                // Removing a type is expected to take its names with it, which leaves only Хлеб.
                expenses.RemoveExpensesType("Дом");
                Assert.Equal(new[] { "20.1.1 Хлеб" }, Rows(expenses.ExpensesNames, "name_", "describe_"));
                // Removing the type 20.1 keeps the type 20.10.
                for (int i = 2; i <= 10; i++)
                    expenses.AddExpensesType("Тип " + i);
                expenses.RemoveExpensesType("Еда");
                // Еда and Тип 2 to Тип 10 make ten types, so removing Еда must leave nine. A
                // removal by the prefix 20.1 that also caught 20.10 would leave eight.
                Assert.Equal(9, Rows(expenses.ExpensesTypes).Length);
            }
        }

        [Fact]
        public void MergingANameMovesItsPostingsButNotIntoItself()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBExpenses expenses = connection.CreateExpenses();
                expenses.AddExpensesType("Еда");
                expenses.AddExpensesName("Кефир", "Еда");
                expenses.AddExpensesName("Молоко", "Еда");
                expenses.Add(A, "Еда", "Кефир", 40, 1, "Рубль");
                expenses.Add(B, "Еда", "Кефир", 50, 1, "Рубль");
                // Merging a name into itself is refused before any posting moves.
                Assert.Throws<HBException>(() => expenses.MergeExpensesName("Кефир", "Кефир"));
                expenses.MergeExpensesName("Кефир", "Молоко");
                // Both postings now carry Молоко, and Кефир is gone from the names.
                Assert.Equal(new[] { "Молоко 50", "Молоко 40" }, Rows(expenses[null, null], "expense_name", "expense_sum"));
                Assert.Equal(new[] { "Молоко" }, Rows(expenses.ExpensesNames, "describe_"));
            }
        }

        [Fact]
        public void ListingsKeepToTheirPeriodWithBothBoundsIncludedAndEitherOpen()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBExpenses expenses = connection.CreateExpenses();
                IHBProfits profits = connection.CreateProfits();
                IHBCurrency currency = connection.CreateCurrency();
                IHBDeposits deposits = connection.CreateDeposits();
                IHBLiabilities liabilities = connection.CreateLiabilities();
                expenses.AddExpensesType("Еда");
                expenses.AddExpensesName("Хлеб", "Еда");
                profits.AddProfitName("Зарплата");
                currency.AddCurrencyName("Доллар");
                deposits.AddDepositName("Вклад");
                liabilities.AddContractor(LiabilityOperation.Debt, "Иван");
                foreach (DateTime date in new[] { A, B, C })
                {
                    // Dollars on A and C take the second branch of the profits' and expenses' filters.
                    string money = date == B ? "Рубль" : "Доллар";
                    expenses.Add(date, "Еда", "Хлеб", 1, 1, money);
                    profits.Add(date, "Зарплата", 1, money);
                    // Each purchase gives 1 dollar for 90 rubles, which is why Доллар is added
                    // above.
                    currency.Buy(date, "Доллар", 90, 1);
                    deposits.AddOperation(date, "Вклад", DepositOperation.Increase, 1, money);
                    liabilities.Add(LiabilityOperation.Debt, date, "Иван", 1, money);
                }
                // Every listing, read with the same bounds, must hold exactly one posting for each
                // date.
                foreach (Func<DateTime?, DateTime?, IEnumerable> listing in new Func<DateTime?, DateTime?, IEnumerable>[] {
                    (s, e) => expenses[s, e], (s, e) => profits[s, e], (s, e) => currency[s, e], (s, e) => deposits[s, e], (s, e) => liabilities[s, e] })
                {
                    // The bounds B..B keep the posting on B, so both bounds are inclusive. A null
                    // bound leaves that side open.
                    Assert.Equal(new[] { "2023-05-03" }, Rows(listing(B, B), "date_"));
                    Assert.Equal(new[] { "2023-02-10" }, Rows(listing(null, A), "date_"));
                    Assert.Equal(new[] { "2024-11-20" }, Rows(listing(C, null), "date_"));
                    Assert.Equal(3, Rows(listing(null, null), "date_").Length);
                }
            }
        }

        [Fact]
        public void BuyingSellingAndConvertingMoveTheRemaindersAndAZeroBalanceIsLeftOut()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBCurrency currency = connection.CreateCurrency();
                currency.AddCurrencyName("Доллар");
                currency.AddCurrencyName("Евро");
                currency.Buy(A, "Доллар", 9000, 100);
                // Buying 100 dollars for 9000 rubles gives Доллар +100 and Рубль -9000.
                Assert.Equal(new[] { "Доллар:100", "Рубль:-9000" }, Remainder(currency));
                currency.Sell(B, "Доллар", 40, 3800);
                // Selling 40 dollars for 3800 rubles: 100 - 40 = 60 dollars, and -9000 + 3800 =
                // -5200 rubles.
                Assert.Equal(new[] { "Доллар:60", "Рубль:-5200" }, Remainder(currency));
                currency.Conversion(B, "Доллар", 59.996, "Евро", 55);
                // Converting 59.996 of the 60 dollars leaves 0.004 dollars, which is expected not
                // to be listed. Евро gets 55, and rubles do not change.
                Assert.Equal(new[] { "Евро:55", "Рубль:-5200" }, Remainder(currency));
                // An unknown currency writes no leg of the operation.
                Assert.Throws<HBException>(() => currency.Buy(C, "Фунт", 100, 1));
                Assert.Throws<HBException>(() => currency.Conversion(C, "Евро", 5, "Фунт", 4));
                Assert.Equal(new[] { "Евро:55", "Рубль:-5200" }, Remainder(currency));
            }
        }

        [Fact]
        public void DepositPercentGoesToTheProfitsOfDepositsAndTheRestToTheLog()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBDeposits deposits = connection.CreateDeposits();
                deposits.AddDepositName("Вклад");
                deposits.AddOperation(A, "Вклад", DepositOperation.Increase, 500, "Рубль");
                deposits.AddOperation(B, "Вклад", DepositOperation.Decrease, 100, "Рубль");
                int percent = deposits.AddOperation(B, "Вклад", DepositOperation.Percent, 7, "Рубль");
                Func<string, int> count = table =>
                {
                    var command = connection.CreateCommand();
                    command.CommandText = "SELECT COUNT(*) FROM " + table;
                    return Convert.ToInt32(command.ExecuteScalar());
                };
                // The percent goes to profits_of_deposits only, giving one row there. The log
                // holds just the increase and the decrease.
                Assert.Equal(new[] { 1, 2 }, new[] { count("profits_of_deposits"), count("transactions_log") });
                // The increase takes 500 rubles and the decrease returns 100, so -500 + 100 =
                // -400. The percent is expected to leave the remainder alone.
                Assert.Equal(new[] { "Рубль:-400" }, Remainder(connection.CreateCurrency()));
                // The percent is listed among the deposit operations under the id that
                // AddOperation returned.
                Assert.Contains(percent + " PERCENT 7", Rows(deposits[null, null], "log_id", "operation", "sum_"));
                deposits.RemoveOperation(percent);
                // Removing the percent empties profits_of_deposits and leaves the two rows of the
                // log.
                Assert.Equal(new[] { 0, 2 }, new[] { count("profits_of_deposits"), count("transactions_log") });
            }
        }

        [Fact]
        public void DebtsAndCreditsKeepApartAndARepaymentLowersWhatIsOwed()
        {
            using (HBConnection connection = TestDatabase.Connect())
            {
                IHBLiabilities liabilities = connection.CreateLiabilities();
                IHBCurrency currency = connection.CreateCurrency();
                liabilities.AddContractor(LiabilityOperation.Debt, "Иван");
                liabilities.AddContractor(LiabilityOperation.Credit, "Банк");
                Assert.Equal(new[] { "6.1 Иван" }, Rows(liabilities.GetContractor(LiabilityOperation.Debt), "contractor_id", "contractor_name"));
                Assert.Equal(new[] { "7.1 Банк" }, Rows(liabilities.GetContractor(LiabilityOperation.Credit), "contractor_id", "contractor_name"));
                // A contractor added for debts is unknown as a credit contractor.
                Assert.Throws<HBException>(() => liabilities.Add(LiabilityOperation.Credit, A, "Иван", 1, "Рубль"));
                decimal debt = liabilities.Add(LiabilityOperation.Debt, A, "Иван", 300, "Рубль");
                // The id of a debt is refused when it is removed as a credit.
                Assert.Throws<HBException>(() => liabilities.Remove(LiabilityOperation.Credit, debt));
                // Lending 300 lowers rubles by 300, and the repayment of 100 then brings them to
                // -200.
                Assert.Equal(new[] { "Рубль:-300" }, Remainder(currency));
                liabilities.Repayment(LiabilityOperation.Debt, B, "Иван", 100, "Рубль");
                Assert.Equal(new[] { "Рубль:-200" }, Remainder(currency));
                liabilities.Add(LiabilityOperation.Credit, A, "Банк", 5000, "Рубль");
                liabilities.Repayment(LiabilityOperation.Credit, C, "Банк", 1000, "Рубль");
                // The credit of 5000 raises rubles and its repayment of 1000 lowers them: -200 +
                // 5000 - 1000 = 3800.
                Assert.Equal(new[] { "Рубль:3800" }, Remainder(currency));
            }
        }
    }
}
