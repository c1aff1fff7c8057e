using System;
using System.Data;
using System.Linq;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;

namespace HB.Example
{
    /// <summary>
    /// HB.Example.exe [user password [database]]: signs in (ADMIN / admin by default), chooses the
    /// database (the first one granted by default), adds an expense and a currency purchase of
    /// today, creating the expense type, the expense name and the currency when they are absent,
    /// then prints the expenses and the currency remainders.
    /// </summary>
    internal static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                using (HBConnection connection = new HBConnection())
                {
                    connection.Open(args.Length > 1 ? args[0] : "ADMIN", args.Length > 1 ? args[1] : "admin");
                    connection.SetWorkTablespace(args.Length > 2 ? args[2] : connection.GetAvailableTablespace()[0]);

                    IHBExpenses expenses = connection.CreateExpenses();
                    if (!expenses.ExpensesTypes.Cast<IDataRecord>().Any(type => "Продукты".Equals(type["describe_"])))
                        expenses.AddExpensesType("Продукты");
                    if (!expenses.ExpensesNames.Cast<IDataRecord>().Any(name => "Хлеб".Equals(name["describe_"])))
                        expenses.AddExpensesName("Хлеб", "Продукты");
                    expenses.Add(DateTime.Today, "Продукты", "Хлеб", 45.5, 1, "Рубль");

                    IHBCurrency currency = connection.CreateCurrency();
                    if (!currency.CurrencyNames.Cast<IDataRecord>().Any(name => "Доллар".Equals(name["currency_name"])))
                        currency.AddCurrencyName("Доллар");
                    currency.Buy(DateTime.Today, "Доллар", 9000, 100);

                    Console.WriteLine("Расходы:");
                    foreach (IDataRecord expense in expenses[null, null])
                        Console.WriteLine("  {0:d}  {1} / {2}  {3} x {4} {5}", expense["date_"], expense["expense_type"],
                            expense["expense_name"], expense["expense_sum"], expense["expense_count"], expense["currency"]);

                    Console.WriteLine("Остатки:");
                    foreach (string remainder in currency.GetCurrencyRemainder())
                        Console.WriteLine("  " + remainder);
                }
                return 0;
            }
            catch (HBException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
