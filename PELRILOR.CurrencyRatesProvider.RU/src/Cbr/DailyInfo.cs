using System;
using System.Data;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace PELRILOR.CurrencyRatesProvider.Cbr
{
    /// <summary>
    /// Client of the Bank of Russia's DailyInfo web service (SOAP 1.1, document/literal).
    /// </summary>
    [WebServiceBinding(Name = "DailyInfoSoap", Namespace = "http://web.cbr.ru/")]
    public class DailyInfo : SoapHttpClientProtocol
    {
        public DailyInfo()
        {
            Url = "http://www.cbr.ru/DailyInfoWebServ/DailyInfo.asmx";
        }

        /// <summary>
        /// Table EnumValutes: Vcode, Vname, VEngname, Vnom, VnumCode, VcharCode.
        /// Seld false lists the daily currencies, true the monthly ones.
        /// </summary>
        [SoapDocumentMethod("http://web.cbr.ru/EnumValutes", RequestNamespace = "http://web.cbr.ru/", ResponseNamespace = "http://web.cbr.ru/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet EnumValutes(bool Seld)
        {
            return (DataSet)Invoke("EnumValutes", new object[] { Seld })[0];
        }

        /// <summary>
        /// Table ValuteCursDynamic: CursDate, Vcode, Vnom, Vcurs, one row for each day from
        /// FromDate to ToDate that has a rate.
        /// </summary>
        [SoapDocumentMethod("http://web.cbr.ru/GetCursDynamic", RequestNamespace = "http://web.cbr.ru/", ResponseNamespace = "http://web.cbr.ru/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet GetCursDynamic(DateTime FromDate, DateTime ToDate, string ValutaCode)
        {
            return (DataSet)Invoke("GetCursDynamic", new object[] { FromDate, ToDate, ValutaCode })[0];
        }

        [SoapDocumentMethod("http://web.cbr.ru/GetLatestDateTime", RequestNamespace = "http://web.cbr.ru/", ResponseNamespace = "http://web.cbr.ru/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DateTime GetLatestDateTime()
        {
            return (DateTime)Invoke("GetLatestDateTime", new object[0])[0];
        }
    }
}
