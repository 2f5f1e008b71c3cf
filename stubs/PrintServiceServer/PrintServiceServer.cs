// Stand-in for the online photo printing services the photo program orders prints from: a local HTTP
// server on 127.0.0.1 that serves the provider list (GET <BaseUrl>serviceproviders.xml) naming the
// providers it hosts, and speaks the ISF print protocol 0.91 for each of them (POST <BaseUrl>isf/<id>,
// header Request-Type: update, registrate, startsession, upload, closesession; reply status 600 is
// success). It describes each provider's prints and prices, registers customers, prices the order it
// is sent, takes the uploaded images and submits or aborts the order when the session is closed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using LocalHttpServer;
using System.Text;
using System.Xml.Linq;

namespace PrintServiceServer
{
    /// <summary>One kind of print a provider sells: size and paper quality, with the price of a copy.</summary>
    public class PrintPrice
    {
        public string SizeId, SizeName, QualityId, QualityName;
        public decimal Price;
    }

    /// <summary>One ordered image of a session: the file id, copies, size, quality and the bytes uploaded.</summary>
    public class OrderedFile
    {
        public string FileId, SizeId, QualityId;
        public int Copies;
        public byte[] Data;
    }

    public class PrintSession
    {
        public string SessionId, UserId, OrderId;
        public decimal Sum;
        public List<OrderedFile> Files = new List<OrderedFile>();
        public bool Closed, Aborted;
    }

    public class PrintProvider
    {
        public string InternalId, ServiceId, Name, Country, Version = "1.0", Currency = "EUR";
        public List<PrintPrice> Prices = new List<PrintPrice>();
        /// <summary>Customer fields the provider needs at registration.</summary>
        public string[] CustomerFields = { "name", "email" };
        /// <summary>Registered customers: user id to the customer information sent.</summary>
        public Dictionary<string, XElement> Customers = new Dictionary<string, XElement>();
        public List<PrintSession> Sessions = new List<PrintSession>();

        public void AddPrice(string sizeId, string sizeName, string qualityId, string qualityName, decimal price)
        {
            Prices.Add(new PrintPrice { SizeId = sizeId, SizeName = sizeName, QualityId = qualityId, QualityName = qualityName, Price = price });
        }
    }

    public sealed class PrintServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<PrintProvider> _providers = new List<PrintProvider>();
        private int _nextId = 1;

        public PrintServer()
        {
            BaseUrl = LocalHttp.Start(_listener, "", Serve);
        }

        public string BaseUrl { get; private set; }

        /// <summary>Address of the provider list, for the program's list URL override.</summary>
        public string ListUrl { get { return BaseUrl + "serviceproviders.xml"; } }

