// Stand-in for the Velsavo Online service: a small in-memory HTTP server on 127.0.0.1 serving the endpoints the
// VelsavoOnlineClient calls under /api, seeded from online-seed.json ("{server}" in it becomes this server's address).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Velsavo.Online.Dtos;
using Velsavo.Online.Models;

namespace Velsavo.Stubs
{
    public partial class OnlineServer
    {
        class SeedUser : UserLoginInfoDto
        {
            [JsonProperty("password")] public string Password { get; set; }
        }

        class Seed
        {
            [JsonProperty("serialNumberPrefix")] public string SerialNumberPrefix { get; set; }
            [JsonProperty("firstSerialNumber")] public long FirstSerialNumber { get; set; }
            [JsonProperty("users")] public List<SeedUser> Users { get; set; }
            [JsonProperty("purchaseOrders")] public List<PurchaseOrderDetailsDto> PurchaseOrders { get; set; }
            [JsonProperty("articles")] public List<ArticleDto> Articles { get; set; }
            [JsonProperty("firmwares")] public List<FirmwareDetailsDto> Firmwares { get; set; }
            [JsonProperty("miotyblueprints")] public List<MiotyBlueprintDto> MiotyBlueprints { get; set; }
            [JsonProperty("printers")] public List<PrinterDto> Printers { get; set; }
            [JsonProperty("downloads")] public Dictionary<string, string> Downloads { get; set; }
            [JsonProperty("platforms")] public Platforms Platforms { get; set; }
        }

        // An answer other than 200: status and body
        class Reply : Exception
        {
            public int Status { get; }
            public string Body { get; }
            public Reply(int status, string body) : base(body) { Status = status; Body = body; }
        }

        public static string DefaultSeedPath => Path.Combine(AppContext.BaseDirectory, "online-seed.json");

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;
        public Uri ApiUri => new Uri(BaseUrl + "/api/");

        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        readonly Seed seed;
        readonly Dictionary<string, SeedUser> tokens = new Dictionary<string, SeedUser>();
        readonly List<DeviceDto> devices = new List<DeviceDto>();
        readonly List<DeviceDto> history = new List<DeviceDto>();

