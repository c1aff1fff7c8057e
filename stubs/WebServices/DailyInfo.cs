// Stand-in of the Bank of Russia's DailyInfo web service (SOAP 1.1, http://web.cbr.ru/): answers
// EnumValutes, GetCursDynamic and GetLatestDateTime from currencies.csv and rates.csv beside the
// program, with data sets shaped as the service's (ValuteData: EnumValutes, ValuteCursDynamic).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace HB.WebServices
{
    static class DailyInfo
    {
        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/", Cbr = "http://web.cbr.ru/";

        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static string Answer(string request)
        {
            var doc = new XmlDocument();
            doc.LoadXml(request);
            var body = doc.DocumentElement["Body", Soap];
            var call = body.ChildNodes.OfType<XmlElement>().First();
            Func<string, string> arg = name => call[name, Cbr].InnerText;
            object result;
            switch (call.LocalName)
            {
                case "EnumValutes":
                    result = EnumValutes(XmlConvert.ToBoolean(arg("Seld")));
                    break;
                case "GetCursDynamic":
                    result = GetCursDynamic(ToDate(arg("FromDate")), ToDate(arg("ToDate")), arg("ValutaCode"));
                    break;
                case "GetLatestDateTime":
                    result = XmlConvert.ToString(ReadRates().Keys.Max(), XmlDateTimeSerializationMode.Unspecified);
                    break;
                default:
                    throw new InvalidOperationException("DailyInfo has no method " + call.LocalName);
            }
            return Envelope(w =>
            {
                w.WriteStartElement(call.LocalName + "Response", Cbr);
                w.WriteStartElement(call.LocalName + "Result", Cbr);
                var ds = result as DataSet;
                if (ds != null)
                {
                    ds.AcceptChanges();
                    ds.WriteXmlSchema(w);
                    ds.WriteXml(w, XmlWriteMode.DiffGram);
                }
                else w.WriteString((string)result);
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        public static string Fault(string message)
        {
            return Envelope(w =>
            {
                w.WriteStartElement("soap", "Fault", Soap);
                w.WriteElementString("faultcode", "soap:Server");
                w.WriteElementString("faultstring", message);
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// The currencies of currencies.csv; they are all daily ones, so Seld (monthly) gives none.
        /// </summary>
        static DataSet EnumValutes(bool seld)
        {
            var ds = new DataSet("ValuteData");
            var table = ds.Tables.Add("EnumValutes");
            table.Columns.Add("Vcode", typeof(string));
            table.Columns.Add("Vname", typeof(string));
            table.Columns.Add("VEngname", typeof(string));
            table.Columns.Add("Vnom", typeof(decimal));
            table.Columns.Add("VnumCode", typeof(int));
            table.Columns.Add("VcharCode", typeof(string));
            if (!seld)
            {
                foreach (var c in ReadCurrencies())
                {
                    table.Rows.Add(c[0], c[4], c[5], decimal.Parse(c[3], CultureInfo.InvariantCulture), int.Parse(c[2]), c[1]);
                }
            }
            return ds;
        }

        /// <summary>
        /// One row for each day of rates.csv from fromDate to toDate (both taken as whole days)
        /// that has a rate of the currency valutaCode.
        /// </summary>
        static DataSet GetCursDynamic(DateTime fromDate, DateTime toDate, string valutaCode)
        {
            var ds = new DataSet("ValuteData");
            var table = ds.Tables.Add("ValuteCursDynamic");
            table.Columns.Add("CursDate", typeof(DateTime)).DateTimeMode = DataSetDateTime.Unspecified;
            table.Columns.Add("Vcode", typeof(string));
            table.Columns.Add("Vnom", typeof(decimal));
            table.Columns.Add("Vcurs", typeof(decimal));
            var currency = ReadCurrencies().FirstOrDefault(c => c[0] == valutaCode.Trim());
            if (currency != null)
            {
                foreach (var day in ReadRates().Where(d => d.Key >= fromDate.Date && d.Key <= toDate.Date).OrderBy(d => d.Key))
                {
                    string rate;
                    if (day.Value.TryGetValue(currency[0], out rate))
                    {
                        table.Rows.Add(day.Key, currency[0], decimal.Parse(currency[3], CultureInfo.InvariantCulture), decimal.Parse(rate, CultureInfo.InvariantCulture));
                    }
                }
            }
            return ds;
        }

        static DateTime ToDate(string text)
        {
            return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Local).Date;
        }

        /// <summary>
        /// currencies.csv: Vcode;VcharCode;VnumCode;Vnom;Vname;VEngname.
        /// </summary>
        static List<string[]> ReadCurrencies()
        {
            return ReadCsv("currencies.csv").Skip(1).ToList();
        }

        /// <summary>
        /// rates.csv: Date;Vcode1;Vcode2;... with a row for each day that has rates.
        /// </summary>
        static Dictionary<DateTime, Dictionary<string, string>> ReadRates()
        {
            var rows = ReadCsv("rates.csv").ToList();
            var rates = new Dictionary<DateTime, Dictionary<string, string>>();
            foreach (var row in rows.Skip(1))
            {
                var day = new Dictionary<string, string>();
                for (int i = 1; i < row.Length; i++)
                {
                    if (row[i].Length > 0) day[rows[0][i]] = row[i];
                }
                rates[DateTime.ParseExact(row[0], "yyyy-MM-dd", CultureInfo.InvariantCulture)] = day;
            }
            return rates;
        }

        static IEnumerable<string[]> ReadCsv(string name)
        {
            return File.ReadAllLines(Path.Combine(Folder, name), Encoding.UTF8)
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split(';'));
        }

        static string Envelope(Action<XmlWriter> writeBody)
        {
            var output = new MemoryStream();
            using (var w = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", Soap);
                w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                w.WriteStartElement("soap", "Body", Soap);
                writeBody(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return Encoding.UTF8.GetString(output.ToArray());
        }
    }
}
