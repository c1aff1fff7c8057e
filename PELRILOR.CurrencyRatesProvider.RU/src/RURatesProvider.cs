/*
 * Reads currency lists and daily exchange rates from DataSets returned by a DailyInfo object and
 * maps their rows to entities, numbers and dates. The single-day and range lookups run the same
 * query by currency code and date range and differ only in reading one row or all rows.
 */
using PELRILOR.CurrencyRatesProvider.Cbr;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PELRILOR.Client.Common.Currency;

namespace PELRILOR.CurrencyRatesProvider.RU
{
    [CurrencyRatesProvider("06C380F2-910E-4C8A-A3CB-BE970F9F8679", Describtion ="Центральный Банк России")]
    public sealed class RURatesProvider : ICurrencyRatesProvider
    {
        #region properties
        /// <summary>
        /// One DailyInfo instance backs every call, and each method depends on fixed table and
        /// column names in the returned DataSet.
        /// </summary>
        private DailyInfo _rates = new DailyInfo();
        #endregion

        #region ctor
        public RURatesProvider()
        {
            
        }
        #endregion
        #region ICurrencyRatesProvider Members

        public ICurrencyEntity[] GetCurrencies()
        {
            var currs = new List<ICurrencyEntity>();
            var ratesdata = _rates.EnumValutes(false);
            foreach (DataRow row in ratesdata.Tables["EnumValutes"].Rows)
            {
                // Rows whose VnumCode is DBNull are skipped and never become entities.
                if (!row["VnumCode"].Equals(DBNull.Value))
                {                   
                    currs.Add(RUCurrencyEntity.CreateRuCurrencyEntity(row));
                }
            }
            return currs.ToArray();
        }

        public double GetCurrencyRateDaily(
            PELRILOR.Client.Common.Currency.ICurrencyEntity currency, DateTime date)
        {
            // Passing date as both bounds requests one day, and only the first row's Vcurs is
            // read.
            var ds = _rates.GetCursDynamic(date, date, currency.Code);
            if (ds != null && ds.Tables["ValuteCursDynamic"].Rows.Count > 0)
            {
                return Convert.ToDouble(ds.Tables["ValuteCursDynamic"].Rows[0]["Vcurs"]);
            }

            // -1 means no rate, either because the DataSet was null or because the table had no
            // rows.
            return -1;
        }

        public Dictionary<DateTime, double> GetCurrencyRateDailyDyn(PELRILOR.Client.Common.Currency.ICurrencyEntity currency, DateTime startDate, DateTime endDate)
        {
            var ds = _rates.GetCursDynamic(startDate, endDate, currency.Code);
            var rates = new Dictionary<DateTime, double>();
            if (ds != null)
            {
                foreach (DataRow row in ds.Tables["ValuteCursDynamic"].Rows)
                {
                   // If two rows share a CursDate, Dictionary.Add throws ArgumentException, and a
                   // null DataSet gives an empty dictionary.
                   rates.Add((DateTime)row["CursDate"], Convert.ToDouble(row["Vcurs"]));   
                }
            }

            return rates;
        }

        

        public DateTime StartCurrencyRateDailyDate()
        {
            return new DateTime(2000, 1, 1);
        }

        public DateTime LastCurrencyRateDailyDate()
        {
            // .Date keeps midnight of the latest day, so any time of day is dropped.
            return _rates.GetLatestDateTime().Date;
        }

        #endregion
    }
}
