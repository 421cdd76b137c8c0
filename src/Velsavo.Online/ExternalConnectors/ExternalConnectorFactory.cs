/*
 * Turns an ExternalConnection record into the matching connector based on its Type, reading each
 * connector's settings by name. Settings fetched with TryFindSettingValue pass null as the
 * fallback, and the connectors accept that null.
 */
using Velsavo.Online.Connections;
using Velsavo.Online.ExternalConnections;
using Velsavo.Online.Models;
using System;
using System.Linq;

namespace Velsavo.Online.ExternalConnectors
{
    public class ExternalConnectorFactory
    {
        public static AbstractExternalConnector CreateConnector(ExternalConnection externalConnection)
        {
            switch (externalConnection.Type)
            {
                case ExternalConnectionType.CloudMqtt:
                    return CreateCloudMqttConnector(externalConnection);

                case ExternalConnectionType.BMeterConnection:
                    return CreateBmeterConnector(externalConnection);

                case ExternalConnectionType.MeterPoint:
                    return CreateMeterpointConnector(externalConnection);

                case ExternalConnectionType.Cedalo:
                    return CreateCedaloMqttConnector(externalConnection);
            }
            // Any type without a case yields null, so callers must handle a missing connector.
            return null;
        }

        private static CloudMqttConnector CreateCloudMqttConnector(ExternalConnection externalConnection)
        {
            string apiKey = externalConnection.FindSettingValue("ApiKey");
            // A null ApiUrl makes CloudMqttConnector use its built-in default endpoint.
            string apiUrl = externalConnection.TryFindSettingValue("ApiUrl", null);
            return new CloudMqttConnector(apiKey, apiUrl);
        }

        private static BmeterConnector CreateBmeterConnector(ExternalConnection externalConnection)
        {
            // The meter connector needs all four settings: the API URL, the name of the serial
            // query parameter, and the Basic authorization username and password.
            string apiUrl = externalConnection.FindSettingValue("ApiUrl");
            string apiSerialParamName = externalConnection.FindSettingValue("ApiSerialParamName");
            string basicAuthUsername = externalConnection.FindSettingValue("BasicAuthUsername");
            string basicAuthPassword = externalConnection.FindSettingValue("BasicAuthPassword");
            return new BmeterConnector(apiUrl, apiSerialParamName, basicAuthUsername, basicAuthPassword);
        }

        private static MeterpointConnector CreateMeterpointConnector(ExternalConnection externalConnection)
        {
            // These are the platform's own client credentials, used only to obtain an access
            // token.
            string apiUrl = externalConnection.FindSettingValue("ApiUrl");
            string apiUsername = externalConnection.FindSettingValue("ApiUsername");
            string apiPassword = externalConnection.FindSettingValue("ApiPassword");
            return new MeterpointConnector(apiUrl, apiUsername, apiPassword);
        }

        private static CedaloMqttConnector CreateCedaloMqttConnector(ExternalConnection externalConnection)
        {
            string cedaloToken = externalConnection.FindSettingValue("ApiToken");
            string projectName = externalConnection.FindSettingValue("ProjectName");
            string brokerName = externalConnection.FindSettingValue("BrokerName");
            // Example: " ops, viewer ,,admin" becomes ["ops", "viewer", "admin"]. A null setting
            // value leaves clientRolenames null, while a value of only commas and spaces yields an
            // empty array.
            string clientRolenamesSetting = externalConnection.TryFindSettingValue("ClientRolenames", null);
            string[] clientRolenames = clientRolenamesSetting?.Split(',').
                Select(x => x.Trim()).
                Where(x => !string.IsNullOrEmpty(x)).
                ToArray();
            // ApiUrl is passed through as is, possibly null.
            string apiUrl = externalConnection.TryFindSettingValue("ApiUrl", null);
            return new CedaloMqttConnector(cedaloToken, projectName, brokerName, clientRolenames, apiUrl);
        }
    }
}
