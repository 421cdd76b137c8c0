/*
 * Runs each external connector against a local OnlineServer started from the default seed data and
 * checks what the server recorded. Programmed signs in, fetches the article, provisions a device
 * on it and builds the connector from the article's external connection settings, so the connector
 * kind comes from seed data rather than from the test. Calling ProcessAsync twice with different
 * passwords shows that a connector updates or replaces its remote entry instead of adding a second
 * one. Refused inputs must leave every recorded collection empty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Velsavo.Online.Dtos;
using Velsavo.Online;
using Velsavo.Online.Connections;
using Velsavo.Online.ExternalConnectors;
using Velsavo.Online.Models;
using Velsavo.Stubs;
using Xunit;

namespace Velsavo.Tests
{
    public class ExternalConnectorsTests : IDisposable
    {
        /// <summary>
        /// Article ids present in the server's seed data, one for each connector kind.
        /// </summary>
        const int BmeterArticle = 11, MeterpointArticle = 12, CedaloArticle = 13, CloudMqttArticle = 14;

        /// <summary>
        /// Started in a field initializer; xUnit builds one instance per test, so each test gets
        /// its own server, stopped again in Dispose.
        /// </summary>
        readonly OnlineServer server = new OnlineServer(0, OnlineServer.DefaultSeedPath).Start();
        VelsavoOnlineClient client;

        public void Dispose()
        {
            server.Stop();
        }

        // A device provisioned on the article, and the article's connector as the production line makes it
        async Task<(Article, Device, AbstractExternalConnector)> Programmed(int articleId)
        {
            client = new VelsavoOnlineClient(server.ApiUri);
            await client.Authenticate("operator", "line-1-secret");
            var article = await client.GetArticle(articleId);
            var device = await client.ProvisionDevice(new DeviceProvision { ArticleId = articleId });
            // The connector type is decided by the factory from the article's external connection.
            return (article, device, ExternalConnectorFactory.CreateConnector(article.UserCredentials.ExternalConnection));
        }

        [Fact]
        public async Task BmeterRegistersTheMeterId()
        {
            var (article, device, connector) = await Programmed(BmeterArticle);

            // This connector is called with null credentials; the meter id it registers is the
            // device's MbusId with the VLS prefix.
            await connector.ProcessAsync(null, null, device, article.ConfigurationTemplate);

            Assert.IsType<BmeterConnector>(connector);
            Assert.Equal("VLS" + device.MbusId, Assert.Single(server.BmeterMeterIds));
        }

        [Fact]
        public async Task MeterpointCreatesTheAssetThenUpdatesIt()
        {
            var (article, device, connector) = await Programmed(MeterpointArticle);

            await connector.ProcessAsync("gw-" + device.MbusId, "first", device, article.ConfigurationTemplate);
            var created = Assert.Single(server.MeterpointAssets);
            Assert.Equal(("gateway", "velsavo", device.MbusId, "first"), (created.AssetType, created.CompanyId, created.SerialNumber, created.Credentials.Password));

            // A second call with a new password must update the same asset (same AssetId, still
            // only one asset) and set the MQTT credentials and the firmware key.
            await connector.ProcessAsync("gw-" + device.MbusId, "second", device, article.ConfigurationTemplate);
            var updated = Assert.Single(server.MeterpointAssets);
            Assert.Equal(created.AssetId, updated.AssetId);
            Assert.Equal(("mqtt", "gw-" + device.MbusId, "second", true), (updated.Credentials.Type, updated.Credentials.Username, updated.Credentials.Password, updated.Credentials.AllowOwnTopicFullAccess));
            var key = Assert.Single(updated.Keys);
            Assert.Equal(("firmware", "6D70-fw-key-0042"), (key.Type, key.Value));
        }

        [Fact]
        public async Task CedaloReplacesTheClientWithItsRoles()
        {
            var (article, device, connector) = await Programmed(CedaloArticle);

            await connector.ProcessAsync("gw+" + device.MbusId, "first", device, article.ConfigurationTemplate);
            await connector.ProcessAsync("gw+" + device.MbusId, "second", device, article.ConfigurationTemplate);

            // Clients are recorded under the broker key from the seed data; a single entry after
            // two calls shows the first client was replaced, keeping the latest password and both
            // roles.
            var client = Assert.Single(server.CedaloClients["brk-3"]);
            Assert.Equal(("gw+" + device.MbusId, "second"), (client.Username, client.Password));
            Assert.Equal(new[] { "meter", "telemetry" }, client.Roles.Select(r => r.Rolename));
            Assert.Equal(("VLS/W/#", 5), (client.Roles[0].Acls[0].Topic, client.Roles[0].Acls[0].Priority));
            // The DTO must serialise its password under the lower-case JSON name.
            Assert.Contains("\"password\":\"second\"", JsonConvert.SerializeObject(new CedaloClientDto { Password = "second" }));
        }

        [Fact]
        public async Task CedaloRefusesAnUnknownProject()
        {
            var (article, device, _) = await Programmed(CedaloArticle);
            // The project name is changed on the fetched article and a new connector is built from
            // it, so the lookup fails and no client may be created.
            article.UserCredentials.ExternalConnection.Settings.First(s => s.Name == "ProjectName").Value = "Velsavo Gas";

            var connector = ExternalConnectorFactory.CreateConnector(article.UserCredentials.ExternalConnection);
            var x = await Assert.ThrowsAsync<Exception>(() => connector.ProcessAsync("gw-1", "pw", device, article.ConfigurationTemplate));
            Assert.Equal("No such Cedalo project was found; Velsavo Gas", x.Message);
            Assert.Empty(server.CedaloClients);
        }

        [Fact]
        public async Task CloudMqttReplacesTheUserAndAddsTheTopicAcl()
        {
            var (article, device, connector) = await Programmed(CloudMqttArticle);

            await connector.ProcessAsync("gw-" + device.MbusId, "first", device, article.ConfigurationTemplate);
            await connector.ProcessAsync("gw-" + device.MbusId, "second", device, article.ConfigurationTemplate);

            Assert.Equal("second", Assert.Single(server.CloudMqttUsers).Password);
            var acl = Assert.Single(server.CloudMqttAcls);
            Assert.Equal(("topic", "gw-" + device.MbusId, "VLS/W/+/" + device.MbusId, true, true), (acl.Type, acl.Username, acl.Pattern, acl.Read, acl.Write));
        }

        /// <summary>
        /// Each row leaves out one credential in a different way (empty username, null password,
        /// null username); the message differs by connector, and nothing may reach any of the
        /// recorded collections.
        /// </summary>
        [Theory]
        [InlineData(MeterpointArticle, "", "pw", "Missing username or password!")]
        [InlineData(CedaloArticle, "gw-1", null, "Missing username or password!")]
        [InlineData(CloudMqttArticle, null, "pw", "Missing username or password in ConfigTemplate!")]
        public async Task MissingUsernameOrPasswordIsRefused(int articleId, string username, string password, string message)
        {
            var (article, device, connector) = await Programmed(articleId);

            var x = await Assert.ThrowsAsync<Exception>(() => connector.ProcessAsync(username, password, device, article.ConfigurationTemplate));
            Assert.Equal(message, x.Message);
            Assert.Empty(server.MeterpointAssets);
            Assert.Empty(server.CedaloClients);
            Assert.Empty(server.CloudMqttUsers);
        }
    }
}
