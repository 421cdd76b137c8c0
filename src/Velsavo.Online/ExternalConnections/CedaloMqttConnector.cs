/*
 * Replaces an MQTT broker client on a remote broker-management REST API, using the inherited HTTP
 * Client with bearer-token authorization. ProcessAsync resolves each step from the result of the
 * one before: it finds the project by name, then the broker inside that project, then optionally
 * the named client roles inside that broker. It then deletes any client with the same username and
 * posts a new client with the given password and roles. Every request path is built from the
 * project and broker Ids found in those lookups. Responses are JSON arrays deserialized with
 * Newtonsoft.Json, and all name matching is case-insensitive.
 */
using Velsavo.Online.Authorizations;
using Velsavo.Online.Connections;
using Velsavo.Online.Models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velsavo.Online.Dtos;

namespace Velsavo.Online.ExternalConnections
{
    public class CedaloMqttConnector : AbstractExternalConnector
    {
        /// <summary>
        /// Set once in the constructor and compared case-insensitively against the Name fields
        /// returned by the API.
        /// </summary>
        string ProjectName;
        string BrokerName;
        /// <summary>
        /// When this is null, ProcessAsync skips the role lookup entirely and creates the client
        /// without roles.
        /// </summary>
        string[] ClientRolenames;

        /// <summary>
        /// The base class receives the API root and a bearer authorization built from apiToken; a
        /// built-in default root is used when apiUrl is null.
        /// </summary>
        public CedaloMqttConnector(string apiToken, string projectName, string brokerName, string[] clientRolenames, string apiUrl = null) : base(new Uri(apiUrl ?? "https://platform.cedalo.cloud/api"), new BearerAuthorization(apiToken))
        {
            Logger.Info("Created!");

            ProjectName = projectName;
            BrokerName = brokerName;
            ClientRolenames = clientRolenames;
        }