        public PrintProvider AddProvider(string internalId, string serviceId, string name, string country)
        {
            PrintProvider provider = new PrintProvider { InternalId = internalId, ServiceId = serviceId, Name = name, Country = country };
            lock (this) _providers.Add(provider);
            return provider;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            int status = 200;
            string reply;
            try
            {
                lock (this) reply = Handle(context.Request, ref status);
            }
            catch (Exception e)
            {
                status = 500;
                reply = Response(699, e.Message);
            }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string Handle(HttpListenerRequest request, ref int status)
        {
            string path = request.Url.AbsolutePath.TrimStart('/');
            if (request.HttpMethod == "GET" && path == "serviceproviders.xml")
                return ProviderList();

            PrintProvider provider = _providers.FirstOrDefault(p => path == "isf/" + p.ServiceId);
            if (request.HttpMethod != "POST" || provider == null)
            {
                status = 404;
                return Response(601, "Unknown service");
            }
            if (request.Headers["Service-Id"] != provider.ServiceId)
                return Response(601, "Wrong Service-Id");

            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            switch (request.Headers["Request-Type"])
            {
                case "update": return Describe(provider);
                case "registrate": return Registrate(provider, XDocument.Parse(Encoding.UTF8.GetString(body)));
                case "startsession": return StartSession(provider, request.Headers["User-Id"], XDocument.Parse(Encoding.UTF8.GetString(body)));
                case "upload": return Upload(provider, request.Headers["Session-Id"], request.Headers["File-Id"], body, ref status);
                case "closesession": return CloseSession(provider, request.Headers["Session-Id"], request.Headers["Abort"] == "true");
            }
            return Response(601, "Unknown request type");
        }

        private string ProviderList()
        {
            XElement list = new XElement("service_provider_list",
                _providers.Select(p => new XElement("service_provider", new XAttribute("id", p.InternalId), new XAttribute("service_id", p.ServiceId),
                    new XAttribute("passwd", "0"), new XAttribute("url", BaseUrl + "isf/" + p.ServiceId), p.Name)));
            XElement countries = new XElement("country_list",
                _providers.GroupBy(p => p.Country).Select(g => new XElement("country", new XAttribute("local_name", g.Key),
                    new XAttribute("english_name", g.Key), new XAttribute("locale_code", "9"),
                    g.Select(p => new XElement("provider", new XAttribute("id", p.InternalId))))));
            return new XElement("pc_online_printing", list, countries).ToString();
        }

        /// <summary>The service description: currency, prints and prices, the customer fields and payment.</summary>
        private string Describe(PrintProvider provider)
        {
            XElement locale = new XElement("default_locale",
                new XElement("provider", new XElement("currency_symbol", provider.Currency)),
                new XElement("image_options",
                    new XElement("size_list", provider.Prices.GroupBy(p => p.SizeId).Select(g => new XElement("size", new XAttribute("id_sp", g.Key), g.First().SizeName))),
                    new XElement("quality_list", provider.Prices.GroupBy(p => p.QualityId).Select(g => new XElement("quality", new XAttribute("id_sp", g.Key), g.First().QualityName))),
                    new XElement("price_list", provider.Prices.Select(p => new XElement("item", new XAttribute("price", p.Price.ToString(CultureInfo.InvariantCulture)),
                        new XElement("size", new XAttribute("id_sp", p.SizeId)), new XElement("quality", new XAttribute("id_sp", p.QualityId)))))),
                new XElement("customer_information", provider.CustomerFields.Select(f => new XElement(f, new XAttribute("mandatory", "1")))),
                new XElement("delivery_information"),
                new XElement("payment", new XElement("invoice", new XAttribute("id", "1"), new XAttribute("supported", "1"))));
            return new XElement("response", new XAttribute("status", "600"),
                new XElement("configure_file", new XAttribute("version", provider.Version), locale)).ToString();
        }

        private string Registrate(PrintProvider provider, XDocument request)
        {
            XElement customer = request.Root.Element("customer_information") ?? new XElement("customer_information");
            foreach (string field in provider.CustomerFields)
            {
                XElement value = customer.Descendants(field).FirstOrDefault();
                if (value == null || value.Value.Trim() == "")
                    return Response(602, "Customer information is missing " + field);
            }
            string userId = (_nextId++).ToString(CultureInfo.InvariantCulture);
            provider.Customers[userId] = customer;
            return new XElement("response", new XAttribute("status", "600"), new XElement("user_id", new XAttribute("id", userId))).ToString();
        }

        private string StartSession(PrintProvider provider, string userId, XDocument request)
        {
            if (userId == null || !provider.Customers.ContainsKey(userId))
                return Response(603, "Unknown customer");
            XElement order = request.Root.Element("order");
            if (order == null || order.Element("payment") == null || !order.Element("payment").HasElements)
                return Response(604, "No payment method chosen");

            PrintSession session = new PrintSession { SessionId = "S" + _nextId++, UserId = userId, OrderId = "O" + _nextId++ };
            foreach (XElement image in order.Descendants("image"))
            {
                OrderedFile file = new OrderedFile
                {
                    FileId = (string)image.Attribute("file"),
                    SizeId = (string)image.Attribute("size"),
                    QualityId = (string)image.Attribute("quality"),
                    Copies = int.Parse((string)image.Attribute("copies"), CultureInfo.InvariantCulture)
                };
                PrintPrice price = provider.Prices.FirstOrDefault(p => p.SizeId == file.SizeId && p.QualityId == file.QualityId);
                if (price == null || file.Copies < 1)
                    return Response(604, "No such print for " + file.FileId);
                session.Sum += price.Price * file.Copies;
                session.Files.Add(file);
            }
            if (session.Files.Count == 0)
                return Response(604, "The order has no images");
            provider.Sessions.Add(session);
            return new XElement("response", new XAttribute("status", "600"),
                new XElement("session_id", new XAttribute("id", session.SessionId)),
                new XElement("receipt", new XAttribute("order", session.OrderId), new XAttribute("sum", session.Sum.ToString(CultureInfo.InvariantCulture)),
                    new XElement("message", "Order " + session.OrderId + ": " + session.Files.Sum(f => f.Copies) + " prints"))).ToString();
        }

        private string Upload(PrintProvider provider, string sessionId, string fileId, byte[] data, ref int status)
        {
            PrintSession session = provider.Sessions.FirstOrDefault(s => s.SessionId == sessionId && !s.Closed);
            OrderedFile file = session == null ? null : session.Files.FirstOrDefault(f => f.FileId == fileId);
            status = 400;
            if (file == null)
                return Response(605, "File " + fileId + " is not in an open order");
            // Prints are made from JPEG images only (they start with the SOI marker FF D8).
            if (data.Length < 2 || data[0] != 0xFF || data[1] != 0xD8)
                return Response(605, "File " + fileId + " is not a JPEG image");
            file.Data = data;
            status = 200;
            return Response(600, "Received " + fileId);
        }

        private string CloseSession(PrintProvider provider, string sessionId, bool abort)
        {
            PrintSession session = provider.Sessions.FirstOrDefault(s => s.SessionId == sessionId && !s.Closed);
            if (session == null)
                return Response(606, "Unknown session");
            if (!abort && session.Files.Any(f => f.Data == null))
                return Response(606, "Images of order " + session.OrderId + " are missing");
            session.Closed = true;
            session.Aborted = abort;
            return Response(600, abort ? "Order " + session.OrderId + " cancelled" : "Order " + session.OrderId + " accepted");
        }

        private static string Response(int status, string message)
        {
            return new XElement("response", new XAttribute("status", status.ToString(CultureInfo.InvariantCulture)), new XElement("message", message)).ToString();
        }
    }
}
