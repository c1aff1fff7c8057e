/*
 * Declares the COM-visible contracts of the HB application. They cover operations for currency,
 * deposits, expenses, liabilities and profits, a factory for those components, a connection that
 * extends the factory, report and OLAP interfaces, and a group collection for security. Every
 * interface is dispatch-only, so clients bind to members by name at run time, and the enums carry
 * fixed integer values across COM. Each operation interface is enumerable and disposable. It pairs
 * methods that act on recorded operations by log id with methods that manage the names or
 * contractors those operations use.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using System.Collections.Generic;

namespace PELRILOR.ServerSideComponents
{
    #region Currency

    /// <summary>
    /// Values start at 1, so a zero passed by a client matches no named operation.
    /// </summary>
    [
    ComVisible(true),
    Guid("6CDA5427-65D5-46fb-92A2-8B15E4F12D86")
    ]
    public enum DepositOperation : int
    {
        Increase = 1, // Увеличение вклада
        Decrease = 2, // Уменьшение вклада
        Percent = 3, // Выплата процентов
    }

    /// <summary>
    /// Sell, Buy and Conversion each take two amounts, one for each side of the exchange, and
    /// RemoveOperation deletes a recorded operation by log id.
    /// </summary>
    [
    ComVisible(true),
    Guid("2C687819-C310-412a-834C-218DCA32974F"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет собой валютные операции, и реализуется компонентами приложения HB")
    ]
    public interface IHBCurrency : IEnumerable, IDisposable
    {
        void Sell(DateTime date, string currencyName, double srcNumber, double destNumber);
        void Buy(DateTime date, string currencyName, double srcNumber, double destNumber);
        void Conversion(DateTime date, string sourceCurrencyName, double sourceNumber, string destCurrencyName, double destNumber);
        void RemoveOperation(int logId);
        /// <summary>
        /// This has the same period-indexer shape as the other operation interfaces; HBProfits
        /// treats a null bound as open.
        /// </summary>
        IEnumerable this[DateTime? startDate, DateTime? endDate] { get; }

        void AddCurrencyName(string name);
        void RemoveCurrencyName(string name);
        void EditCurrencyName(string oldName, string newName);
        IEnumerable CurrencyNames { get; }
        
        void SetNationalCurrency(string name);
        string[] GetCurrencyRemainder();
    }

    #endregion

    #region Deposits

    [
    ComVisible(true),
    Guid("30EF43DB-CF00-46cb-90AD-4280CC1DD339"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет собой операции по депозитам, и реализуется компонентами приложения HB")
    ]
    public interface IHBDeposits : IEnumerable, IDisposable
    {
        /// <summary>
        /// The int result has the same shape as IHBProfits.Add, which returns the new log id.
        /// </summary>
        int AddOperation(DateTime date, string depositName, DepositOperation operation, double sum, string currecyName);
        void RemoveOperation(int logId);

        IEnumerable this[DateTime? startDate, DateTime? endDate] { get; }

        void AddDepositName(string name);
        void EditDepositName(string oldName, string newName);
        void RemoveDepositName(string name);
        IEnumerable DepositsNames { get; }
    }

    #endregion

    #region Expenses

    [
    ComVisible(true),
    Guid("87226E74-3274-4d52-B9D9-8B519D368E1D"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет собой операции по расходам, и реализуется компонентами приложения HB")
    ]
    public interface IHBExpenses : IEnumerable, IDisposable
    {
        /// <summary>
        /// Unlike profits, an expense carries a type as well as a name and a count; IHBProfits.Add
        /// fixes count_ at 1.
        /// </summary>
        int Add(
            DateTime date, 
            string expenseType, 
            string expenseName, 
            double sum, 
            double count, 
            string currency);
        
        void Remove(int logId);
        
        void Edit(
            int logId, 
            DateTime date, 
            string expenseType, 
            string expenseName, 
            double sum, 
            double count, 
            string currency);
        
        IEnumerable this[DateTime? startDate, DateTime? endDate] { get; }

        void AddExpensesType(string expensesType);
        void EditExpensesType(string oldName, string newName);
        void RemoveExpensesType(string expensesType);

        IEnumerable ExpensesTypes { get; }

        void AddExpensesName(string expensesName, string expensesType);
        void EditExpensesName(string oldName, string newName);
        void RemoveExpensesName(string expensesName);
        void MergeExpensesName(string expensesNameSource, string expensesNameDest);

        IEnumerable ExpensesNames { get; }
    }

    #endregion

    /// <summary>
    /// Creates one component per area. IHBConnection extends this interface, so a connection object
    /// also creates all five.
    /// </summary>
    [
    ComVisible(true),
    Guid("E0987372-14E8-4e41-AB1B-13C54EA35352"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет собой фабрику классов компонентов приложения HB, и реализуется компонентами приложения HB")
    ]
    public interface IHBFactory : IDisposable
    {
        IHBExpenses CreateExpenses();
        IHBProfits CreateProfits();
        IHBCurrency CreateCurrency();
        IHBDeposits CreateDeposits();
        IHBLiabilities CreateLiabilities();
    }

    #region Liabilities

    /// <summary>
    /// Chooses which side of a liability a call works on; it is the first argument of every
    /// IHBLiabilities member except the indexer.
    /// </summary>
    [
    ComVisible(true),
    Guid("3A482241-0FD0-4F89-8208-25B375A43290"),
    ]
    public enum LiabilityOperation:int { Debt = 1, Credit = 2 }
    
    [
    ComVisible(true),
    Guid("30D8685F-6A8B-4B8C-9CBD-B0FC310634EF"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет собой финансовые обязательства, и реализуется компонентами приложения HB.")
    ]
    public interface IHBLiabilities : IEnumerable, IDisposable
    {
        /// <summary>
        /// Log ids and the results of Add and Repayment are decimal here, unlike the int ids of the
        /// other operation interfaces.
        /// </summary>
        decimal Add(LiabilityOperation operationType, DateTime date, string contractor, decimal value,  string currencyName);
        decimal Repayment(LiabilityOperation operationType, DateTime date, string contractor, decimal value, string currencyName);
        void Edit(LiabilityOperation operationType, decimal logId, DateTime date, string contractor, decimal value, string currencyName);
        void Remove(LiabilityOperation operationType, decimal logId);

        IEnumerable this[DateTime? startDate, DateTime? endDate] { get; }

        string AddContractor(LiabilityOperation contractorType, string name);
        string EditContractor(LiabilityOperation contractorType, string oldName, string newName);
        void RemoveContractor(LiabilityOperation contractorType, string name);
        IEnumerable GetContractor(LiabilityOperation contractorType);
    }

    #endregion

    #region Profits

    /// <summary>
    /// HBProfits implements this by storing profits as transactions that debit a '30.' account. The
    /// names passed in are account descriptions, not codes.
    /// </summary>
    [
    ComVisible(true),
    Guid("26D060BC-AC0D-4914-8968-D3A219E88F55"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет собой операции по доходам, и реализуется компонентами приложения HB")
    ]
    public interface IHBProfits : IEnumerable, IDisposable
    {
        int Add(DateTime date, string profitName, double sum, string currency);
        void Remove(int logId);
        void Edit(int logId, DateTime date, string profitName, double sum, string currency);
        IEnumerable this[DateTime? startDate, DateTime? endDate] { get; }

        void AddProfitName(string name);
        void EditProfitName(string oldName, string newName);
        void RemoveProfitName(string name);
        IEnumerable ProfitsNames { get; }
    }

    #endregion
}

namespace PELRILOR.ServerSideComponents.Connection
{
    /// <summary>
    /// Besides the IHBFactory members, it also creates the three security collections.
    /// </summary>
    [
    ComVisible(true),
    Guid("7F78FEA8-6E69-4e09-ABB8-E761E9ADB9C6"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Предстовляет собой открытое подключение к серверу приложения HB")
    ]
    public interface IHBConnection : IHBFactory, IDisposable
    {
        void Open(string userName, string password);
        void Close();

        System.Collections.Generic.List<string> GetAvailableTablespace();
        void SetWorkTablespace(string tablespace);
        System.Data.OleDb.OleDbCommand CreateCommand();
        string ServerVersion { get; }
        void ChangePassword(string oldPassw, string newPassw);

        PELRILOR.ServerSideComponents.Security.IHBUserCollection CreateHBUserCollection();
        PELRILOR.ServerSideComponents.Security.IHBGroupCollection CreateHBGroupCollection();
        PELRILOR.ServerSideComponents.Security.IHBTablespaceCollection CreateHBTablespaceCollection();
    }
}

namespace PELRILOR.ServerSideComponents.Reports
{
    #region IHBOlapReport

    /// <summary>
    /// Ordered from coarsest to finest. For Month, HBOlapCurrencyRemainder emits year, quarter,
    /// month and day columns.
    /// </summary>
    [
    ComVisible(true),
    Guid("00D50B45-8123-40d8-8C85-8AA0C43D7277")
    ]
    public enum HBOlapDetailLevel:int { Year=1,Quarter=2,Month=3}
    
    /// <summary>
    /// Tells the client how to aggregate DataField when rows roll up; HBOlapCurrencyRemainder
    /// returns Avg.
    /// </summary>
    [
    ComVisible(true),
    Guid("17FEA96A-2441-4b53-9BDA-47E98F51C086")
    ]
    public enum HBOlapConsolidationFunction : int { Max=1,Min=2,Sum=3,Avg=4,Count=5}


    /// <summary>
    /// Pairs data with its pivot layout: RowFields, ColumnField and DataField name columns of the
    /// records that GetOlapData yields.
    /// </summary>
    [
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Guid("2C9FCE26-627B-49fe-BACD-B76483431587"),
    Description("Представляет набор OLAP-данных.")        
    ]
    public interface IHBOlapReport : IDisposable
    {
        IEnumerable GetOlapData();

        string DimensionName { get; }
        HBOlapDetailLevel DetailLevel { get; }
        string[] RowFields { get; }
        string[] ColumnField { get; }
        string[] PageFields { get; }
        string DataField { get; }
        HBOlapConsolidationFunction ConsolidationFunction { get; }
    }

    #endregion

    #region IHBOlapReportProvider

    /// <summary>
    /// HBProfits returns two reports from one call, both sharing the requested level and period.
    /// </summary>
    [
    ComVisible(true),
    Guid("C037D6A5-5935-4dbe-B9BA-7C16D0A02F04"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет поставщика OLAP-данных и реализуется компонентами приложения HB")
    ]
    public interface IHBOlapReportProvider : IDisposable
    {
        IHBOlapReport[] GetOlapReports(HBOlapDetailLevel level, DateTime? startDate, DateTime? endDate);
    }

    #endregion

    #region IHBReportProvider

    /// <summary>
    /// HBProfits implements this by handing its connection and period to HBProfitsReporter.
    /// </summary>
    [
    ComVisible(true),
    Guid("FBC3B8A3-EEE9-48d6-94C1-3C0ED053EC30"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет поставщика отчета, и реализуется компонентами приложения HB")
    ]
    public interface IHBReportProvider : IDisposable
    {
        IHBReporter GetReporter(DateTime? startDate, DateTime? endDate);
    }

    #endregion

    #region IHBReporter

    [
    ComVisible(true),
    Guid("C9174464-9650-4ddc-9EFB-13B8EF4F30ED"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет отчет, и реализуется компонентами приложения HB")
    ]
    public interface IHBReporter : IDisposable
    {
        string[] GetReportNodes(string path);
    }

    #endregion

    #region IHBReporter2

    /// <summary>
    /// The 'new' redeclaration puts GetReportNodes into this interface's own COM definition. COM
    /// interop does not carry base .NET interface members into a derived dispatch interface.
    /// </summary>
    [
    ComVisible(true),
    Guid("472CE96A-13B8-4CC3-822D-A7344912076D"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет отчет, и реализуется компонентами приложения HB")
    ]
    public interface IHBReporter2 : IHBReporter, IDisposable
    {
        new string[] GetReportNodes(string path);

        string[] GetReportNodes2(string path, string pathSeparator);
    }

    #endregion
}

namespace PELRILOR.ServerSideComponents.Security
{
    /// <summary>
    /// The GroupsOfUser, GroupsOfGroup and GroupsOfTablespace methods return collections of this
    /// same interface type, narrowed by the given name.
    /// </summary>
    [
    ComVisible(true),
    Guid("31F05406-F64E-4cb9-AF01-0E77F8ED6F9F"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Description("Представляет собой коллекцию групп пользователей, и реализуется компонентами приложения HB")
    ]
    public interface IHBGroupCollection : IEnumerable, IDisposable
    {
        HBGroup AddGroup(string name);
        void RemoveGroup(string name);
        void GrantGroup(string group, string grantee);
        void RevokeGroup(string group, string grantee);

        HBGroup this[string name] { get; }

        IHBGroupCollection GroupsOfUser(string name);
        IHBGroupCollection GroupsOfGroup(string name);
        IHBGroupCollection GroupsOfTablespace(string name);
    }
}