        public override async Task ProcessAsync(string username, string password, Device programmedDevice, ConfigurationTemplate configTemplate)
        {
            Logger.Info("Processing!");

            // Both credentials are checked before any network call, so empty input fails without
            // touching the API.
            if ((string.IsNullOrEmpty(username)) || (string.IsNullOrEmpty(password)))
                throw new Exception("Missing username or password!");

            // Locate project
            CedaloProjectDto[] allProjects = await GetProjects();
            // The first project whose name matches is used, and its Id prefixes every later
            // request path; a null response array also ends in the exception below.
            CedaloProjectDto project = allProjects?.Where(p => ProjectName.Equals(p.Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (project == null)
                throw new Exception("No such Cedalo project was found; " + ProjectName);

            // Locate broker
            CedaloBrokerDto[] allBrokers = await GetBrokers(project);
            // Only the brokers of the chosen project are searched, so a broker of the same name in
            // another project is never picked.
            CedaloBrokerDto broker = allBrokers?.Where(b => BrokerName.Equals(b.Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (broker == null)
                throw new Exception("No such Cedalo broker was found; " + BrokerName);

            // Locate client roles within broker
            CedaloClientRoleDto[] clientRoles = null;
            if (ClientRolenames != null)
            {
                CedaloClientRoleDto[] allClientRoles = await GetClientRoles(project, broker);
                // Keeps each broker role whose Rolename equals one of the configured names,
                // ignoring case. For example, configured ["reader","writer"] against broker roles
                // "Reader" and "Admin" keeps only "Reader".
                clientRoles = allClientRoles?.Where(cr => (Array.Find(ClientRolenames, crn => (crn.Equals(cr.Rolename, StringComparison.InvariantCultureIgnoreCase))) != null)).ToArray();
                // Continuing the example, 1 matched versus 2 configured throws. A null role
                // response also throws, because null is never equal to the configured count. An
                // empty configured array passes with 0 == 0.
                if (clientRoles?.Length != ClientRolenames?.Length)
                    throw new Exception("One or more client roles could not be found");
            }

            // Delete existing/old client
            CedaloClientDto existingClient = await GetClient(project, broker, username);
            // A delete is followed by a create, so the call replaces the client rather than
            // updating it. If CreateClient then fails, the old client has already been removed.
            if (existingClient != null)
            {
                await DeleteClient(project, broker, existingClient);
                Logger.Info("Deleted existing/old client");
            }

            // Create client
            var newClient = new CedaloClientDto()
            {
                Username = username,
                Password = password,
                Roles = (clientRoles?.Length > 0) ? clientRoles.ToList() : null
            };
            await CreateClient(project, broker, newClient);
            Logger.Info("Created client");
        }

        private async Task<CedaloProjectDto[]> GetProjects()
        {
            Logger.Debug("Get projects");

            string jsonResponse = await Client.Get("/projects");
            return JsonConvert.DeserializeObject<CedaloProjectDto[]>(jsonResponse);
        }

        private async Task<CedaloBrokerDto[]> GetBrokers(CedaloProjectDto project)
        {
            Logger.Debug("Get brokers");

            string jsonResponse = await Client.Get("/projects/" + project.Id + "/brokers");
            return JsonConvert.DeserializeObject<CedaloBrokerDto[]>(jsonResponse);
        }

        private async Task<CedaloClientRoleDto[]> GetClientRoles(CedaloProjectDto project, CedaloBrokerDto broker)
        {
            Logger.Debug("Get client roles");

            string jsonResponse = await Client.Get("/projects/" + project.Id + "/brokers/" + broker.Id + "/roles");
            return JsonConvert.DeserializeObject<CedaloClientRoleDto[]>(jsonResponse);
        }

        private async Task<CedaloClientGroupDto[]> GetClientGroups(CedaloProjectDto project, CedaloBrokerDto broker)
        {
            Logger.Debug("Get client groups");

            string jsonResponse = await Client.Get("/projects/" + project.Id + "/brokers/" + broker.Id + "/groups");
            return JsonConvert.DeserializeObject<CedaloClientGroupDto[]>(jsonResponse);
        }

        private async Task<CedaloClientDto> GetClient(CedaloProjectDto project, CedaloBrokerDto broker, string username)
        {
            Logger.Debug("Get client: " + username + "?");

            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("offset", "0"));
            // These paging parameters are sent with the request; the whole returned list is then
            // searched locally by username.
            queryParams.Add(new KeyValuePair<string, string>("count", "-1"));

            string jsonResponse = await Client.Get("/projects/" + project.Id + "/brokers/" + broker.Id + "/clients", queryParams);
            var clients = JsonConvert.DeserializeObject<CedaloClientDto[]>(jsonResponse);
            // Returns the first client whose Username matches ignoring case, or null when there is
            // none or the body deserializes to null.
            return clients?.Where(c => username.Equals(c.Username, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        }

        private async Task DeleteClient(CedaloProjectDto project, CedaloBrokerDto broker, CedaloClientDto client)
        {
            Logger.Debug("Delete client: " + client.Username);

            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("username", client.Username));

            // The client to delete is identified by the username query parameter, not by an Id in
            // the path.
            await Client.Delete("/projects/" + project.Id + "/brokers/" + broker.Id + "/clients", queryParams);
        } 

        private async Task CreateClient(CedaloProjectDto project, CedaloBrokerDto broker, CedaloClientDto client)
        {
            Logger.Debug("Create new client: " + client.Username);

            // A dictionary fixes the exact lowercase JSON keys, whatever names or attributes the
            // client DTO's properties carry; roles are serialized as the full role objects.
            string jsonRequest = JsonConvert.SerializeObject(new Dictionary<string, object>()
            {
                { "username", client.Username },
                { "password", client.Password },
                { "roles", client.Roles }
            });
            await Client.PostAsync("/projects/" + project.Id + "/brokers/" + broker.Id + "/clients", jsonRequest);
        }

        /// <summary>
        /// Static field initializers run before any instance constructor, so the constructor can
        /// already log through this shared logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CedaloMqttConnector));
    }
}
