/*
 * Provisions MQTT access for a programmed device through a hosted broker's REST API. ProcessAsync
 * requires the username and password, removes any existing broker user of that name, creates it
 * again with the new password, and then grants it a topic ACL rule derived from the device. Each
 * helper issues one call through the shared Client. That client authenticates with Basic
 * authorization, using the API key as the password and no username.
 */
using Velsavo.Online.Authorizations;
using Velsavo.Online.Connections;
using Velsavo.Online.Models;
using Newtonsoft.Json;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velsavo.Online.Exceptions;

namespace Velsavo.Online.ExternalConnections
{
    public class CloudMqttConnector : AbstractExternalConnector
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Without an explicit apiUrl, the connector uses its built-in default endpoint.
        /// </summary>
        public CloudMqttConnector(string apiKey, string apiUrl = null) : base(new Uri(apiUrl ?? "https://api.cloudmqtt.com/api"), new BasicAuthorization(null, apiKey))
        {
            Logger.Info("Created!");
        }

        public override async Task ProcessAsync(string username, string password, Device programmedDevice, ConfigurationTemplate configTemplate)
        {
            Logger.Info("Processing!");

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                throw new Exception("Missing username or password in ConfigTemplate!");

            // When the user exists, it is deleted first, so CreateUser is then called with the new
            // password against a freed name.
            if (await HasUser(username))
            {
                await DeleteUser(username);
                Logger.Info("Deleted old cloudmqtt user");
            }
            await CreateUser(username, password);
            Logger.Info("Created cloudmqtt user");

            // Example: manufacturer code "ABC" and MbusId "12345678" give the pattern
            // "ABC/W/+/12345678", where "+" is the MQTT single-level wildcard. Reads and writes
            // are both allowed.
            await CreateAclTopicRule(username, string.Format("{0}/W/+/{1}", programmedDevice.ManufacturerCode, programmedDevice.MbusId), true, true);
            Logger.Info("Created ACL topic rule");
        }

        private async Task CreateUser(string username, string password)
        {
            Logger.Debug("Create new user: " + username);

            // The body is a JSON object with only the username and password keys, posted to
            // "/user".
            string jsonRequest = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["username"] = username,
                ["password"] = password,
            });

            await Client.PostAsync("/user", jsonRequest);
        }

        /// <summary>
        /// Returns true only when the GET completes without throwing. Any exception, whatever its
        /// cause, is logged as a warning and treated as no user.
        /// </summary>
        private async Task<bool> HasUser(string username)
        {
            bool found = false;
            Logger.Debug("Has user: " + username + "?");

            try
            {
                await Client.Get("/user/" + username);
                found = true;
            }
            catch (Exception ex)
            {
                Logger.Warn("Opps... failed finding user", ex);
            }
            return found;
        }
        private async Task DeleteUser(string username)
        {
            Logger.Debug("Delete user: " + username);
            await Client.Delete("/user/" + username);
        }

        private async Task CreateAclTopicRule(string username, string pattern, bool allowReads, bool allowWrites)
        {
            Logger.Debug("Create new ACL topic rule: " + pattern);
            await CreateAclRule("topic", username, pattern, allowReads, allowWrites);
        }
        /// <summary>
        /// Builds a JSON body with type, username, pattern and the read and write flags, and posts
        /// it to "/acl"; CreateAclTopicRule fixes the type to "topic".
        /// </summary>
        private async Task CreateAclRule(string type, string username, string pattern, bool allowReads, bool allowWrites)
        {
            Logger.Debug("Create new ALC rule: " + pattern);
            string jsonRequest = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["type"] = type,
                ["username"] = username,
                ["pattern"] = pattern,
                ["read"] = allowReads,
                ["write"] = allowWrites
            });

            await Client.PostAsync("/acl", jsonRequest);
        }
    }
}
