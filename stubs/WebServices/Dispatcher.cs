// Stand-in of the update dispatcher Dispatcher.php: takes the client's form posts
// (application/x-www-form-urlencoded) and answers with XML:
//   msg=AddProductCounterRecord&product=hb-VERSION&id=INSTANCEID
//     -> <counter product="hb-VERSION" id="INSTANCEID" count="N"/> (N: records of that product so far)
//   msg=GetVersionsInfo[&product=hb]
//     -> <versions><version product="hb" number="2.1.0.0" date="2026-11-20" url="...">text</version>...</versions>
//        from versions.xml beside the program, kept to the asked product (all when none is asked).
// Anything else gets <error>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace HB.WebServices
{
    public static class Dispatcher
    {
        /// <summary>
        /// The counter records received, each the posted fields and "agent" (the User-Agent).
        /// </summary>
        public static readonly List<Dictionary<string, string>> Counters = new List<Dictionary<string, string>>();

        public static string Answer(string form, string userAgent)
        {
            var fields = new Dictionary<string, string>();
            foreach (var pair in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                fields[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
            }
            string msg, product;
            fields.TryGetValue("msg", out msg);
            fields.TryGetValue("product", out product);
            var answer = new XmlDocument();
            switch (msg)
            {
                case "AddProductCounterRecord":
                    fields["agent"] = userAgent;
                    int count;
                    lock (Counters)
                    {
                        Counters.Add(fields);
                        count = Counters.Count(c => c["product"] == product);
                    }
                    Console.WriteLine("counter: {0} id={1} ({2})", product, fields.ContainsKey("id") ? fields["id"] : "", userAgent);
                    var counter = answer.AppendChild(answer.CreateElement("counter"));
                    foreach (var name in new[] { "product", "id" })
                    {
                        if (fields.ContainsKey(name)) ((XmlElement)counter).SetAttribute(name, fields[name]);
                    }
                    ((XmlElement)counter).SetAttribute("count", count.ToString());
                    break;
                case "GetVersionsInfo":
                    answer.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "versions.xml"));
                    foreach (var version in answer.DocumentElement.ChildNodes.OfType<XmlNode>().ToList())
                    {
                        if (!(version is XmlElement) || (product != null && ((XmlElement)version).GetAttribute("product") != product))
                        {
                            answer.DocumentElement.RemoveChild(version);
                        }
                    }
                    break;
                default:
                    answer.AppendChild(answer.CreateElement("error")).InnerText = "unknown msg " + msg;
                    break;
            }
            return answer.OuterXml;
        }

        static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
