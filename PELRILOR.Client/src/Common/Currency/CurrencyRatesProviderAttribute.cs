/*
 * Marks a class as a currency rates provider under an id; CurrencyRatesProviders.Find takes marked
 * types that implement ICurrencyRatesProvider.
 */
using System;

namespace PELRILOR.Client.Common.Currency
{
  [AttributeUsage(AttributeTargets.Class,AllowMultiple=false)]
  public sealed class CurrencyRatesProviderAttribute: Attribute
  {
    public CurrencyRatesProviderAttribute(String id)
    {
      this.Id=id;
    }

    public String Id { get; private set; }
    public String Describtion { get; set; }
  }
}
