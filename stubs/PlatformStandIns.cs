// Stand-ins for the external meter platforms a programmed device is registered on, served by the same server under
// their own path prefixes: /bmeter (Bmeter), /meterpoint (Meterpoint), /cedalo (Cedalo), /cloudmqtt (CloudMqtt).
// Each keeps what it is sent in memory and checks the authorization it expects; accounts come from the seed's "platforms".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Velsavo.Online.Dtos;

namespace Velsavo.Stubs
{
    public class MqttAccount
    {
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("roles")] public List<CedaloClientRoleDto> Roles { get; set; }
    }

    public class MqttAcl
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("pattern")] public string Pattern { get; set; }
        [JsonProperty("read")] public bool Read { get; set; }
        [JsonProperty("write")] public bool Write { get; set; }
    }

    public partial class OnlineServer
    {
        class Platforms
        {
            [JsonProperty("bmeter")] public Account Bmeter { get; set; }
            [JsonProperty("meterpoint")] public Account Meterpoint { get; set; }
            [JsonProperty("cedalo")] public CedaloAccount Cedalo { get; set; }
            [JsonProperty("cloudmqtt")] public Account CloudMqtt { get; set; }
        }

        class Account
        {
            [JsonProperty("username")] public string Username { get; set; }
            [JsonProperty("password")] public string Password { get; set; }
            [JsonProperty("serialParamName")] public string SerialParamName { get; set; }
        }

        class CedaloAccount
        {
            [JsonProperty("token")] public string Token { get; set; }
            [JsonProperty("projects")] public List<CedaloProject> Projects { get; set; }
        }

        class CedaloProject : CedaloProjectDto
        {
            [JsonProperty("brokers")] public List<CedaloBroker> Brokers { get; set; }
        }

        class CedaloBroker : CedaloBrokerDto
        {
            [JsonProperty("roles")] public List<CedaloClientRoleDto> Roles { get; set; }
        }

        // What each platform was sent
        public List<string> BmeterMeterIds { get; } = new List<string>();
        public List<MeterpointExistingAssetDto> MeterpointAssets { get; } = new List<MeterpointExistingAssetDto>();
        public Dictionary<string, List<MqttAccount>> CedaloClients { get; } = new Dictionary<string, List<MqttAccount>>();
        public List<MqttAccount> CloudMqttUsers { get; } = new List<MqttAccount>();
        public List<MqttAcl> CloudMqttAcls { get; } = new List<MqttAcl>();

        // Path segments followed by an id
        static readonly string[] Collections = { "projects", "brokers", "user", "asset" };

        readonly HashSet<string> meterpointTokens = new HashSet<string>();

        string Platform(string method, string[] p, NameValueCollection query, string authorization, string body)
        {
            var platforms = seed.Platforms;
            string call = method + " " + string.Join("/", p.Select((s, i) => i > 0 && Collections.Contains(p[i - 1]) ? "*" : s));
            switch (call)
            {
                case "GET bmeter/register":
                    CheckBasic(authorization, platforms.Bmeter);
                    string meterId = query[platforms.Bmeter.SerialParamName] ?? throw PlatformError(400, "Missing " + platforms.Bmeter.SerialParamName);
                    if (!BmeterMeterIds.Contains(meterId))
                        BmeterMeterIds.Add(meterId);
                    return Json(new { meterId, status = "registered" });

                case "POST meterpoint/auth/token":
                    CheckBasic(authorization, platforms.Meterpoint);
                    if (JsonConvert.DeserializeObject<Dictionary<string, string>>(body)?.GetValueOrDefault("grant_type") != "client_credentials")
                        throw PlatformError(400, "unsupported_grant_type");
                    string token = Guid.NewGuid().ToString("N");
                    meterpointTokens.Add(token);
                    return Json(new MeterpointAuthTokenDto { AccessToken = token });
                case "GET meterpoint/asset":
                    CheckBearer(authorization, meterpointTokens);
                    return Json(MeterpointAssets.Where(a => a.CompanyId == query["company_id"] && (a.SerialNumber ?? "").Contains(query["text_search"] ?? ""))
                        .Take(int.Parse(query["max_items"] ?? "25")));
                case "POST meterpoint/asset":
                    CheckBearer(authorization, meterpointTokens);
                    var asset = JsonConvert.DeserializeObject<MeterpointExistingAssetDto>(body);
                    if (MeterpointAssets.Any(a => a.CompanyId == asset.CompanyId && a.SerialNumber == asset.SerialNumber))
                        throw PlatformError(409, "Asset " + asset.SerialNumber + " exists");
                    asset.AssetId = "asset-" + (MeterpointAssets.Count + 1);
                    MeterpointAssets.Add(asset);
                    return Json(asset);
                case "PUT meterpoint/asset/*":
                    CheckBearer(authorization, meterpointTokens);
                    int index = MeterpointAssets.FindIndex(a => a.AssetId == p[2]);
                    if (index < 0)
                        throw PlatformError(404, "No asset " + p[2]);
                    MeterpointAssets[index] = JsonConvert.DeserializeObject<MeterpointExistingAssetDto>(body);
                    MeterpointAssets[index].AssetId = p[2];
                    return Json(MeterpointAssets[index]);

                case "GET cedalo/projects":
                    CheckBearer(authorization, new[] { platforms.Cedalo.Token });
                    return Json(platforms.Cedalo.Projects.Select(x => Copy<CedaloProjectDto>(x)));
                case "GET cedalo/projects/*/brokers":
                    CheckBearer(authorization, new[] { platforms.Cedalo.Token });
                    return Json(CedaloProjectById(p[2]).Brokers.Select(x => Copy<CedaloBrokerDto>(x)));
                case "GET cedalo/projects/*/brokers/*/roles":
                    return Json(CedaloBrokerById(authorization, p).Roles);
                case "GET cedalo/projects/*/brokers/*/clients":
                    return Json(CedaloClientsOf(CedaloBrokerById(authorization, p)).Select(c => new CedaloClientDto { Username = c.Username, Roles = c.Roles }));
                case "DELETE cedalo/projects/*/brokers/*/clients":
                    if (CedaloClientsOf(CedaloBrokerById(authorization, p)).RemoveAll(c => c.Username == query["username"]) == 0)
                        throw PlatformError(404, "No client " + query["username"]);
                    return Json(new { deleted = query["username"] });
                case "POST cedalo/projects/*/brokers/*/clients":
                    var clients = CedaloClientsOf(CedaloBrokerById(authorization, p));
                    var client = JsonConvert.DeserializeObject<MqttAccount>(body);
                    if (clients.Any(c => c.Username == client.Username))
                        throw PlatformError(409, "Client " + client.Username + " exists");
                    clients.Add(client);
                    return Json(new { created = client.Username });

                case "GET cloudmqtt/user/*":
                    CheckBasic(authorization, platforms.CloudMqtt);
                    var user = CloudMqttUsers.FirstOrDefault(u => u.Username == p[2]) ?? throw PlatformError(404, "No user " + p[2]);
                    return Json(new { username = user.Username });
                case "DELETE cloudmqtt/user/*":
                    CheckBasic(authorization, platforms.CloudMqtt);
                    if (CloudMqttUsers.RemoveAll(u => u.Username == p[2]) == 0)
                        throw PlatformError(404, "No user " + p[2]);
                    CloudMqttAcls.RemoveAll(a => a.Username == p[2]);
                    return string.Empty;
                case "POST cloudmqtt/user":
                    CheckBasic(authorization, platforms.CloudMqtt);
                    var newUser = JsonConvert.DeserializeObject<MqttAccount>(body);
                    if (CloudMqttUsers.Any(u => u.Username == newUser.Username))
                        throw PlatformError(409, "User " + newUser.Username + " exists");
                    CloudMqttUsers.Add(newUser);
                    return string.Empty;
                case "POST cloudmqtt/acl":
                    CheckBasic(authorization, platforms.CloudMqtt);
                    var acl = JsonConvert.DeserializeObject<MqttAcl>(body);
                    if (CloudMqttUsers.All(u => u.Username != acl.Username))
                        throw PlatformError(400, "No user " + acl.Username);
                    CloudMqttAcls.Add(acl);
                    return string.Empty;
            }
            throw PlatformError(404, "No endpoint " + method + " /" + string.Join("/", p));
        }

        CedaloProject CedaloProjectById(string id)
        {
            return seed.Platforms.Cedalo.Projects.FirstOrDefault(x => x.Id == id) ?? throw PlatformError(404, "No project " + id);
        }

        CedaloBroker CedaloBrokerById(string authorization, string[] p)
        {
            CheckBearer(authorization, new[] { seed.Platforms.Cedalo.Token });
            return CedaloProjectById(p[2]).Brokers.FirstOrDefault(b => b.Id == p[4]) ?? throw PlatformError(404, "No broker " + p[4]);
        }

        List<MqttAccount> CedaloClientsOf(CedaloBroker broker)
        {
            if (!CedaloClients.ContainsKey(broker.Id))
                CedaloClients[broker.Id] = new List<MqttAccount>();
            return CedaloClients[broker.Id];
        }

        static void CheckBasic(string authorization, Account account)
        {
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(account.Username + ":" + account.Password));
            if (authorization != expected)
                throw PlatformError(401, "Unauthorized");
        }

        static void CheckBearer(string authorization, IEnumerable<string> tokens)
        {
            if (authorization?.StartsWith("Bearer ") != true || !tokens.Contains(authorization.Substring(7)))
                throw PlatformError(401, "Unauthorized");
        }

        static Reply PlatformError(int status, string message)
        {
            return new Reply(status, Json(new { message }));
        }
    }
}
