/*
 * Creates or updates a gateway asset on a metering platform so the programmed device gets MQTT
 * credentials and a firmware key. ProcessAsync first obtains an access token with the platform's
 * own ApiUsername and ApiPassword. It then looks up an asset by the device's MbusId and either
 * rewrites that asset's credentials and keys with a PUT or posts a new asset. All calls share the
 * one Client, whose Authorization switches from Basic for the token request to Bearer for every
 * later call, so Authenticate must run before the asset methods.
 */
using Velsavo.Online.Authorizations;
using Velsavo.Online.Connections;
using Velsavo.Online.Exceptions;
using Velsavo.Online.Models;
using Velsavo.Online.Dtos;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Velsavo.Online.ExternalConnectors
{
    public class MeterpointConnector : AbstractExternalConnector
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Platform client credentials, used only for the token request; they are distinct from the
        /// username and password that ProcessAsync stores on the asset.
        /// </summary>
        public string ApiUsername { get; set; } = null;
        public string ApiPassword { get; set; } = null;

        /// <summary>
        /// Fixed values written into every new asset; COMPANY_ID is also used to filter the asset
        /// search.
        /// </summary>
        private static readonly string ASSET_TYPE = "gateway";
        private static readonly string COMPANY_ID = "velsavo";
        private static readonly string MANUFACTURER = "velsavo";
        /// <summary>
        /// Sent as the "max_items" query value "25", although only the first result is ever used.
        /// </summary>
        private const int MAX_ITEMS = 25;

        /// <summary>
        /// No authorization is set at construction; Authenticate and each asset method install
        /// their own before calling.
        /// </summary>
        public MeterpointConnector(string apiUrl, string apiUsername, string apiPassword) : base(new Uri(apiUrl))
        {
            Logger.Info("Created!");
            ApiUsername = apiUsername;
            ApiPassword = apiPassword;
        }

        public override async Task ProcessAsync(string username, string password, Device programmedDevice, ConfigurationTemplate configTemplate)
        {
            Logger.Info("Processing!");

            // Both values are required because they become the asset's MQTT credentials.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                throw new Exception("Missing username or password!");

            // Authenticate
            MeterpointAuthTokenDto authTokenDto = await Authenticate(ApiUsername, ApiPassword);
            string accessToken = authTokenDto.AccessToken;

            // Stays null when the template has no AccessPassword3 setting, and that null is still
            // passed to CreateFirmwareKey.
            string eepromPassword3 = null;
            ConfigurationTemplateSetting eepromPassword3Setting = configTemplate.FindSettingByType(ConfigurationTemplateSettingType.AccessPassword3);
            if (eepromPassword3Setting != null)
                eepromPassword3 = eepromPassword3Setting.Value;

            // Existing asset?
            MeterpointExistingAssetDto existingAsset = await GetAsset(accessToken, programmedDevice.MbusId);
            if (existingAsset != null)
            {
                // Update existing asset with new credentials and firmware key
                existingAsset.Credentials.Username = username;
                existingAsset.Credentials.Password = password;
                existingAsset.Keys = new MeterpointAssetKeyDto[] { MeterpointAssetKeyDto.CreateFirmwareKey(eepromPassword3) };

                await UpdateAsset(accessToken, existingAsset);
            }
            else
            {
                // Create a new asset
                MeterpointNewAssetDto newAsset = new MeterpointNewAssetDto
                {
                    AssetType = ASSET_TYPE,
                    CompanyId = COMPANY_ID,
                    Manufacturer = MANUFACTURER,
                    SerialNumber = programmedDevice.MbusId,
                    Credentials = new MeterpointAssetCredentialsDto
                    {
                        Type = "mqtt",
                        Username = username,
                        Password = password,
                        AllowOwnTopicFullAccess = true
                    },
                    Keys = new MeterpointAssetKeyDto[]
                    {
                    MeterpointAssetKeyDto.CreateFirmwareKey(eepromPassword3)
                    }
                };
                await CreateAsset(accessToken, newAsset);
            }
        }

        /// <summary>
        /// Authenticate towards platform - assumes valid credentials
        /// </summary>
        private async Task<MeterpointAuthTokenDto> Authenticate(string apiUsername, string apiPassword)
        {
            Logger.Info("Authenticating");

            // Auth with client credentials
            Client.Authorization = new BasicAuthorization(apiUsername, apiPassword);

            // Request body with grant_type
            string jsonRequest = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["grant_type"] = "client_credentials",
            });

            // The response is parsed as MeterpointAuthTokenDto, and ProcessAsync reads its
            // AccessToken.
            string jsonResponse = await Client.PostAsync("/auth/token", jsonRequest);
            return JsonConvert.DeserializeObject<MeterpointAuthTokenDto>(jsonResponse);
        }

        /// <summary>
        /// Fetch asset - find specific gateway asset
        /// </summary>
        private async Task<MeterpointExistingAssetDto> GetAsset(string accessToken, string serialNumber)
        {
            Logger.Info("Checking existing asset");

            // Auth towards platform with access token
            Client.Authorization = new BearerAuthorization(accessToken);

            List<KeyValuePair<string, string>> queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("text_search", serialNumber));
            queryParams.Add(new KeyValuePair<string, string>("company_id", COMPANY_ID));
            queryParams.Add(new KeyValuePair<string, string>("max_items", string.Format("{0}", MAX_ITEMS)));
            string jsonResponse = await Client.Get("/asset", queryParams);
            // The search is by text on MbusId within COMPANY_ID, and the first returned asset is
            // taken without checking that its serial matches exactly. A null or empty array yields
            // null, which makes ProcessAsync create a new asset.
            MeterpointExistingAssetDto[] foundAssets = JsonConvert.DeserializeObject<MeterpointExistingAssetDto[]>(jsonResponse);
            return (foundAssets?.Length ?? 0) > 0 ? foundAssets[0] : null;
        }

        /// <summary>
        /// Update existing asset
        /// </summary>
        private async Task UpdateAsset(string accessToken, MeterpointExistingAssetDto asset)
        {
            Logger.Info("Updating existing asset");

            // Auth towards platform with access token
            Client.Authorization = new BearerAuthorization(accessToken);

            string jsonRequest = JsonConvert.SerializeObject(asset);

            // The path is "/asset/" followed by the AssetId the search returned.
            await Client.Put("/asset/" + asset.AssetId, jsonRequest);
        }

        /// <summary>
        /// Make a new asset
        /// </summary>
        private async Task CreateAsset(string accessToken, MeterpointNewAssetDto asset)
        {
            Logger.Info("Create asset");

            // Auth towards platform with access token
            Client.Authorization = new BearerAuthorization(accessToken);

            string jsonRequest = JsonConvert.SerializeObject(asset);

            // The new asset is posted without reading the response; any failure surfaces only as
            // an exception from the client.
            await Client.PostAsync("/asset", jsonRequest);
        }
    }
}