        /// <param name="port">port on 127.0.0.1; 0 picks a free one</param>
        public OnlineServer(int port, string seedPath)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath).Replace("{server}", BaseUrl));
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public OnlineServer Start()
        {
            listener.Start();
            Task.Run(Serve);
            return this;
        }

        public void Stop()
        {
            listener.Close();
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            string body;
            try
            {
                string requestBody = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (sync)
                    body = Route(request.HttpMethod, request.Url.AbsolutePath, request.QueryString, request.Headers["Authorization"], requestBody);
            }
            catch (Reply reply) { status = reply.Status; body = reply.Body; }
            catch (Exception x) { status = 400; body = Error("BadRequest", x.Message).Body; }

            byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
            context.Response.StatusCode = status;
            context.Response.ContentType = body?.StartsWith("{") == true || body?.StartsWith("[") == true ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        string Route(string method, string path, NameValueCollection query, string authorization, string body)
        {
            string[] parts = path.Trim('/').Split('/');
            switch (parts[0])
            {
                case "api":
                    return Online(method, parts.Skip(1).ToArray(), query, authorization, body);
                default:
                    return Platform(method, parts, query, authorization, body);
            }
        }

        // Velsavo Online API

        string Online(string method, string[] p, NameValueCollection query, string authorization, string body)
        {
            string call = method + " " + string.Join("/", p.Select((s, i) => i == 0 || Words.Contains(s) ? s : "*"));
            if (call == "POST tokenauth")
                return Login(JsonConvert.DeserializeObject<TokenAuthAuthenticateDto>(body));

            SeedUser user = null;
            if (authorization?.StartsWith("Bearer ") != true || !tokens.TryGetValue(authorization.Substring(7), out user))
                throw Error("Unauthorized", "The access token is missing or not valid.", 401);

            switch (call)
            {
                case "GET logininformation":
                    return Json(new LoginInformationGetResponseDto { User = Copy<UserLoginInfoDto>(user) });
                case "GET purchaseorders":
                    return Json(new PurchaseOrdersListResponseDto { PurchaseOrders = seed.PurchaseOrders.Select(o => Copy<PurchaseOrderListItemDto>(o, i => i.SupplierId = o.Supplier?.Id)).ToList() });
                case "GET purchaseorders/*":
                    var order = Copy<PurchaseOrderDetailsDto>(Find(seed.PurchaseOrders, p[1], "purchase order"));
                    order.OrderLines.ForEach(l => l.Devices = devices.Where(d => d.PurchaseOrderLineId == l.Id).Select(d => Copy<PurchaseOrderLineDeviceDto>(d)).ToList());
                    return Json(new PurchaseOrderDetailsResponseDto { PurchaseOrder = order });
                case "GET articles":
                    return Json(new ArticlesListResponseDto { Articles = seed.Articles.Select(a => Copy<ArticleListItemDto>(a, i =>
                    {
                        i.ConfigurationTemplateId = a.ConfigurationTemplate?.Id;
                        i.UserCredentialsId = a.UserCredentials?.Id;
                        i.ArticleCertificateId = a.ArticleCertificate?.Id;
                        i.AddressTemplateId = a.AddressTemplate?.Id;
                        i.MiotyBlueprintId = a.MiotyBlueprint?.Id;
                    })).ToList() });
                case "GET articles/*":
                    return Json(new ArticleDetailsResponseDto { Article = Find(seed.Articles, p[1], "article") });
                case "GET firmwares":
                    return Json(new FirmwaresListResponseDto { Firmwares = seed.Firmwares.Select(f => Copy<FirmwareListItemDto>(f)).ToList() });
                case "GET firmwares/*":
                    return Json(new FirmwaresDetailsResponseDto { Firmware = Find(seed.Firmwares, p[1], "firmware") });
                case "GET miotyblueprints":
                    return Json(new MiotyBlueprintsListResponseDto { MiotyBlueprints = seed.MiotyBlueprints.Select(b => Copy<MiotyBlueprintListItemDto>(b)).ToList() });
                case "GET miotyblueprints/*":
                    return Json(new MiotyBlueprintDetailsResponseDto { MiotyBlueprint = Find(seed.MiotyBlueprints, p[1], "mioty blueprint") });
                case "GET articlecertificates/*/download":
                case "GET firmwares/*/download":
                case "GET miotyblueprints/*/download":
                    if (seed.Downloads.TryGetValue(p[0] + "/" + p[1], out string data))
                        return data;
                    throw Error("NotFound", "There is no " + p[0] + " file '" + p[1] + "'.", 404);
                case "GET printers":
                    return Json(new PrintersGetResponseDto { Printers = seed.Printers });
                case "POST devicelabels":
                    var deviceLabel = JsonConvert.DeserializeObject<LabelsPostDeviceLabelDto>(body);
                    return Json(new LabelsPostDeviceLabelsResponseDto { Labels = new[] { DeviceLabel(deviceLabel.PrinterId, deviceLabel.SerialNumber) } });
                case "POST packagelabels":
                    var packageLabel = JsonConvert.DeserializeObject<LabelsPostPackageLabelDto>(body);
                    return Json(new LabelsPostPackageLabelsResponseDto { Labels = new[] { PackageLabel(packageLabel.PrinterId, packageLabel.SerialNumbers) } });
                case "GET devices/by-serialnumber/*":
                    return Json(new DeviceDetailsResponseDto { Device = DeviceBySerialNumber(p[2]) });
                case "GET devices/*":
                    return Json(new DeviceDetailsResponseDto { Device = Find(devices, p[1], "device") });
                case "GET devices/*/history":
                    DeviceBySerialNumber(p[1]);
                    return Json(new DevicesListResponseDto { Devices = history.Where(d => d.SerialNumber == p[1]).ToList() });
                case "POST devices/search":
                    var serialNumbers = JsonConvert.DeserializeObject<string[]>(body) ?? new string[0];
                    return Json(new DevicesListResponseDto { Devices = devices.Where(d => serialNumbers.Contains(d.SerialNumber)).ToList() });
                case "POST devices/provision":
                case "POST devices/manualprovision":
                    return Json(new DevicesSubmitResponseDto { Device = Provision(JsonConvert.DeserializeObject<DeviceManualProvisionDto>(body), user) });
                case "POST devices":
                    return Json(new DevicesSubmitResponseDto { Device = Submit(JsonConvert.DeserializeObject<DeviceDto>(body)) });
                case "GET serialnumber":
                    return Json(new SerialNumberResponseDto { SerialNumber = SerialNumberByAddress(query) });
            }
            throw Error("NotFound", "No endpoint " + method + " /api/" + string.Join("/", p), 404);
        }

        static readonly string[] Words = { "download", "history", "search", "provision", "manualprovision", "by-serialnumber" };

        string Login(TokenAuthAuthenticateDto login)
        {
            var user = seed.Users.FirstOrDefault(u => (string.Equals(u.Username, login?.UserNameOrEmailAddress, StringComparison.OrdinalIgnoreCase)
                || string.Equals(u.EmailAddress, login?.UserNameOrEmailAddress, StringComparison.OrdinalIgnoreCase)) && u.Password == login.Password);
            if (user == null)
                throw Error("InvalidCredentials", "Invalid user name or password.", 401);

            string token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return Json(new TokenAuthResponseDto { AccessToken = token, ExpireInSeconds = 86400, UserId = user.Id });
        }

        DeviceDto Provision(DeviceManualProvisionDto provision, SeedUser user)
        {
            var article = Find(seed.Articles, provision.ArticleId?.ToString(), "article");
            var addressTypes = article.AddressTemplate?.AddressTypes ?? new List<AddressTemplateAddressTypeDto>();
            var proposed = provision.ProposedAddresses ?? new DeviceProposedAddressDto[0];
            var outside = proposed.FirstOrDefault(a => addressTypes.All(t => t.Type != a.AddressType));
            if (outside != null)
                throw Error("AddressTypeNotInTemplate", "Address type " + outside.AddressType + " is not in the address template of article " + article.ArticleNumber + ".");

            long lastSerial = devices.Select(d => long.Parse(d.SerialNumber.Substring(seed.SerialNumberPrefix.Length))).DefaultIfEmpty(seed.FirstSerialNumber - 1).Max();
            var device = new DeviceDto
            {
                Id = devices.Count + 1,
                Status = (int)DeviceStatus.Provisioned,
                CreationDate = DateTime.UtcNow.ToString("o"),
                SerialNumber = seed.SerialNumberPrefix + (lastSerial + 1),
                ArticleId = article.Id,
                ArticleNumber = article.ArticleNumber,
                ManufacturerCode = article.ManufacturerCode,
                DeviceType = article.DeviceType,
                Version = article.ToMbusVersion,
                SupplierId = provision.SupplierId ?? user.Supplier?.Id,
                PurchaseOrderId = provision.PurchaseOrderId,
                PurchaseOrderLineId = provision.PurchaseOrderLineId,
                OperatorName = provision.OperatorName,
                AllocatedAddresses = addressTypes.Select(t => Allocate(t, proposed.FirstOrDefault(a => a.AddressType == t.Type)?.Value)).ToArray(),
            };
            devices.Add(device);
            history.Add(Copy<DeviceDto>(device));
            return device;
        }

        // Lowest free address of the template's type, or the proposed one if it fits the mask and is free.
        // The mask's 'x' places hold the number (decimal for an M-Bus id, hex otherwise).
        AllocatedAddressDto Allocate(AddressTemplateAddressTypeDto type, string proposedValue)
        {
            int places = type.Mask.Count(c => c == 'x');
            int radix = type.Type == (int)AddressType.MbusId ? 10 : 16;
            var taken = devices.SelectMany(d => d.AllocatedAddresses).Where(a => a.AddressType == type.Type && a.AddressTypeMask == type.Mask).ToList();
            long number;
            if (proposedValue == null)
            {
                number = 1;
                while (taken.Any(a => a.NumericValue == number))
                    number++;
            }
            else
            {
                bool fits = proposedValue.Length == type.Mask.Length
                    && type.Mask.Zip(proposedValue, (m, v) => m == 'x' ? Uri.IsHexDigit(v) && (radix == 16 || char.IsDigit(v)) : char.ToUpperInvariant(m) == char.ToUpperInvariant(v)).All(ok => ok);
                if (!fits)
                    throw Error("InvalidAddress", "'" + proposedValue + "' does not fit the " + type.Name + " mask " + type.Mask + ".");
                number = Convert.ToInt64(new string(type.Mask.Zip(proposedValue, (m, v) => m == 'x' ? v : ' ').Where(c => c != ' ').ToArray()), radix);
                if (taken.Any(a => a.NumericValue == number))
                    throw Error("AddressInUse", type.Name + " " + proposedValue + " is already allocated.", 409);
            }

            string digits = (radix == 10 ? number.ToString() : number.ToString("X")).PadLeft(places, '0');
            if (digits.Length > places)
                throw Error("AddressRangeExhausted", "No " + type.Name + " left in " + type.Mask + ".", 409);
            int next = 0;
            return new AllocatedAddressDto
            {
                Status = (int)(proposedValue == null ? AllocatedAddressStatus.Allocated : AllocatedAddressStatus.Proposed),
                AddressType = type.Type,
                AddressTypeName = type.Name,
                AddressTypeMask = type.Mask,
                Value = new string(type.Mask.Select(m => m == 'x' ? digits[next++] : m).ToArray()),
                NumericValue = number,
            };
        }

        // The service owns identity, article and addresses; the rest is what the production line reports.
        DeviceDto Submit(DeviceDto submitted)
        {
            var stored = devices.FirstOrDefault(d => d.Id == submitted.Id) ?? DeviceBySerialNumber(submitted.SerialNumber);
            submitted.Id = stored.Id;
            submitted.SerialNumber = stored.SerialNumber;
            submitted.CreationDate = stored.CreationDate;
            submitted.ArticleId = stored.ArticleId;
            submitted.ArticleNumber = stored.ArticleNumber;
            submitted.AllocatedAddresses = stored.AllocatedAddresses;
            devices[devices.IndexOf(stored)] = submitted;
            history.Add(Copy<DeviceDto>(submitted));
            return submitted;
        }

        DeviceDto DeviceBySerialNumber(string serialNumber)
        {
            return devices.FirstOrDefault(d => d.SerialNumber == serialNumber)
                ?? throw Error("DeviceNotFound", "There is no device with serial number '" + serialNumber + "'.", 404);
        }

        string SerialNumberByAddress(NameValueCollection query)
        {
            int articleId = int.Parse(query["articleId"] ?? "0");
            var (type, address) = query["mbusId"] != null ? (AddressType.MbusId, query["mbusId"])
                : query["miotyId"] != null ? (AddressType.MiotyId, query["miotyId"]) : (AddressType.MacAddress, query["macAddress"]);
            var device = devices.FirstOrDefault(d => d.ArticleId == articleId
                && (query["mbusVersion"] == null || d.Version?.ToString() == query["mbusVersion"])
                && d.AllocatedAddresses.Any(a => a.AddressType == (int)type && string.Equals(a.Value, address, StringComparison.OrdinalIgnoreCase)));
            return device?.SerialNumber
                ?? throw Error("DeviceNotFound", "No device of article " + articleId + " has " + type + " '" + address + "'.", 404);
        }

        LabelDto DeviceLabel(int? printerId, string serialNumber)
        {
            var printer = Find(seed.Printers, printerId?.ToString(), "printer");
            var device = DeviceBySerialNumber(serialNumber);
            var lines = new[] { device.SerialNumber, device.ArticleNumber }.Concat(device.AllocatedAddresses.Select(a => a.AddressTypeName + " " + a.Value));
            return Label(printer, lines);
        }

        LabelDto PackageLabel(int? printerId, string[] serialNumbers)
        {
            var printer = Find(seed.Printers, printerId?.ToString(), "printer");
            var packed = (serialNumbers ?? new string[0]).Select(DeviceBySerialNumber).ToList();
            var lines = packed.GroupBy(d => d.ArticleNumber).Select(g => g.Key + " x " + g.Count()).Concat(packed.Select(d => d.SerialNumber));
            return Label(printer, lines);
        }

        // A ZPL label: one text field per line
        static LabelDto Label(PrinterDto printer, IEnumerable<string> lines)
        {
            int y = 0;
            return new LabelDto { Body = "^XA^FX " + printer.Name + string.Concat(lines.Select(l => "^FO20," + (y += 30) + "^A0N,25,25^FD" + l + "^FS")) + "^XZ" };
        }

        // Helpers

        static T Find<T>(IEnumerable<T> items, string id, string what) where T : CommonIdentifiableObjectDto
        {
            return items.FirstOrDefault(i => i.Id.ToString() == id)
                ?? throw Error("NotFound", "There is no " + what + " with id " + id + ".", 404);
        }

        static T Copy<T>(object source, Action<T> change = null)
        {
            var copy = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
            change?.Invoke(copy);
            return copy;
        }

        static string Json(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        static Reply Error(string code, string message, int status = 400)
        {
            return new Reply(status, Json(new ErrorResponseDto { Error = new ErrorDto { Code = code, Message = message } }));
        }
    }
}
