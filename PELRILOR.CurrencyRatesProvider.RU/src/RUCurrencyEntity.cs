/*
 * Builds read-only currency records from data table rows for the ICurrencyEntity interface.
 * Instances come only from the internal factory, which reads named columns and trims the name
 * fields.
 */
using System;
using System.Data;
using PELRILOR.Client.Common.Currency;

namespace PELRILOR.CurrencyRatesProvider.RU
{

    public sealed class RUCurrencyEntity : ICurrencyEntity
    {
        /// <summary>
        /// The private constructor makes the factory the only way to create an instance.
        /// </summary>
        private RUCurrencyEntity() { }

        /// <summary>
        /// The row must hold every named column. A string cast throws if its value is DBNull. The
        /// scale is prefixed untrimmed: Vnom 100 and Vname "Yen  " give QuotName "100 Yen".
        /// </summary>
        internal static RUCurrencyEntity CreateRuCurrencyEntity(DataRow row)
        {
            return new RUCurrencyEntity
                          {
                              Id = Convert.ToInt32(row["VnumCode"]), 
                              QuotName = string.Format("{0} {1}", row["Vnom"], ((string)row["Vname"]).Trim()), 
                              QuotNameEn = string.Format("{0} {1}", row["Vnom"], ((string)row["VEngname"]).Trim()),
                              Scale = Convert.ToInt32(row["Vnom"]), 
                              Code = (string)row["Vcode"], 
                              Abbreviation = (string)row["VcharCode"], 
                              Name = ((string)row["Vname"]).Trim(), 
                              NameEn = ((string)row["VEngname"]).Trim(),
                          };
        }

        public int Id { get; private set; }
        public string QuotName { get; private set; }
        public string QuotNameEn { get; private set; }
        public int Scale { get; private set; }
        public string Code { get; private set; }
        public string Abbreviation { get; private set; }
        public string Name { get; private set; }
        public string NameEn { get; private set; }
        /// <summary>
        /// The factory does not assign this, so it stays 0.
        /// </summary>
        public int ParentId { get; private set; }

        public override string ToString()
        {
            return Abbreviation;
        }
    }
}
