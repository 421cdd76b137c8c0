/*
 * Registers a programmed device with a meter service by sending one GET whose only query parameter
 * carries the device serial. The parameter's name comes from the constructor, and requests use
 * Basic authorization with the configured username and password. ProcessAsync ignores the
 * username, password and template it receives.
 */
using Velsavo.Online.Authorizations;
using Velsavo.Online.Connections;
using Velsavo.Online.Exceptions;
using Velsavo.Online.Models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velsavo.Online.ExternalConnectors
{
    public class BmeterConnector : AbstractExternalConnector
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private string ApiSerialParamName { get; set; } = null;

        public BmeterConnector(string apiUrl, string apiSerialParamName, string basicAuthUsername, string basicAuthPassword) : base(new Uri(apiUrl), new BasicAuthorization(basicAuthUsername, basicAuthPassword))
        {
            Logger.Info("Created!");
            ApiSerialParamName = apiSerialParamName;
        }

        public override async Task ProcessAsync(string username, string password, Device programmedDevice, ConfigurationTemplate configTemplate)
        {
            Logger.Info("Processing!");

            // The serial is the manufacturer code followed directly by MbusId, e.g. "ABC" and
            // "12345678" give "ABC12345678".
            await Register(programmedDevice.ManufacturerCode + programmedDevice.MbusId);
        }

        private async Task Register(string serialNumber)
        {
            List<KeyValuePair<string, string>> queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>(ApiSerialParamName, serialNumber));
            // A GET with query parameters and no extra path.
            await Client.Get(queryParams);
        }
    }
}
