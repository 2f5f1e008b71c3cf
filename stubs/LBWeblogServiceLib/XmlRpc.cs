// Part of the stand-in for the legacy-store weblog posting service (LBWeblogServiceLib): the
// XML-RPC encoding that blog servers speak (values: string, int, boolean, double, dateTime,
// base64, struct as Dictionary<string, object>, array as object[]).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace LBWeblogServiceLib
{
    public class XmlRpcFaultException : Exception
    {
        public XmlRpcFaultException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    public static class XmlRpc
    {
        /// <summary>Sends a method call to the endpoint and returns the response value.</summary>
        public static object Call(string url, string method, params object[] args)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            byte[] body = Encoding.UTF8.GetBytes(WriteCall(method, args));
            request.ContentLength = body.Length;
            using (Stream s = request.GetRequestStream())
                s.Write(body, 0, body.Length);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return ReadResponse(reader.ReadToEnd());
        }

        public static string WriteCall(string method, object[] args)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><methodCall><methodName>");
            sb.Append(Escape(method)).Append("</methodName><params>");
            foreach (object arg in args)
            {
                sb.Append("<param>");
                WriteValue(sb, arg);
                sb.Append("</param>");
            }
            return sb.Append("</params></methodCall>").ToString();
        }

        public static string WriteResponse(object value)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><methodResponse><params><param>");
            WriteValue(sb, value);
            return sb.Append("</param></params></methodResponse>").ToString();
        }

        public static string WriteFault(int code, string message)
        {
            Dictionary<string, object> fault = new Dictionary<string, object>();
            fault["faultCode"] = code;
            fault["faultString"] = message;
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><methodResponse><fault>");
            WriteValue(sb, fault);
            return sb.Append("</fault></methodResponse>").ToString();
        }

        /// <summary>Reads a method call: its name and its parameter values.</summary>
        public static object[] ReadCall(string xml, out string method)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            method = doc.SelectSingleNode("/methodCall/methodName").InnerText.Trim();
            List<object> args = new List<object>();
            foreach (XmlNode value in doc.SelectNodes("/methodCall/params/param/value"))
                args.Add(ReadValue((XmlElement)value));
            return args.ToArray();
        }

        public static object ReadResponse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement fault = (XmlElement)doc.SelectSingleNode("/methodResponse/fault/value");
            if (fault != null)
            {
                Dictionary<string, object> f = (Dictionary<string, object>)ReadValue(fault);
                throw new XmlRpcFaultException(Convert.ToInt32(f["faultCode"]), Convert.ToString(f["faultString"]));
            }
            return ReadValue((XmlElement)doc.SelectSingleNode("/methodResponse/params/param/value"));
        }

        private static void WriteValue(StringBuilder sb, object value)
        {
            sb.Append("<value>");
            if (value is string)
                sb.Append("<string>").Append(Escape((string)value)).Append("</string>");
            else if (value is int)
                sb.Append("<int>").Append(((int)value).ToString(CultureInfo.InvariantCulture)).Append("</int>");
            else if (value is bool)
                sb.Append("<boolean>").Append((bool)value ? "1" : "0").Append("</boolean>");
            else if (value is double)
                sb.Append("<double>").Append(((double)value).ToString("R", CultureInfo.InvariantCulture)).Append("</double>");
            else if (value is DateTime)
                sb.Append("<dateTime.iso8601>").Append(((DateTime)value).ToString("yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture)).Append("</dateTime.iso8601>");
            else if (value is byte[])
                sb.Append("<base64>").Append(Convert.ToBase64String((byte[])value)).Append("</base64>");
            else if (value is IDictionary<string, object>)
            {
                sb.Append("<struct>");
                foreach (KeyValuePair<string, object> m in (IDictionary<string, object>)value)
                {
                    sb.Append("<member><name>").Append(Escape(m.Key)).Append("</name>");
                    WriteValue(sb, m.Value);
                    sb.Append("</member>");
                }
                sb.Append("</struct>");
            }
            else if (value is object[])
            {
                sb.Append("<array><data>");
                foreach (object o in (object[])value)
                    WriteValue(sb, o);
                sb.Append("</data></array>");
            }
            else
                throw new ArgumentException("Cannot send a value of type " + (value == null ? "null" : value.GetType().Name) + " over XML-RPC.");
            sb.Append("</value>");
        }

        private static object ReadValue(XmlElement value)
        {
            XmlElement typed = null;
            foreach (XmlNode n in value.ChildNodes)
            {
                if (n is XmlElement)
                {
                    typed = (XmlElement)n;
                    break;
                }
            }
            if (typed == null)
                return value.InnerText;
            switch (typed.Name)
            {
                case "string": return typed.InnerText;
                case "i4":
                case "int": return int.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
                case "boolean": return typed.InnerText.Trim() == "1";
                case "double": return double.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
                case "dateTime.iso8601": return DateTime.ParseExact(typed.InnerText.Trim(), "yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture);
                case "base64": return Convert.FromBase64String(typed.InnerText.Trim());
                case "struct":
                    Dictionary<string, object> s = new Dictionary<string, object>();
                    foreach (XmlNode member in typed.SelectNodes("member"))
                        s[member.SelectSingleNode("name").InnerText] = ReadValue((XmlElement)member.SelectSingleNode("value"));
                    return s;
                case "array":
                    List<object> a = new List<object>();
                    foreach (XmlNode v in typed.SelectNodes("data/value"))
                        a.Add(ReadValue((XmlElement)v));
                    return a.ToArray();
                default:
                    throw new FormatException("Unknown XML-RPC value type " + typed.Name + ".");
            }
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }
}
