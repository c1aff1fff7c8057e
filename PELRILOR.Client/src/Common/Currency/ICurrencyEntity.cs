/*
 * A currency as a provider gives it, by code and abbreviation, for use in rate requests.
 */
using System;

namespace PELRILOR.Client.Common.Currency
{
  public interface ICurrencyEntity
  {
    String Code { get; }
    String Abbreviation { get; }
  }
}
