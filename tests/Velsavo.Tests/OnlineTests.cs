/*
 * Tests the online client against a stub HTTP server that each test instance starts on a free port
 * with seed data and stops in Dispose. Most tests log in through LoggedIn, create devices with
 * Provision, and then check purchase orders, articles, firmware, blueprints, labels, device lookup
 * and submission against the seed values and the addresses the server allocates. Error tests check
 * the status code, the service error code and the message. They also check whether the client
 * stays logged in: a rejected token logs it out, a not-found answer does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Velsavo.Mioty;
using Velsavo.Online;
using Velsavo.Online.Exceptions;
using Velsavo.Online.Models;
using Velsavo.Stubs;
using Xunit;

namespace Velsavo.Tests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test has a fresh server, and serial numbers and
    /// addresses start again from the first allocation.
    /// </summary>
    public class OnlineTests : IDisposable
    {
        /// <summary>
        /// These are seed article ids. The first is the gateway-category article; the second
        /// provisions devices that get a mioty id.
        /// </summary>
        const int GatewayArticle = 1;
        const int SensorArticle = 2;

        /// <summary>
        /// Port 0 lets the server pick a free port. ApiUri and Port then report the chosen one, and
        /// the token test reuses that port.
        /// </summary>
        OnlineServer server = new OnlineServer(0, OnlineServer.DefaultSeedPath).Start();

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// The credentials must match the seeded user; the wrong-password test shows that any other
        /// password is refused.
        /// </summary>
        async Task<VelsavoOnlineClient> LoggedIn()
        {
            var client = new VelsavoOnlineClient(server.ApiUri);
            await client.Authenticate("operator", "line-1-secret");
            return client;
        }

        /// <summary>
        /// Passing a line id also ties the device to purchase order 31, the order the
        /// purchase-order test reads back. Without a line id, both order fields stay null.
        /// </summary>
        static Task<Device> Provision(VelsavoOnlineClient client, int articleId, int? orderLineId = null)
        {
            return client.ProvisionDevice(new DeviceProvision { ArticleId = articleId, PurchaseOrderId = orderLineId != null ? 31 : (int?)null, PurchaseOrderLineId = orderLineId, OperatorName = "Ada" });
        }

        [Fact]
        public async Task LogInAndLogOut()
        {
            var client = new VelsavoOnlineClient(server.ApiUri);
            User authenticated = null;
            VelsavoOnlineClientUnauthenticatedEventArgs loggedOut = null;
            // Both handlers record their event arguments, so the test can check what each event
            // carried after the calls return.
            client.OnAuthenticatedEvent += (s, e) => authenticated = e.User;
            client.OnUnauthenticatedEvent += (s, e) => loggedOut = (VelsavoOnlineClientUnauthenticatedEventArgs)e;

            await client.Authenticate("operator", "line-1-secret");
            Assert.True(client.IsAuthenticated());
            Assert.Same(client.User, authenticated);
            Assert.Equal("Ada Berg", client.User.ToString());
            Assert.Equal("Nordic Assembly AB", client.User.Supplier.CompanyName);

            await client.Unauthenticate();
            Assert.False(client.IsAuthenticated());
            Assert.Equal(VelsavoOnlineClientUnauthenticatedReason.Requested, loggedOut.Reason);
            // After logging out, a read returns null rather than throwing.
            Assert.Null(await client.GetArticles());
        }

        [Fact]
        public async Task WrongPasswordIsRefusedWithTheServiceError()
        {
            var client = new VelsavoOnlineClient(server.ApiUri);

            // The thrown exception's Message joins the service error code and the service text.
            // Its InnerException holds the HTTP failure with the status code.
            var x = await Assert.ThrowsAsync<VelsavoOnlineRequestException>(() => client.Authenticate("operator", "guess"));
            Assert.Equal(401, x.StatusCode);
            Assert.Equal("InvalidCredentials", x.ServiceErrorCode);
            Assert.Equal("InvalidCredentials Invalid user name or password.", x.Message);
            Assert.Contains("failed, status code: 401(Unauthorized)", x.InnerException.Message);
            Assert.False(client.IsAuthenticated());
        }

        [Fact]
        public async Task RejectedTokenLogsOut()
        {
            var client = await LoggedIn();
            VelsavoOnlineClientUnauthenticatedEventArgs loggedOut = null;
            client.OnUnauthenticatedEvent += (s, e) => loggedOut = (VelsavoOnlineClientUnauthenticatedEventArgs)e;

            // A restarted service has forgotten the tokens it issued
            server.Stop();
            // A new server on the same port with the same seed keeps the URI valid but has no
            // record of the old token. The next call gets a 401, and the client logs out with
            // reason InvalidatedToken.
            server = new OnlineServer(server.Port, OnlineServer.DefaultSeedPath).Start();

            var x = await Assert.ThrowsAsync<VelsavoOnlineRequestException>(() => client.GetPurchaseOrders());
            Assert.Equal(401, x.StatusCode);
            Assert.False(client.IsAuthenticated());
            Assert.Equal(VelsavoOnlineClientUnauthenticatedReason.InvalidatedToken, loggedOut.Reason);
            Assert.Equal("Logged out due to invalidated token.", loggedOut.Message);
        }

        [Fact]
        public async Task PurchaseOrderComesWithLinesDevicesAndSupplier()
        {
            var client = await LoggedIn();
            var device = await Provision(client, GatewayArticle, 311);

            var orders = await client.GetPurchaseOrders();
            var order = await client.GetPurchaseOrder(31);

            // The server lists orders in this order, and the second one is closed.
            Assert.Equal(new[] { "PO-2026-031", "PO-2026-032" }, orders.Select(o => o.OrderNumber));
            Assert.Equal(PurchaseOrderStatus.Closed, orders[1].Status);
            Assert.Equal(7, orders[0].SupplierId);
            Assert.Equal("Göteborg", order.Supplier.City);
            var line = Assert.Single(order.Lines);
            Assert.Equal(20, line.Quantity);
            Assert.Equal(device.SerialNumber, Assert.Single(line.Devices).SerialNumber);
        }

        [Fact]
        public async Task ArticleComesWithTemplatesCredentialsAndCertificate()
        {
            var client = await LoggedIn();

            var articles = await client.GetArticles();
            var article = await client.GetArticle(GatewayArticle);
            // The certificate is downloaded by the reference the article holds and decoded as
            // ASCII text.
            var certificate = await client.GetCertificateData(article.ArticleCertificate.RootCertificate, Encoding.ASCII);

            // Distinct keeps first-seen order, so the seeded articles use address templates 40, 41
            // and 42 in that order.
            Assert.Equal(new[] { 40, 41, 42 }, articles.Select(a => a.AddressTemplateId.Value).Distinct());
            Assert.Equal(ArticleCategory.Gateway, article.Category);
            Assert.Equal("900", article.ConfigurationTemplate.FindSettingByName("report interval").ValueString);
            Assert.Equal(ConfigurationTemplateSettingType.MBusId, article.ConfigurationTemplate.Settings[0].Type);
            Assert.False(article.ConfigurationTemplate.Settings[2].IsLittleEndian);
            Assert.Equal(UserCredentialsPasswordType.Generated, article.UserCredentials.PasswordType);
            Assert.Equal("5120xxxx", article.AddressTemplate.FindAddressByType(AddressType.MbusId).Mask);
            // A clone of a template with no settings finds nothing, so FindSettingByName returns
            // null instead of throwing.
            var copy = (ConfigurationTemplate)new ConfigurationTemplate { Settings = new ConfigurationTemplateSetting[0] }.Clone();
            Assert.Null(copy.FindSettingByName("report interval"));
            Assert.StartsWith("-----BEGIN CERTIFICATE-----", Encoding.ASCII.GetString(certificate));
        }

        [Fact]
        public async Task FirmwareIsListedDescribedAndDownloaded()
        {
            var client = await LoggedIn();

            var firmwares = await client.GetFirmwares();
            var firmware = await client.GetFirmware(5);
            var data = await client.GetFirmwareData(5, Encoding.ASCII);

            // The firmware list comes back with the higher id first.
            Assert.Equal(new[] { 5, 4 }, firmwares.Select(f => f.Id));
            Assert.Equal("2.4.1", firmware.ReleaseVersion);
            Assert.Equal(3, firmware.MbusVersion);
            // The downloaded data ends with the Intel HEX end-of-file record, which shows the
            // whole file arrived.
            Assert.EndsWith(":00000001FF\n", Encoding.ASCII.GetString(data));
        }

        [Fact]
        public async Task MiotyBlueprintIsListedDescribedAndDownloaded()
        {
            var client = await LoggedIn();

            var blueprints = await client.GetMiotyBlueprints();
            var blueprint = await client.GetMiotyBlueprint(60);
            var data = await client.GetMiotyBlueprintData(60, Encoding.UTF8);

            Assert.Equal("Temperature/humidity", Assert.Single(blueprints).Name);
            Assert.Equal("A0412D0920001201", blueprint.Eui);
            // Parsing the downloaded JSON with MiotyHelper gives the same type EUI as the
            // description, which ties the download to its metadata.
            Assert.Equal(blueprint.Eui, MiotyHelper.BuildBlueprintFromJson(Encoding.UTF8.GetString(data)).TypeEui);
        }

        [Fact]
        public async Task LabelsAreMadeFromTheStoredDevices()
        {
            var client = await LoggedIn();
            var first = await Provision(client, GatewayArticle);
            var second = await Provision(client, GatewayArticle);

            var printers = await client.GetPrinters();
            // The first printer gets device labels and the second gets package labels. Each call
            // returns a single label string of printer commands, with field data between ^FD and
            // ^FS.
            var deviceLabel = Assert.Single(await client.GetDeviceLabels(printers[0].Id, first.SerialNumber));
            var packageLabel = Assert.Single(await client.GetPackageLabels(printers[1].Id, new[] { first.SerialNumber, second.SerialNumber }));

            Assert.Equal(new[] { "ZD421-line1", "ZT411-pack" }, printers.Select(p => p.Name));
            Assert.StartsWith("^XA", deviceLabel);
            Assert.Contains("^FD" + first.SerialNumber + "^FS", deviceLabel);
            Assert.Contains("^FDM-Bus id " + first.MbusId + "^FS", deviceLabel);
            // The package label lists the article code with the count of serial numbers passed in,
            // here two.
            Assert.Contains("^FDVS-3-100-1 x 2^FS", packageLabel);
            Assert.Contains("^FD" + second.SerialNumber + "^FS", packageLabel);
        }

        [Fact]
        public async Task DevicesAreFoundBySerialNumberIdSearchAndHistory()
        {
            var client = await LoggedIn();
            var device = await Provision(client, GatewayArticle);
            // The device is changed locally and then submitted, which adds a Passed entry after
            // the Provisioned one in the history.
            device.Status = DeviceStatus.Passed;
            device.ManufacturingDate = new DateTime(2026, 12, 2, 9, 0, 0);
            await client.SubmitDevice(device);

            var bySerialNumber = await client.GetDevice(device.SerialNumber);
            var byId = await client.GetDevice(device.Id);
            // The search ignores the unknown serial number and returns only the device that
            // exists.
            var found = await client.SearchDevices(new[] { device.SerialNumber, "VS999999" });
            var history = await client.GetDeviceHistory(device.SerialNumber);

            Assert.Equal(device.MbusId, bySerialNumber.MbusId);
            // Both sides are compared with ToUniversalTime, so the check does not depend on the
            // DateTimeKind of the value that comes back.
            Assert.Equal(device.ManufacturingDate.Value.ToUniversalTime(), bySerialNumber.ManufacturingDate.Value.ToUniversalTime());
            Assert.Equal(device.SerialNumber, byId.SerialNumber);
            Assert.Equal(device.Id, Assert.Single(found).Id);
            Assert.Equal(new DeviceStatus?[] { DeviceStatus.Provisioned, DeviceStatus.Passed }, history.Select(d => d.Status));
            // Looking up an unknown serial number returns null. Looking up an unknown M-Bus id
            // throws a 404 instead.
            Assert.Null(await client.GetDevice("VS999999"));
        }

        [Fact]
        public async Task ProvisionedDeviceIsSubmittedWithResultsAndConfiguration()
        {
            var client = await LoggedIn();
            var article = await client.GetArticle(GatewayArticle);

            // Automatic provisioning fills every address from the server's sequence. Manual
            // provisioning keeps the proposed M-Bus id and draws the serial number and MAC from
            // the same sequence.
            var automatic = await Provision(client, GatewayArticle);
            var manual = await client.ManualProvisionDevice(new DeviceManualProvision
            {
                ArticleId = GatewayArticle,
                ProposedAddresses = new[] { new DeviceProposedAddress { AddressType = AddressType.MbusId, Value = "51207777" } }
            });
            manual.Status = DeviceStatus.Passed;
            manual.ManufacturingDate = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
            manual.TestResults = new[] { new DeviceTestResult { Comment = "Supply current", Value = "4.2", Unit = "mA" } };
            manual.ConfigSettings = article.ConfigurationTemplate.Settings;
            await client.SubmitDevice(manual);
            var stored = await client.GetDevice(manual.SerialNumber);

            // Allocation counts up per device: the first gets VS240001, M-Bus id 51200001 from the
            // "5120xxxx" mask, and a MAC ending in 01. The second gets VS240002 and a MAC ending
            // in 02, but keeps the proposed id 51207777, whose status stays Proposed.
            Assert.Equal(("VS240001", "51200001", "02:56:4C:00:00:01"), (automatic.SerialNumber, automatic.MbusId, automatic.MacAddress));
            Assert.Equal(("VS240002", "51207777", "02:56:4C:00:00:02"), (manual.SerialNumber, manual.MbusId, manual.MacAddress));
            Assert.Equal(AllocatedAddressStatus.Proposed, manual.AllocatedAddresses[0].Status);
            Assert.Equal(DeviceStatus.Passed, stored.Status);
            // The date was set with DateTimeKind.Utc, so it matches the stored value once that is
            // converted to UTC.
            Assert.Equal(manual.ManufacturingDate, stored.ManufacturingDate.Value.ToUniversalTime());
            var result = Assert.Single(stored.TestResults);
            Assert.Equal("Supply current 4.2 mA", result.ToString());
            // The set keeps only one of two results that differ only in Value, so equality and
            // hashing ignore Value. ToString still reflects a changed Value.
            Assert.Single(new HashSet<DeviceTestResult> { result, new DeviceTestResult { Comment = "Supply current", Value = "4.4", Unit = "mA" } });
            result.Value = "4.3";
            Assert.Equal("Supply current 4.3 mA", result.ToString());
            // The settings were copied from the article's template, and the second one comes back
            // as "900".
            Assert.Equal("900", stored.ConfigSettings[1].Value);
            Assert.Equal("51207777", stored.MbusId);
        }

        [Fact]
        public async Task SerialNumberIsFoundByEachAddressType()
        {
            var client = await LoggedIn();
            var gateway = await Provision(client, GatewayArticle);
            var sensor = await Provision(client, SensorArticle);

            // Each lookup is made for a given article id, and each address type leads back to the
            // device it was allocated to.
            Assert.Equal(gateway.SerialNumber, await client.GetSerialNumberByMbusId(GatewayArticle, gateway.MbusId, 3));
            Assert.Equal(gateway.SerialNumber, await client.GetSerialNumberByMacAddress(GatewayArticle, gateway.MacAddress));
            Assert.Equal(sensor.SerialNumber, await client.GetSerialNumberByMiotyId(SensorArticle, sensor.MiotyId));
        }

        [Fact]
        public async Task UnknownAddressIsAnsweredWithTheServiceError()
        {
            var client = await LoggedIn();
            await Provision(client, GatewayArticle);

            // No device was given 51209999, so the service answers 404 with DeviceNotFound.
            var x = await Assert.ThrowsAsync<VelsavoOnlineRequestException>(() => client.GetSerialNumberByMbusId(GatewayArticle, "51209999", 3));
            Assert.Equal(404, x.StatusCode);
            Assert.Equal("DeviceNotFound", x.ServiceErrorCode);
            // Unlike a 401, a 404 leaves the client logged in.
            Assert.True(client.IsAuthenticated());
        }
    }
}
