using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using PELRILOR.Client.Common.Currency;

namespace PELRILOR.Client.Common
{
  /// <summary>
  /// The currency rates providers (plug-ins) that lie beside the program: the types of its *.dll
  /// files that have CurrencyRatesProviderAttribute and implement ICurrencyRatesProvider.
  /// MainWindow creates the one that the settings name, Options offers them all.
  /// </summary>
  internal static class CurrencyRatesProviders
  {
    public static Dictionary<Type,CurrencyRatesProviderAttribute> Find()
    {
      Dictionary<Type,CurrencyRatesProviderAttribute> ret=new Dictionary<Type,CurrencyRatesProviderAttribute>();
      foreach(String file in Directory.GetFiles(Path.GetDirectoryName(typeof(CurrencyRatesProviders).Assembly.Location),"*.dll"))
      {
        Type[] types;
        try
        {
          types=Assembly.LoadFrom(file).GetTypes();
        }
        catch(Exception)
        {
          // Not an assembly, or one whose types cannot be loaded here: no provider.
          continue;
        }
        foreach(Type type in types)
        {
          CurrencyRatesProviderAttribute attr=(CurrencyRatesProviderAttribute)Attribute.GetCustomAttribute(type,typeof(CurrencyRatesProviderAttribute));
          if(attr!=null&&typeof(ICurrencyRatesProvider).IsAssignableFrom(type)) ret.Add(type,attr);
        }
      }
      return ret;
    }
  }
}
