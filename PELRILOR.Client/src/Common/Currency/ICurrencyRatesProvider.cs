/*
 * What a rates plug-in offers: its currencies, a currency's daily rate on one date or over a date
 * range keyed by date, and the first and last daily dates.
 */
using System;
using System.Collections.Generic;

namespace PELRILOR.Client.Common.Currency
{
  public interface ICurrencyRatesProvider
  {
    ICurrencyEntity[] GetCurrencies();
    Double GetCurrencyRateDaily(ICurrencyEntity currency,DateTime date);
    Dictionary<DateTime,Double> GetCurrencyRateDailyDyn(ICurrencyEntity currency,DateTime startDate,DateTime endDate);
    DateTime StartCurrencyRateDailyDate();
    DateTime LastCurrencyRateDailyDate();
  }
}
