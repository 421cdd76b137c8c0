/*
 * Talks to a REST backend on behalf of one signed-in user. It posts a username and password to get
 * a bearer token, then reads purchase orders, articles, firmwares, printers, devices, labels,
 * serial numbers and mioty blueprints, turning JSON DTOs into model objects and models back into
 * DTOs. Every request goes through GetAsync or PostAsync. These wrap transport errors in
 * VelsavoOnlineRequestException, and on an HTTP 401 while a session exists they clear the session
 * and raise OnUnauthenticatedEvent. User and Client.Authorization form the session state and are
 * read and written under AuthenticationStateLock. The list and detail caches are dropped whenever
 * a login starts or the session is cleared. Read methods return null without a session, while the
 * provisioning and submit calls send their request regardless.
 */
using Velsavo.Helpers;
using Velsavo.Online.Authorizations;
using Velsavo.Online.Dtos;
using Velsavo.Online.Exceptions;
using Velsavo.Online.Models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Velsavo.Online
{
    /// <summary>
    /// Holds one session: a RestClient that carries the bearer token, the signed-in User, and
    /// per-session caches of lookup data. Authenticate must complete before any gated read method
    /// returns data.
    /// </summary>
    public class VelsavoOnlineClient
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(VelsavoOnlineClient));

        /// <summary>
        /// Becomes the Message of the unauthenticated event args only when the reason is
        /// InvalidatedToken; for every other reason GetUnauthenticatedMessage yields null.
        /// </summary>
        private const string InvalidatedTokenMessage = "Logged out due to invalidated token.";

        /// <summary>
        /// Raised at the end of Authenticate, after the login information has filled in the user's
        /// name, email and supplier. The args carry the same User instance that the User property
        /// exposes.
        /// </summary>
        public event EventHandler<VelsavoOnlineClientUserAuthenticatedEventArgs> OnAuthenticatedEvent;
        /// <summary>
        /// Declared as a plain EventHandler, but every raise passes a
        /// VelsavoOnlineClientUnauthenticatedEventArgs. Subscribers must cast the EventArgs to read
        /// Reason and Message.
        /// </summary>
        public event EventHandler OnUnauthenticatedEvent;

        /// <summary>
        /// Makes the read of User plus Client.Authorization, and their clearing, one atomic step.
        /// Because of this, only one of several concurrent 401 failures sees a session to clear and
        /// raises the event.
        /// </summary>
        private readonly object AuthenticationStateLock = new object();

        /// <summary>
        /// Carries the base URI and the current Authorization. A null Authorization means requests
        /// go out without a token.
        /// </summary>
        private RestClient Client;

        /// <summary>
        /// A non-null User is what IsAuthenticated tests. Authenticate first sets it with only Id
        /// filled, and UpdateUserWithCurrentLoginInfo then fills the remaining fields in place.
        /// ClearAuthenticatedState sets it back to null.
        /// </summary>
        public User User { get; private set; } = null;

        /// <summary>
        /// List caches: null means not loaded. An empty server result is never stored, so an empty
        /// list makes every later call fetch again and return null.
        /// </summary>
        private List<ArticleListItem> CachedArticleListItems;
        /// <summary>
        /// Detail caches are keyed by the id the caller asked for, not by the Id in the response,
        /// and are created lazily on the first successful lookup.
        /// </summary>
        private Dictionary<int, Article> CachedArticles;
        private List<FirmwareListItem> CachedFirmwaresListItems;
        private Dictionary<int, Firmware> CachedFirmwares;
        private List<MiotyBlueprintListItem> CachedMiotyBlueprintListItems;
        private Dictionary<int, MiotyBlueprint> CachedMiotyBlueprints;
        private List<Printer> CachedPrinters;

        #region Constructor

        /// <summary>
        /// The api URI is handed to RestClient as the base for every relative service path such as
        /// "/articles". All caches start unloaded.
        /// </summary>
        public VelsavoOnlineClient(Uri api)
        {
            Client = new RestClient(api);

            CachedArticleListItems = null;
            CachedArticles = null;
            CachedFirmwaresListItems = null;
            CachedFirmwares = null;
            CachedMiotyBlueprintListItems = null;
            CachedMiotyBlueprints = null;
            CachedPrinters = null;
        }

        /// <summary>
        /// The finalizer only writes a debug log entry; it releases nothing.
        /// </summary>
        ~VelsavoOnlineClient()
        {
            Logger.Debug($"Destroy");
        }

        #endregion Constructor

        #region Authenticate/Unauthenticate

        /// <summary>
        /// Logs in and loads the user's details. Credentials are posted to "/tokenauth" with a 60
        /// second timeout. The token and user id are then installed under the lock, the login
        /// information is fetched, and OnAuthenticatedEvent is raised last. A failing request
        /// throws VelsavoOnlineRequestException. If that failure is a 401 while an earlier session
        /// exists, GetAsync/PostAsync clears that older session first.
        /// </summary>
        public async Task Authenticate(string username, string password)
        {
            Logger.Debug($"Authenticate using username: {username}");

            var requestDto = new TokenAuthAuthenticateDto()
            {
                UserNameOrEmailAddress = username,
                Password = password,
            };
            var jsonRequest = JsonConvert.SerializeObject(requestDto);

            // Posted before any local state changes, so a failed login leaves the previous session
            // as it was, except for the 401 case handled inside PostAsync.
            var jsonResponse = await PostAsync($"/tokenauth", jsonRequest, acceptInternalServerError: false, timeoutSeconds: 60);
            var responseDto = JsonConvert.DeserializeObject<TokenAuthResponseDto>(jsonResponse);

            lock (AuthenticationStateLock)
            {
                // Caches are dropped before the new token is installed, so lookups cached under
                // the previous session are not returned to the new one.
                ClearCachedData();

                // Update client authentication
                Client.Authorization = new BearerAuthorization(null) { Token = responseDto.AccessToken };

                // Only the id is known from the token response. Guid.Parse throws FormatException
                // if UserId is not a GUID string.
                User = new User() { Id = Guid.Parse(responseDto.UserId) };
            }
            // Runs outside the lock because it awaits a request. It throws if the id returned by
            // "/logininformation" differs from the token's id. In that case the event below is not
            // raised, but the token and User stay installed.
            await UpdateUserWithCurrentLoginInfo();

            // Raised only after the login information call has returned, so handlers see the name,
            // email and supplier that were filled in.
            OnAuthenticatedEvent?.Invoke(this, new VelsavoOnlineClientUserAuthenticatedEventArgs()
            {
                User = User
            });
        }

        /// <summary>
        /// Logs out on request. It always raises OnUnauthenticatedEvent with reason Requested and a
        /// null Message, even when no session existed.
        /// </summary>
        public async Task Unauthenticate()
        {
            // Make sure to the call stack resumes on a thread pool task.
            await Task.Yield();
            Unauthenticate(VelsavoOnlineClientUnauthenticatedReason.Requested);
        }

        /// <summary>
        /// Clears the session without checking whether one existed and raises the event. This is
        /// the unconditional counterpart of UnauthenticateIfAuthenticated.
        /// </summary>
        private void Unauthenticate(VelsavoOnlineClientUnauthenticatedReason reason)
        {
            ClearAuthenticatedState();

            OnUnauthenticatedEvent?.Invoke(this, new VelsavoOnlineClientUnauthenticatedEventArgs
            {
                Reason = reason,
                Message = GetUnauthenticatedMessage(reason)
            });
        }

        /// <summary>
        /// Clears the session and raises the event only if ClearAuthenticatedState reports that a
        /// user or token was present. Repeated or concurrent 401 failures therefore produce one
        /// event, not one per failed request.
        /// </summary>
        private void UnauthenticateIfAuthenticated(VelsavoOnlineClientUnauthenticatedReason reason)
        {
            if (!ClearAuthenticatedState())
                return;

            // Invoke this outside the lock to avoid callbacks inside it.
            OnUnauthenticatedEvent?.Invoke(this, new VelsavoOnlineClientUnauthenticatedEventArgs
            {
                Reason = reason,
                Message = GetUnauthenticatedMessage(reason)
            });
        }

        /// <summary>
        /// Returns whether a user or a token existed, and clears both plus all caches within the
        /// same lock. The reported state and the clearing cannot interleave with another thread's
        /// login or logout.
        /// </summary>
        private bool ClearAuthenticatedState()
        {
            lock (AuthenticationStateLock)
            {
                // Either field counts. A token without a User, or a User without a token, still
                // counts as state to clear.
                var hadAuthenticatedState = User != null || Client.Authorization != null;

                ClearCachedData();

                User = null;
                Client.Authorization = null;

                return hadAuthenticatedState;
            }
        }

        /// <summary>
        /// Resets every list and detail cache to the unloaded state. Both callers run it while
        /// holding AuthenticationStateLock.
        /// </summary>
        private void ClearCachedData()
        {
            CachedArticleListItems = null;
            CachedArticles = null;
            CachedFirmwaresListItems = null;
            CachedFirmwares = null;
            CachedMiotyBlueprintListItems = null;
            CachedMiotyBlueprints = null;
            CachedPrinters = null;
        }

        /// <summary>
        /// Maps a reason to the text placed in the event args. InvalidatedToken gives
        /// InvalidatedTokenMessage; any other reason, including Requested, gives null.
        /// </summary>
        private static string GetUnauthenticatedMessage(VelsavoOnlineClientUnauthenticatedReason reason)
        {
            if (reason == VelsavoOnlineClientUnauthenticatedReason.InvalidatedToken)
                return InvalidatedTokenMessage;

            return null;
        }

        /// <summary>
        /// Broader than IsAuthenticated because it also counts a token without a User.
        /// HandleRequestException uses it to decide whether a 401 has anything to log out.
        /// </summary>
        private bool HasAuthenticatedState()
        {
            lock (AuthenticationStateLock)
            {
                return User != null || Client.Authorization != null;
            }
        }

        /// <summary>
        /// Only the User decides; the token is not checked. Nearly every public read method calls
        /// this first and returns null when it is false.
        /// </summary>
        public bool IsAuthenticated()
        {
            lock (AuthenticationStateLock)
            {
                return User != null;
            }
        }

        /// <summary>
        /// Reacts only to HTTP 401. For example, a 500 or a communication failure with no status
        /// code fails the first check and returns. A 401 with no session fails the second check. A
        /// 401 with a session logs a warning and ends the session with reason InvalidatedToken.
        /// </summary>
        private void HandleRequestException(VelsavoOnlineRequestException requestException)
        {
            if (requestException?.RequestStatusCode != (int)HttpStatusCode.Unauthorized)
                return;
            // A quick unlocked-style precheck. UnauthenticateIfAuthenticated repeats the check
            // under the lock, so a race between the two checks raises no duplicate event.
            if (!HasAuthenticatedState())
                return;

            Logger.Warn("Backend rejected the current authentication token. Logging out.");
            UnauthenticateIfAuthenticated(VelsavoOnlineClientUnauthenticatedReason.InvalidatedToken);
        }

        #endregion Authenticate/Unauthenticate

        #region Purchase Orders

        /// <summary>
        /// Fetches "/purchaseorders" on every call; there is no cache. Each order is mapped to a
        /// PurchaseOrderListItem. It returns null when not authenticated or when the body
        /// deserializes to null. Request exceptions propagate to the caller.
        /// </summary>
        public async Task<List<PurchaseOrderListItem>> GetPurchaseOrders()
        {
            if (IsAuthenticated())
            {
                var jsonResponse = await GetAsync($"/purchaseorders");
                var responseDto = JsonConvert.DeserializeObject<PurchaseOrdersListResponseDto>(jsonResponse);

                if (responseDto != null)
                {
                    var purchaseOrders = new List<PurchaseOrderListItem>();
                    foreach (var order in responseDto.PurchaseOrders)
                    {
                        Guid? customerId = null;
                        // A null or empty CustomerId becomes a null Guid. A non-empty value that
                        // is not a GUID makes Guid.Parse throw and aborts the whole list.
                        if (!string.IsNullOrEmpty(order.CustomerId))
                            customerId = Guid.Parse(order.CustomerId);
                        // A missing DeliveryDate becomes DateTime.MaxValue rather than null.
                        // Present dates go through DateTime.Parse with the current culture.
                        var purchaseOrder = new PurchaseOrderListItem()
                        {
                            Status = PurchaseOrderBase.ConvertStatus(order.Status),
                            Id = order.Id,
                            CustomerId = customerId,
                            CustomerName = order.CustomerName,
                            SupplierId = order.SupplierId,
                            SupplierCompanyName = order.SupplierCompanyName,
                            OrderNumber = order.OrderNumber,
                            Comment = order.Comment,
                            DeliveryDate = order.DeliveryDate != null ? DateTime.Parse(order.DeliveryDate) : DateTime.MaxValue
                        };

                        purchaseOrders.Add(purchaseOrder);
                    }
                    return purchaseOrders;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches "/purchaseorders/{id}" each call. A null id returns null without a request. Each
        /// line gets its devices converted, and the order's supplier DTO is turned into a Supplier
        /// model.
        /// </summary>
        public async Task<PurchaseOrder> GetPurchaseOrder(int? id)
        {
            if (id != null && IsAuthenticated())
            {
                var jsonResponse = await GetAsync($"/purchaseorders/{id}");
                var responseDto = JsonConvert.DeserializeObject<PurchaseOrderDetailsResponseDto>(jsonResponse);
                if (responseDto != null)
                {
                    var order = responseDto.PurchaseOrder;

                    var orderLines = new List<PurchaseOrderLine>();
                    // With a null order, the lifted comparison null > 0 is false, so no lines are
                    // built. The loop runs only when at least one line exists.
                    if (order?.OrderLines.Count > 0)
                    {
                        foreach (var line in order.OrderLines)
                        {
                            // A line with no device list gets an empty DeviceCollection, not null.
                            var devices = ConvertDtoToDeviceCollection(line.Devices);
                            var purchaseOrderLine = new PurchaseOrderLine()
                            {
                                Id = line.Id,
                                DeliveryDate = line.DeliveryDate != null ? DateTime.Parse(line.DeliveryDate) : DateTime.MaxValue,
                                ArticleNumber = line.ArticleNumber,
                                SerialNumber = line.SerialNumber,
                                Comment = line.Comment,
                                Quantity = line.Quantity,
                                ArticleId = line.ArticleId,
                                FirmwareId = line.FirmwareId,
                                HardwareId = line.HardwareId,
                                Devices = devices
                            };

                            orderLines.Add(purchaseOrderLine);
                        }
                    }

                    var supplier = ConvertDtoToSupplier(order.Supplier);

                    // Lines is null rather than an empty list when the order has no lines. Missing
                    // delivery dates become DateTime.MaxValue, as in the list view.
                    return new PurchaseOrder()
                    {
                        Status = PurchaseOrderBase.ConvertStatus(order.Status),
                        Id = order.Id,
                        CustomerName = order.CustomerName,
                        SupplierCompanyName = order.SupplierCompanyName,
                        OrderNumber = order.OrderNumber,
                        Comment = order.Comment,
                        DeliveryDate = order.DeliveryDate != null ? DateTime.Parse(order.DeliveryDate) : DateTime.MaxValue,
                        Lines = orderLines?.Count > 0 ? orderLines : null,
                        Supplier = supplier
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Always returns a collection. A null input gives an empty one, and null entries are
        /// skipped, so the result may hold fewer devices than the DTO list.
        /// </summary>
        private DeviceCollection ConvertDtoToDeviceCollection(List<PurchaseOrderLineDeviceDto> devices)
        {
            var result = new DeviceCollection();

            if (devices == null)
                return result;

            foreach (var device in devices)
            {
                if(device == null)
                    continue;

                result.Add(ConvertDtoToDevice(device));
            }

            return result;
        }

        #endregion Purchase Orders

        #region Articles

        /// <summary>
        /// Cached list of articles. The first call fetches "/articles". Later calls return the same
        /// list instance until forceRefresh is true, the cache is empty, or the session changes. If
        /// the server returns zero articles, nothing is cached and null is returned.
        /// </summary>
        public async Task<List<ArticleListItem>> GetArticles(bool forceRefresh = false)
        {
            if (IsAuthenticated())
            {
                if ((CachedArticleListItems == null || CachedArticleListItems.Count == 0) || forceRefresh)
                {
                    // The cache is emptied before the request. If the request throws, the method
                    // propagates the exception and the cache stays unloaded, so the next call
                    // fetches again.
                    CachedArticleListItems = null;
                    var jsonResponse = await GetAsync($"/articles");
                    var responseDto = JsonConvert.DeserializeObject<ArticlesListResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        var articles = new List<ArticleListItem>();
                        foreach (var articleDto in responseDto.Articles)
                        {
                            // Convert.ToByte throws OverflowException for values above 255 or
                            // below 0. One such article aborts the whole list, and nothing is
                            // cached.
                            var article = new ArticleListItem()
                            {
                                Id = articleDto.Id,
                                ArticleNumber = articleDto.ArticleNumber,
                                Name = articleDto.Name,
                                ManufacturerCode = articleDto.ManufacturerCode,
                                Description = articleDto.Description,
                                DeviceType = Convert.ToByte(articleDto.DeviceType),
                                FromMbusVersion = Convert.ToByte(articleDto.FromMbusVersion),
                                ToMbusVersion = Convert.ToByte(articleDto.ToMbusVersion),
                                DualAntennaSupport = articleDto.DualAntennaSupport,
                                TimeSynchronization = articleDto.TimeSynchronization,
                                MiotyBlueprintId = articleDto.MiotyBlueprintId,
                                ConfigurationTemplateId = articleDto.ConfigurationTemplateId,
                                UserCredentialsId = articleDto.UserCredentialsId,
                                ArticleCertificateId = articleDto.ArticleCertificateId,
                                AddressTemplateId = articleDto.AddressTemplateId
                            };
                            articles.Add(article);
                        }

                        // An empty result leaves the cache null, so the return below yields null,
                        // not an empty list.
                        if (articles.Count > 0)
                            CachedArticleListItems = articles;
                    }
                }

                // The cached list itself is returned, so a caller that changes it changes what
                // later calls return.
                return CachedArticleListItems;
            }
            return null;
        }

        /// <summary>
        /// Per-id cached article detail. A cached entry is returned without a request unless
        /// forceRefresh is set. Otherwise "/articles/{id}" is fetched, its nested template,
        /// credentials, certificate, address template and blueprint are converted, and the result
        /// is stored under id.
        /// </summary>
        public async Task<Article> GetArticle(int? id, bool forceRefresh = false)
        {
            if (id != null && IsAuthenticated())
            {
                // "?.ContainsKey(...) == true" treats a not-yet-created dictionary as a miss
                // without a null check.
                if (!forceRefresh && CachedArticles?.ContainsKey((int)id) == true)
                    return CachedArticles[(int)id];

                var jsonResponse = await GetAsync($"/articles/{id}");
                var responseDto = JsonConvert.DeserializeObject<ArticleDetailsResponseDto>(jsonResponse);
                if (responseDto != null)
                {
                    var article = responseDto.Article;
                    // Each nested converter returns null for a null DTO, so an article without,
                    // say, a configuration template gets a null property instead of an exception.
                    var configurationTemplate = ConvertDtoToConfigurationTemplate(article.ConfigurationTemplate);
                    var userCredentials = ConvertDtoToUserCredentials(article.UserCredentials);
                    var articleCertificate = ConvertDtoToArticleCertificate(article.ArticleCertificate);
                    var addressTemplate = ConvertDtoToAddressTemplate(article.AddressTemplate);
                    var miotyBlueprint = ConvertDtoToMiotyBlueprint(article.MiotyBlueprint);

                    var result = new Article()
                    {
                        Id = article.Id,
                        ArticleNumber = article.ArticleNumber,
                        Name = article.Name,
                        ManufacturerCode = article.ManufacturerCode,
                        Description = article.Description,
                        DeviceType = Convert.ToByte(article.DeviceType),
                        FromMbusVersion = Convert.ToByte(article.FromMbusVersion),
                        ToMbusVersion = Convert.ToByte(article.ToMbusVersion),
                        DualAntennaSupport = article.DualAntennaSupport,
                        TimeSynchronization = article.TimeSynchronization,
                        ConfigurationTemplate = configurationTemplate,
                        UserCredentials = userCredentials,
                        ArticleCertificate = articleCertificate,
                        AddressTemplate = addressTemplate,
                        MiotyBlueprint = miotyBlueprint,
                    };

                    if (CachedArticles == null)
                        CachedArticles = new Dictionary<int, Article>();

                    // Stored under the requested id with the indexer, so a forced refresh replaces
                    // the earlier entry instead of throwing on a duplicate key.
                    CachedArticles[(int)id] = result;

                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads "/articlecertificates/{secretName}/download" as a string and re-encodes it
        /// with the caller's encoding. encoding must be non-null. It returns null without a
        /// session, and request failures propagate.
        /// </summary>
        public async Task<byte[]> GetCertificateData(string secretName, Encoding encoding)
        {
            if (IsAuthenticated())
            {
                var responseString = await GetAsync($"/articlecertificates/{secretName}/download");
                return encoding.GetBytes(responseString);
            }
            return null;
        }

        #endregion Articles

        #region Firmwares

        /// <summary>
        /// Cached firmware list, with the same rules as GetArticles: refetch when unloaded, empty
        /// or forced; zero results are not cached and return null; the cached instance is returned.
        /// </summary>
        public async Task<List<FirmwareListItem>> GetFirmwares(bool forceRefresh = false)
        {
            if (IsAuthenticated())
            {
                if ((CachedFirmwaresListItems == null || CachedFirmwaresListItems.Count == 0) || forceRefresh)
                {
                    CachedFirmwaresListItems = null;
                    var jsonResponse = await GetAsync($"/firmwares");
                    var responseDto = JsonConvert.DeserializeObject<FirmwaresListResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        var firmwareItems = new List<FirmwareListItem>();
                        foreach (var dtoFirmware in responseDto.Firmwares)
                        {
                            // MbusVersion goes through Convert.ToByte, which throws for values
                            // outside 0 to 255 and aborts the whole list.
                            var firmware = new FirmwareListItem()
                            {
                                Id = dtoFirmware.Id,
                                Description = dtoFirmware.Description,
                                Active = dtoFirmware.Active,
                                BuildVersion = dtoFirmware.BuildVersion,
                                ReleaseVersion = dtoFirmware.ReleaseVersion,
                                MbusVersion = Convert.ToByte(dtoFirmware.MbusVersion),
                                Url = dtoFirmware.Url,
                            };
                            firmwareItems.Add(firmware);
                        }

                        if (firmwareItems.Count > 0)
                            CachedFirmwaresListItems = firmwareItems;
                    }
                }

                return CachedFirmwaresListItems;
            }
            return null;
        }

        /// <summary>
        /// Per-id cached firmware detail fetched from "/firmwares/{id}". A cached entry wins unless
        /// forceRefresh is set, and a null id returns null without a request.
        /// </summary>
        public async Task<Firmware> GetFirmware(int? id, bool forceRefresh = false)
        {
            if (id != null && IsAuthenticated())
            {
                if (!forceRefresh && CachedFirmwares?.ContainsKey((int)id) == true)
                    return CachedFirmwares[(int)id];

                var jsonResponse = await GetAsync($"/firmwares/{id}");
                var responseDto = JsonConvert.DeserializeObject<FirmwaresDetailsResponseDto>(jsonResponse);
                if (responseDto != null)
                {
                    var firmwareDto = responseDto.Firmware;
                    var firmware = new Firmware()
                    {
                        Id = firmwareDto.Id,
                        Description = firmwareDto.Description,
                        Active = firmwareDto.Active,
                        BuildVersion = firmwareDto.BuildVersion,
                        ReleaseVersion = firmwareDto.ReleaseVersion,
                        MbusVersion = Convert.ToByte(firmwareDto.MbusVersion),
                        Url = firmwareDto.Url,
                    };

                    if (CachedFirmwares == null)
                        CachedFirmwares = new Dictionary<int, Firmware>();

                    CachedFirmwares[(int)id] = firmware;

                    return firmware;
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads "/firmwares/{firmwareId}/download" and turns the response text into bytes
        /// using the given encoding. There is no caching, and errors propagate.
        /// </summary>
        public async Task<byte[]> GetFirmwareData(int firmwareId, Encoding encoding)
        {
            if (IsAuthenticated())
            {
                var responseString = await GetAsync($"/firmwares/{firmwareId}/download");
                return encoding.GetBytes(responseString);
            }
            return null;
        }

        #endregion Firmwares

        #region Printers

        /// <summary>
        /// Cached printer list, with the same refetch and empty-result rules as the other list
        /// caches. It maps only Id, Description and Name.
        /// </summary>
        public async Task<List<Printer>> GetPrinters(bool forceRefresh = false)
        {
            if (IsAuthenticated())
            {
                if ((CachedPrinters == null || CachedPrinters.Count == 0) || forceRefresh)
                {
                    CachedPrinters = null;
                    var jsonResponse = await GetAsync($"/printers");
                    var responseDto = JsonConvert.DeserializeObject<PrintersGetResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        var printers = new List<Printer>();
                        foreach (var dtoPrinter in responseDto.Printers)
                        {
                            var printer = new Printer()
                            {
                                Id = dtoPrinter.Id,
                                Description = dtoPrinter.Description,
                                Name = dtoPrinter.Name
                            };
                            printers.Add(printer);
                        }

                        if (printers.Count > 0)
                            CachedPrinters = printers;
                    }
                }
                return CachedPrinters;
            }
            return null;
        }

        #endregion Printers

        #region Devices

        /// <summary>
        /// Looks up one device by serial number. Every failure, including not found, is logged as a
        /// warning and gives null, so callers cannot tell a missing device from a failed request. A
        /// 401 has already ended the session inside GetAsync before it is caught here.
        /// </summary>
        public async Task<Device> GetDevice(string serialNumber)
        {
            if (IsAuthenticated())
            {
                try
                {
                    // The serial number is concatenated into the path as given.
                    var jsonResponse = await GetAsync("/devices/by-serialnumber/" + serialNumber);
                    var responseDto = JsonConvert.DeserializeObject<DeviceDetailsResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        return ConvertDtoToDevice(responseDto.Device);
                    }
                }
                catch (Exception x)
                {
                    Logger.Warn("Failed querying device by serial -- might be there is none?", x);
                }
            }
            return null;
        }

        /// <summary>
        /// Ids that are null, zero or negative return null before the session check and without a
        /// request. Other failures are logged and give null, as in the serial-number overload.
        /// </summary>
        public async Task<Device> GetDevice(int? id)
        {
            if (id == null || id <= 0)
                return null;

            if (IsAuthenticated())
            {
                try
                {
                    var jsonResponse = await GetAsync($"/devices/{id.Value}");
                    var responseDto = JsonConvert.DeserializeObject<DeviceDetailsResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        return ConvertDtoToDevice(responseDto.Device);
                    }
                }
                catch (Exception x)
                {
                    Logger.Warn("Failed querying device by id -- might be there is none?", x);
                }
            }
            return null;
        }
        /// <summary>
        /// Posts the serial numbers as a JSON array to "/devices/search". It returns the matched
        /// devices, or null on any failure or when not authenticated.
        /// </summary>
        public async Task<DeviceCollection> SearchDevices(string[] serialNumbers)
        {
            if (IsAuthenticated())
            {
                try
                {
                    var jsonRequest = JsonConvert.SerializeObject(serialNumbers);
                    var jsonResponse = await PostAsync("/devices/search", jsonRequest, acceptInternalServerError: false, timeoutSeconds: 60);
                    var responseDto = JsonConvert.DeserializeObject<DevicesListResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        var devices = new DeviceCollection();
                        foreach (var deviceDto in responseDto.Devices)
                            devices.Add(ConvertDtoToDevice(deviceDto));
                        return devices;
                    }
                }
                catch (Exception x)
                {
                    Logger.Warn($"Failed searching devices", x);
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches "/devices/{serialNumber}/history" and returns every entry as a Device. Failures
        /// are logged and give null.
        /// </summary>
        public async Task<DeviceCollection> GetDeviceHistory(string serialNumber)
        {
            if (IsAuthenticated())
            {
                try
                {
                    var jsonResponse = await GetAsync("/devices/" + serialNumber + "/history");
                    var responseDto = JsonConvert.DeserializeObject<DevicesListResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        var history = new DeviceCollection();
                        foreach (var deviceDto in responseDto.Devices)
                            history.Add(ConvertDtoToDevice(deviceDto));
                        return history;
                    }
                }
                catch (Exception x)
                {
                    Logger.Warn("Failed querying device history -- might be there is none?", x);
                }
            }
            return null;
        }
        /// <summary>
        /// Asks the backend to provision a device and returns the device it reports. There is no
        /// session check: the request is sent even when logged out, and request exceptions reach
        /// the caller. deviceProvision must be non-null.
        /// </summary>
        public async Task<Device> ProvisionDevice(DeviceProvision deviceProvision)
        {
            var requestDto = new DeviceProvisionDto()
            {
                ArticleId = deviceProvision.ArticleId,
                PurchaseOrderId = deviceProvision.PurchaseOrderId,
                PurchaseOrderLineId = deviceProvision.PurchaseOrderLineId,
                OperatorName = deviceProvision.OperatorName,
                SupplierId = deviceProvision.SupplierId,
            };

            var jsonRequest = JsonConvert.SerializeObject(requestDto);
            var jsonResponse = await PostAsync("/devices/provision", jsonRequest, acceptInternalServerError: false, timeoutSeconds: 60);
            var responseDto = JsonConvert.DeserializeObject<DevicesSubmitResponseDto>(jsonResponse);
            // Returns null if the response has no Device, because ConvertDtoToDevice returns null
            // for a null DTO.
            return ConvertDtoToDevice(responseDto.Device);
        }

        /// <summary>
        /// Like ProvisionDevice, but it also sends caller-proposed addresses to
        /// "/devices/manualprovision". A null or empty address array is sent as null.
        /// </summary>
        public async Task<Device> ManualProvisionDevice(DeviceManualProvision deviceProvision)
        {
            var proposedAddressDtos = ConvertProposedAddressesToDtos(deviceProvision?.ProposedAddresses);
            var requestDto = new DeviceManualProvisionDto()
            {
                ArticleId = deviceProvision.ArticleId,
                PurchaseOrderId = deviceProvision.PurchaseOrderId,
                PurchaseOrderLineId = deviceProvision.PurchaseOrderLineId,
                OperatorName = deviceProvision.OperatorName,
                SupplierId = deviceProvision.SupplierId,
                ProposedAddresses = proposedAddressDtos,
            };

            var jsonRequest = JsonConvert.SerializeObject(requestDto);
            var jsonResponse = await PostAsync("/devices/manualprovision", jsonRequest, acceptInternalServerError: false, timeoutSeconds: 60);
            var responseDto = JsonConvert.DeserializeObject<DevicesSubmitResponseDto>(jsonResponse);
            return ConvertDtoToDevice(responseDto.Device);
        }

        /// <summary>
        /// Sends a full device record to "/devices" and returns the device as the backend echoes
        /// it. There is no session check, and exceptions propagate. Test results and configuration
        /// travel as embedded JSON strings, the encryption key and packet as base64, and the
        /// manufacturing date as an ISO 8601 UTC string.
        /// </summary>
        public async Task<Device> SubmitDevice(Device device)
        {
            // Both helpers return null for a null or empty array, so those DTO fields are sent as
            // null.
            var testResultsJson = ConvertDeviceTestResultsToJson(device?.TestResults);
            var configSettingsJson = ConvertConfigSettingsToJson(device?.ConfigSettings);
            // The nullable byte fields Version and DeviceType are widened to int? for the DTO. A
            // null stays null.
            var requestDto = new DeviceDto()
            {
                Id = device.Id,
                Status = DeviceBase.ConvertStatus(device.Status),
                ArticleId = device.ArticleId,
                FirmwareId = device.FirmwareId,
                SupplierId = device.SupplierId,
                PurchaseOrderId = device.PurchaseOrderId,
                PurchaseOrderLineId = device.PurchaseOrderLineId,
                ManufacturingDate = device.ManufacturingDate != null ? GetIso8601UtcString(device.ManufacturingDate) : null,
                Version = (device.Version != null ? (int?)device.Version : null),
                DeviceType = (device.DeviceType != null ? (int?)device.DeviceType : null),
                ManufacturerCode = device.ManufacturerCode,
                SerialNumber = device.SerialNumber,
                ArticleNumber = device.ArticleNumber,
                EncryptionKey = device.EncryptionKey != null ? Convert.ToBase64String(device.EncryptionKey) : null,
                OperatorName = device.OperatorName,
                TestStatus = testResultsJson,
                Configuration = configSettingsJson,
                Packet = device.PacketBytes != null ? Convert.ToBase64String(device.PacketBytes) : null
            };

            var jsonRequest = JsonConvert.SerializeObject(requestDto);
            var jsonResponse = await PostAsync("/devices", jsonRequest, acceptInternalServerError: false, timeoutSeconds: 60);
            var responseDto = JsonConvert.DeserializeObject<DevicesSubmitResponseDto>(jsonResponse);
            return ConvertDtoToDevice(responseDto.Device);
        }

        /// <summary>
        /// Requests printable labels for one device on the given printer and returns just the label
        /// bodies. It returns null when not authenticated, on any logged failure, or when the
        /// backend returns no labels.
        /// </summary>
        public async Task<string[]> GetDeviceLabels(int printerId, string serialNumber)
        {
            if (IsAuthenticated())
            {
                var requestDto = new LabelsPostDeviceLabelDto()
                {
                    PrinterId = printerId,
                    SerialNumber = serialNumber,
                };

                try
                {
                    var jsonRequest = JsonConvert.SerializeObject(requestDto);
                    var jsonResponse = await PostAsync("/devicelabels", jsonRequest, acceptInternalServerError: false, timeoutSeconds: 60);
                    var responseDto = JsonConvert.DeserializeObject<LabelsPostDeviceLabelsResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        var bodies = new List<string>();
                        foreach (var label in responseDto.Labels)
                            bodies.Add(label.Body);

                        // An empty label list becomes null, not an empty array.
                        string[] bodyArray = null;
                        if (bodies.Count > 0)
                            bodyArray = bodies.ToArray();

                        return bodyArray;
                    }
                }
                catch (Exception x)
                {
                    Logger.Warn("Failed querying device labels", x);
                }
            }
            return null;
        }
        /// <summary>
        /// Same as GetDeviceLabels, but for a package covering several serial numbers, posted to
        /// "/packagelabels".
        /// </summary>
        public async Task<string[]> GetPackageLabels(int printerId, string[] serialNumbers)
        {
            if (IsAuthenticated())
            {
                var requestDto = new LabelsPostPackageLabelDto()
                {
                    PrinterId = printerId,
                    SerialNumbers = serialNumbers,
                };

                try
                {
                    var jsonRequest = JsonConvert.SerializeObject(requestDto);
                    var jsonResponse = await PostAsync("/packagelabels", jsonRequest, acceptInternalServerError: false, timeoutSeconds: 60);
                    var responseDto = JsonConvert.DeserializeObject<LabelsPostPackageLabelsResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        var bodies = new List<string>();
                        foreach (var label in responseDto.Labels)
                            bodies.Add(label.Body);

                        string[] bodyArray = null;
                        if (bodies.Count > 0)
                            bodyArray = bodies.ToArray();

                        return bodyArray;
                    }
                }
                catch (Exception x)
                {
                    Logger.Warn("Failed querying package labels", x);
                }
            }
            return null;
        }
        /// <summary>
        /// Thin wrapper that queries the serial number by article and mioty id only.
        /// </summary>
        public async Task<string> GetSerialNumberByMiotyId(int articleId, string miotyId)
        {
            return await GetSerialNumber(articleId: articleId, miotyId: miotyId);
        }
        /// <summary>
        /// Thin wrapper that queries by article, M-Bus id and M-Bus version.
        /// </summary>
        public async Task<string> GetSerialNumberByMbusId(int articleId, string mbusId, byte mbusVersion)
        {
            return await GetSerialNumber(articleId: articleId, mbusId: mbusId, mbusVersion: mbusVersion);
        }
        /// <summary>
        /// Thin wrapper that queries by article and MAC address.
        /// </summary>
        public async Task<string> GetSerialNumberByMacAddress(int articleId, string macAddress)
        {
            return await GetSerialNumber(articleId: articleId, macAddress: macAddress);
        }

        /// <summary>
        /// Asks "/serialnumber" for the serial number matching an article plus whichever
        /// identifiers are given. articleId is always sent. Each other identifier is added as a
        /// query parameter only when non-empty or non-null. For example, articleId 5, mbusId "abc"
        /// and mbusVersion 3 produce articleId=5, mbusId=abc and mbusVersion=3, with no miotyId or
        /// macAddress. Request errors propagate.
        /// </summary>
        public async Task<string> GetSerialNumber(int articleId, string mbusId = null, byte? mbusVersion = null, string miotyId = null, string macAddress = null)
        {
            if (IsAuthenticated() && User != null)
            {
                var parameters = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("articleId", $"{articleId}"),
                };
                if (!string.IsNullOrEmpty(mbusId))
                    parameters.Add(new KeyValuePair<string, string>("mbusId", mbusId));
                if (mbusVersion != null && mbusVersion.HasValue)
                    parameters.Add(new KeyValuePair<string, string>("mbusVersion", $"{mbusVersion}"));
                if (!string.IsNullOrEmpty(miotyId))
                    parameters.Add(new KeyValuePair<string, string>("miotyId", miotyId));
                if (!string.IsNullOrEmpty(macAddress))
                    parameters.Add(new KeyValuePair<string, string>("macAddress", macAddress));

                var jsonResponse = await GetAsync("/serialnumber", parameters);
                var responseDto = JsonConvert.DeserializeObject<SerialNumberResponseDto>(jsonResponse);
                if (responseDto != null)
                {
                    return responseDto.SerialNumber;
                }
            }
            return null;
        }
        #endregion Devices

        #region Mioty blueprints

        /// <summary>
        /// Cached list of mioty blueprints. It follows the same refetch-when-empty,
        /// do-not-cache-empty and return-the-cached-instance rules as the other list caches.
        /// </summary>
        public async Task<List<MiotyBlueprintListItem>> GetMiotyBlueprints(bool forceRefresh = false)
        {
            if (IsAuthenticated())
            {
                if ((CachedMiotyBlueprintListItems == null || CachedMiotyBlueprintListItems.Count == 0) || forceRefresh)
                {
                    CachedMiotyBlueprintListItems = null;
                    var jsonResponse = await GetAsync($"/miotyblueprints");
                    var responseDto = JsonConvert.DeserializeObject<MiotyBlueprintsListResponseDto>(jsonResponse);
                    if (responseDto != null)
                    {
                        var miotyBlueprints = new List<MiotyBlueprintListItem>();
                        foreach (var miotyBlueprintDto in responseDto.MiotyBlueprints)
                        {
                            var miotyBlueprint = new MiotyBlueprintListItem()
                            {
                                Id = miotyBlueprintDto.Id,
                                Name = miotyBlueprintDto.Name,
                                ArticleNumber = miotyBlueprintDto.ArticleNumber,
                                Eui = miotyBlueprintDto.Eui,
                                Vendor = miotyBlueprintDto.Vendor,
                                Version = miotyBlueprintDto.Version,
                                FirmwareVersion = miotyBlueprintDto.FirmwareVersion,
                                HardwareVersion = miotyBlueprintDto.HardwareVersion
                            };
                            miotyBlueprints.Add(miotyBlueprint);
                        }

                        if (miotyBlueprints.Count > 0)
                            CachedMiotyBlueprintListItems = miotyBlueprints;
                    }
                }

                return CachedMiotyBlueprintListItems;
            }
            return null;
        }

        /// <summary>
        /// Per-id cached blueprint detail from "/miotyblueprints/{id}". forceRefresh bypasses and
        /// then replaces the cached entry.
        /// </summary>
        public async Task<MiotyBlueprint> GetMiotyBlueprint(int? id, bool forceRefresh = false)
        {
            if (id != null && IsAuthenticated())
            {
                if (!forceRefresh && CachedMiotyBlueprints?.ContainsKey((int)id) == true)
                    return CachedMiotyBlueprints[(int)id];

                var jsonResponse = await GetAsync($"/miotyblueprints/{id}");
                var responseDto = JsonConvert.DeserializeObject<MiotyBlueprintDetailsResponseDto>(jsonResponse);
                if (responseDto != null)
                {
                    var miotyBlueprintDto = responseDto.MiotyBlueprint;
                    var miotyBlueprint = new MiotyBlueprint()
                    {
                        Id = miotyBlueprintDto.Id,
                        Name = miotyBlueprintDto.Name,
                        ArticleNumber = miotyBlueprintDto.ArticleNumber,
                        Eui = miotyBlueprintDto.Eui,
                        Vendor = miotyBlueprintDto.Vendor,
                        Version = miotyBlueprintDto.Version,
                        FirmwareVersion = miotyBlueprintDto.FirmwareVersion,
                        HardwareVersion = miotyBlueprintDto.HardwareVersion
                    };

                    if (CachedMiotyBlueprints == null)
                        CachedMiotyBlueprints = new Dictionary<int, MiotyBlueprint>();

                    CachedMiotyBlueprints[(int)id] = miotyBlueprint;

                    return miotyBlueprint;
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads the blueprint file as text and encodes it with the supplied encoding. It
        /// returns null without a session.
        /// </summary>
        public async Task<byte[]> GetMiotyBlueprintData(int miotyBlueprintId, Encoding encoding)
        {
            if (IsAuthenticated())
            {
                var responseString = await GetAsync($"/miotyblueprints/{miotyBlueprintId}/download");
                return encoding.GetBytes(responseString);
            }
            return null;
        }

        #endregion Mioty blueprints

        #region RestClient methods

        /// <summary>
        /// Single entry point for GET requests. Both RestClient exception types become a
        /// VelsavoOnlineRequestException with any error code, message and details parsed from the
        /// response body. A 401 is given the chance to end the session, and then the wrapped
        /// exception is thrown. Other exception types pass through unchanged.
        /// </summary>
        private async Task<string> GetAsync(string service, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            try
            {
                return await Client.Get(service, parameters, acceptInternalServerError, timeoutSeconds);
            }
            catch (RestClientRequestException x)
            {
                var requestException = CreateRequestException(x);
                // Must run before the throw so that the session is cleared, and
                // OnUnauthenticatedEvent raised, even when the caller swallows the exception, as
                // the device lookups do.
                HandleRequestException(requestException);
                throw requestException;
            }
            catch (RestClientCommunicationException x)
            {
                var requestException = CreateRequestException(x);
                HandleRequestException(requestException);
                throw requestException;
            }
        }

        /// <summary>
        /// POST counterpart of GetAsync with the same wrapping and 401 handling. Callers pass the
        /// JSON body already serialized.
        /// </summary>
        private async Task<string> PostAsync(string service, string jsonReq, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            try
            {
                return await Client.PostAsync(service, jsonReq, parameters, acceptInternalServerError, timeoutSeconds);
            }
            catch (RestClientRequestException x)
            {
                var requestException = CreateRequestException(x);
                HandleRequestException(requestException);
                throw requestException;
            }
            catch (RestClientCommunicationException x)
            {
                var requestException = CreateRequestException(x);
                HandleRequestException(requestException);
                throw requestException;
            }
        }

        /// <summary>
        /// Builds the wrapped exception from a request failure. If the body holds no parseable
        /// error object, code, message and details are all null and only the original exception is
        /// carried.
        /// </summary>
        private VelsavoOnlineRequestException CreateRequestException(RestClientRequestException x)
        {
            var errorDto = TryDeserializeErrorDtoFromResponse(x.ResponseBody);

            return new VelsavoOnlineRequestException(x, errorDto?.Code, errorDto?.Message, errorDto?.Details);
        }

        /// <summary>
        /// Identical to the overload above, but for communication failures. The two RestClient
        /// exception types are handled separately here.
        /// </summary>
        private VelsavoOnlineRequestException CreateRequestException(RestClientCommunicationException x)
        {
            var errorDto = TryDeserializeErrorDtoFromResponse(x.ResponseBody);

            return new VelsavoOnlineRequestException(x, errorDto?.Code, errorDto?.Message, errorDto?.Details);
        }

        /// <summary>
        /// Extracts the backend's error object from a failure body. A null, empty or whitespace
        /// body gives null without parsing. A body that is not valid JSON for ErrorResponseDto is
        /// logged at debug level and also gives null, so parsing never replaces the original
        /// failure with a JSON error.
        /// </summary>
        private ErrorDto TryDeserializeErrorDtoFromResponse(string responseBody)
        {
            if (string.IsNullOrWhiteSpace(responseBody))
                return null;

            try
            {
                var errorResponseDto = JsonConvert.DeserializeObject<ErrorResponseDto>(responseBody);

                return errorResponseDto.Error;
            }
            catch (JsonException x)
            {
                Logger.Debug("Failed deserializing online error response.", x);
            }

            return null;
        }

        #endregion RestClient methods

        #region DTO conversion methods

        /// <summary>
        /// Fills the signed-in User with name, surname, email and supplier from
        /// "/logininformation". It returns true only when the response carries a user. It throws
        /// when that user's id differs from the id taken from the token. It changes the existing
        /// User instance in place, outside the lock.
        /// </summary>
        private async Task<bool> UpdateUserWithCurrentLoginInfo()
        {
            if (IsAuthenticated() && User != null)
            {
                var jsonResponse = await GetAsync($"/logininformation");
                var responseDto = JsonConvert.DeserializeObject<LoginInformationGetResponseDto>(jsonResponse);
                if (responseDto != null)
                {
                    var userDto = responseDto.User;
                    if (userDto != null)
                    {
                        // Compares parsed Guids, so differences in letter case or formatting
                        // between the two id strings do not count as a mismatch.
                        if (!User.Id.Equals(Guid.Parse(userDto.Id)))
                            throw new Exception($"User id missmatch!");

                        var supplier = ConvertDtoToSupplier(userDto.Supplier);

                        User.Name = userDto.Name;
                        User.Surname = userDto.Surname;
                        User.EmailAddress = userDto.EmailAddress;
                        User.Supplier = supplier;

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies supplier fields one to one. A null DTO gives null.
        /// </summary>
        private Supplier ConvertDtoToSupplier(SupplierDto dto)
        {
            Supplier result = null;
            if (dto != null)
            {
                result = new Supplier()
                {
                    Id = dto.Id,
                    CompanyName = dto.CompanyName,
                    Address = dto.Address,
                    ZipCode = dto.ZipCode,
                    City = dto.City,
                    Country = dto.Country,
                    EmailAddress = dto.EmailAddress,
                    PhoneNumber = dto.PhoneNumber
                };
            }
            return result;
        }

        /// <summary>
        /// Converts a configuration template. Its settings array is null when the DTO has no
        /// settings or an empty list, and otherwise holds whatever the settings converter managed
        /// to convert.
        /// </summary>
        private ConfigurationTemplate ConvertDtoToConfigurationTemplate(ConfigurationTemplateDto dto)
        {
            ConfigurationTemplate result = null;
            if (dto != null)
            {
                ConfigurationTemplateSetting[] configTemplateSettings = null;
                if (dto.Settings?.Count > 0)
                    configTemplateSettings = ConvertDtosToConfigTemplateSettings(dto.Settings.ToArray());
                result = new ConfigurationTemplate()
                {
                    Id = dto.Id,
                    Name = dto.Name,
                    PreprogramCommandline = dto.PreprogramCommandline,
                    ProgramCommandline = dto.ProgramCommandline,
                    Fuses = dto.Fuses,
                    Lockbits = dto.Lockbits,
                    EepromSizeInBytes = dto.EepromSizeInBytes,
                    Settings = configTemplateSettings
                };
            }
            return result;
        }

        /// <summary>
        /// Converts settings in order. The first exception stops the loop, keeps the settings
        /// converted so far and logs a warning. A null array also ends up in the catch. With
        /// nothing converted it returns null rather than an empty array.
        /// </summary>
        private ConfigurationTemplateSetting[] ConvertDtosToConfigTemplateSettings(ConfigurationTemplateSettingDto[] configSettingDtos)
        {
            var result = new List<ConfigurationTemplateSetting>();
            try
            {
                foreach (var configTemplateSettingDto in configSettingDtos)
                {
                    ConfigurationTemplateSettingParent parent = null;

                    // A setting without a parent keeps a null Parent. Otherwise the parent's Id
                    // and index are copied.
                    if (configTemplateSettingDto.Parent != null)
                        parent = new ConfigurationTemplateSettingParent()
                        {
                            Id = configTemplateSettingDto.Parent.Id,
                            Index = configTemplateSettingDto.Parent.index,
                        };

                    result.Add(new ConfigurationTemplateSetting()
                    {
                        Id = configTemplateSettingDto.Id,
                        Name = configTemplateSettingDto.Name,
                        Description = configTemplateSettingDto.Description,
                        Endianness = ConfigurationTemplateSetting.ConvertEndianness(configTemplateSettingDto.Endianness),
                        Offset = configTemplateSettingDto.Offset,
                        Length = configTemplateSettingDto.Length,
                        Type = ConfigurationTemplateSetting.ConvertSettingType(configTemplateSettingDto.Type),
                        Value = configTemplateSettingDto.Value,
                        Parent = parent,
                    });
                }
            }
            catch (Exception)
            {
                Logger.Warn("Failed converting config setting DTOs into model");
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// Same conversion as the overload above, but from the legacy setting DTO shape. It is used
        /// as the fallback when JSON does not fit the current shape.
        /// </summary>
        private ConfigurationTemplateSetting[] ConvertDtosToConfigTemplateLegacySettings(ConfigurationTemplateLegacySettingDto[] configSettingDtos)
        {
            var result = new List<ConfigurationTemplateSetting>();
            try
            {
                foreach (var configTemplateSettingDto in configSettingDtos)
                {
                    ConfigurationTemplateSettingParent parent = null;

                    if (configTemplateSettingDto.Parent != null)
                        parent = new ConfigurationTemplateSettingParent()
                        {
                            Id = configTemplateSettingDto.Parent.Id,
                            Index = configTemplateSettingDto.Parent.index,
                        };

                    result.Add(new ConfigurationTemplateSetting()
                    {
                        Id = configTemplateSettingDto.Id,
                        Name = configTemplateSettingDto.Name,
                        Description = configTemplateSettingDto.Description,
                        Endianness = ConfigurationTemplateSetting.ConvertEndianness(configTemplateSettingDto.Endianness),
                        Offset = configTemplateSettingDto.Offset,
                        Length = configTemplateSettingDto.Length,
                        Type = ConfigurationTemplateSetting.ConvertSettingType(configTemplateSettingDto.Type),
                        Value = configTemplateSettingDto.Value,
                        Parent = parent,
                    });
                }
            }
            catch (Exception)
            {
                Logger.Warn("Failed converting config setting DTOs into model");
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// Serializes device configuration settings back into the DTO shape as a JSON array string,
        /// converting Type and Endianness back to their DTO forms. Null or empty input gives null.
        /// </summary>
        private string ConvertConfigSettingsToJson(ConfigurationTemplateSetting[] configSettings)
        {
            if(configSettings != null && configSettings.Length != 0)
            {
                var settingDtos = new List<ConfigurationTemplateSettingDto>();
                foreach (var setting in configSettings)
                {
                    ConfigurationTemplateSettingParentDto parent = null;

                    if (setting.Parent != null)
                        parent = new ConfigurationTemplateSettingParentDto()
                        {
                            Id = setting.Parent.Id,
                            index = setting.Parent.Index,
                        };

                    settingDtos.Add(new ConfigurationTemplateSettingDto()
                    {
                        Id = setting.Id,
                        Name = setting.Name,
                        Description = setting.Description,
                        Type = ConfigurationTemplateSetting.ConvertSettingType(setting.Type),
                        Endianness = ConfigurationTemplateSetting.ConvertEndianness(setting.Endianness),
                        Offset = setting.Offset,
                        Length = setting.Length,
                        Value = setting.Value,
                        Parent = parent
                    });
                }
                return JsonConvert.SerializeObject(settingDtos);
            }

            return null;
        }

        /// <summary>
        /// Parses a device's configuration JSON. It first tries the current DTO shape. If
        /// deserializing throws, it retries with the legacy shape, and an exception from that
        /// second attempt reaches the caller. Null or empty JSON gives null. Conversion errors
        /// after a successful parse are handled inside the typed overload and do not trigger the
        /// legacy retry.
        /// </summary>
        private ConfigurationTemplateSetting[] ConvertDtosToConfigTemplateSettings(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            try
            {
                var configSettingDtos = JsonConvert.DeserializeObject<ConfigurationTemplateSettingDto[]>(json);
                return ConvertDtosToConfigTemplateSettings(configSettingDtos);
            }
            catch
            {
                var configSettingDtos = JsonConvert.DeserializeObject<ConfigurationTemplateLegacySettingDto[]>(json);
                return ConvertDtosToConfigTemplateLegacySettings(configSettingDtos);
            }
        }

        /// <summary>
        /// Converts user credentials, including the optional external connection and its settings.
        /// Mappings is read without a null check, so a DTO without mappings throws.
        /// </summary>
        private UserCredentials ConvertDtoToUserCredentials(UserCredentialDto dto)
        {
            UserCredentials result = null;
            if (dto != null)
            {
                ExternalConnection externalConnection = null;
                if(dto.ExternalConnection != null)
                {
                    // Settings is read without a null check once an external connection is
                    // present.
                    var settings = ConvertDtosToExternalConnectionSettings(dto.ExternalConnection.Settings.ToArray());
                    externalConnection = new ExternalConnection()
                    {
                        Type = ExternalConnection.ConvertType(dto.ExternalConnection.Type),
                        Settings = settings,
                    };
                }

                result = new UserCredentials()
                {
                    Id = dto.Id,
                    Name = dto.Name,
                    Username = dto.Username,
                    Password = dto.Password,
                    PasswordType = UserCredentials.ConvertPasswordType(dto.PasswordType),
                    Mappings = new UserCredentialsMappings()
                    {
                        ManufacturerCode = dto.Mappings.ManufacturerCode,
                        IdentificationNumber = dto.Mappings.IdentificationNumber,
                        DeviceType = dto.Mappings.DeviceType,
                        Version = dto.Mappings.Version,
                    },
                    ExternalConnection = externalConnection,
                };
            }
            return result;
        }

        /// <summary>
        /// Copies name/value pairs. A failure part-way keeps the earlier pairs and logs a warning.
        /// Nothing converted gives null.
        /// </summary>
        private ExternalConnectionSetting[] ConvertDtosToExternalConnectionSettings(ExternalConnectionSettingDto[] externalConnectionSettingDtos)
        {
            var result = new List<ExternalConnectionSetting>();
            try
            {
                foreach (var settingDto in externalConnectionSettingDtos)
                {
                    result.Add(new ExternalConnectionSetting()
                    {
                        Name = settingDto.Name,
                        Value = settingDto.Value
                    });
                }
            }
            catch(Exception)
            {
                Logger.Warn("Failed converting external connection setting DTOs into model");
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// Copies certificate fields and their URLs one to one. A null DTO gives null.
        /// </summary>
        private ArticleCertificate ConvertDtoToArticleCertificate(ArticleCertificateDto dto)
        {
            ArticleCertificate result = null;
            if (dto != null)
            {
                result = new ArticleCertificate()
                {
                    Id = dto.Id,
                    Name = dto.Name,
                    RootCertificate = dto.RootCertificate,
                    RootCertificateUrl = dto.RootCertificateUrl,
                    ClientCertificate = dto.ClientCertificate,
                    ClientCertificateUrl = dto.ClientCertificateUrl,
                    ClientKeyCertificate = dto.ClientKeyCertificate,
                    ClientKeyCertificateUrl = dto.ClientKeyCertificateUrl,
                };
            }
            return result;
        }

        /// <summary>
        /// AddressTypes stays null unless the DTO has at least one address type.
        /// </summary>
        private AddressTemplate ConvertDtoToAddressTemplate(AddressTemplateDto dto)
        {
            AddressTemplate result = null;
            if (dto != null)
            {
                AddressTemplateAddressType[] addressTemplateAddressTypes = null;
                if (dto.AddressTypes?.Count > 0)
                    addressTemplateAddressTypes = ConvertDtosToAddressTemplateAddressTypes(dto.AddressTypes.ToArray());
                result = new AddressTemplate()
                {
                    Id = dto.Id,
                    Name = dto.Name,
                    IsActive = dto.IsActive,
                    AddressTypes = addressTemplateAddressTypes
                };
            }
            return result;
        }

        /// <summary>
        /// Converts address types in order, stopping at the first failure and keeping earlier
        /// items. A null or empty input, or nothing converted, gives null.
        /// </summary>
        private AddressTemplateAddressType[] ConvertDtosToAddressTemplateAddressTypes(AddressTemplateAddressTypeDto[] addressTemplateAddressTypeDtos)
        {
            var result = new List<AddressTemplateAddressType>();

            if(addressTemplateAddressTypeDtos != null && addressTemplateAddressTypeDtos.Length != 0)
            {
                try
                {
                    foreach (var addressTemplateAddressTypeDto in addressTemplateAddressTypeDtos)
                    {
                        result.Add(new AddressTemplateAddressType()
                        {
                            Type = AddressTemplateAddressType.ConvertAddressType(addressTemplateAddressTypeDto.Type),
                            Name = addressTemplateAddressTypeDto.Name,
                            Mask = addressTemplateAddressTypeDto.Mask,
                        });
                    }
                }
                catch (Exception)
                {
                    Logger.Warn("Failed converting address template address type DTOs into model");
                }
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// Copies blueprint fields one to one. A null DTO gives null. It is used for the blueprint
        /// nested inside an article detail.
        /// </summary>
        private MiotyBlueprint ConvertDtoToMiotyBlueprint(MiotyBlueprintDto dto)
        {
            MiotyBlueprint result = null;
            if (dto != null)
            {
                result = new MiotyBlueprint()
                {
                    Id = dto.Id,
                    Name = dto.Name,
                    Eui = dto.Eui,
                    ArticleNumber = dto.ArticleNumber,
                    Vendor = dto.Vendor,
                    Version = dto.Version,
                    FirmwareVersion = dto.FirmwareVersion,
                    HardwareVersion = dto.HardwareVersion
                };
            }
            return result;
        }

        /// <summary>
        /// Central DTO-to-Device conversion shared by every device call. The embedded JSON strings,
        /// address list and base64 fields are decoded first, so a malformed key or packet simply
        /// becomes null. An invalid date string throws FormatException.
        /// </summary>
        private Device ConvertDtoToDevice(DeviceDtoBase deviceDto)
        {
            if (deviceDto == null)
                return null;

            // TestStatus and Configuration are JSON strings inside the DTO, decoded by the helpers
            // below. The test-result helper returns an empty array, not null, when non-empty JSON
            // cannot be read.
            var testResults = ConvertJsonToDeviceTestResults(deviceDto.TestStatus);
            var configSettings = ConvertDtosToConfigTemplateSettings(deviceDto.Configuration);
            var allocatedAddresses = ConvertDtosToAllocatedAddresses(deviceDto.AllocatedAddresses);
            var encryptionKey = ConvertBase64ToBytes(deviceDto.EncryptionKey);
            var packet = ConvertBase64ToBytes(deviceDto.Packet);

            return new Device()
            {
                Id = deviceDto.Id,
                Status = DeviceBase.ConvertStatus(deviceDto.Status),
                SerialNumber = deviceDto.SerialNumber,
                ArticleNumber = deviceDto.ArticleNumber,
                ManufacturerCode = deviceDto.ManufacturerCode,
                DeviceType = (byte?)deviceDto.DeviceType,
                Version = (byte?)deviceDto.Version,
                ManufacturingDate = GetDateTime(deviceDto.ManufacturingDate),
                EncryptionKey = encryptionKey,
                ArticleId = deviceDto.ArticleId,
                SupplierId = deviceDto.SupplierId,
                PurchaseOrderId = deviceDto.PurchaseOrderId,
                PurchaseOrderLineId = deviceDto.PurchaseOrderLineId,
                OperatorName = deviceDto.OperatorName,
                TestResults = testResults,
                ConfigSettings = configSettings,
                AllocatedAddresses = allocatedAddresses,
                FirmwareId = deviceDto.FirmwareId,
                PacketBytes = packet,
            };
        }

        /// <summary>
        /// Decodes base64. Null, empty or invalid input all give null, because the decode exception
        /// is swallowed.
        /// </summary>
        private byte[] ConvertBase64ToBytes(string base64String)
        {
            byte[] result = null;

            if (!string.IsNullOrEmpty(base64String))
            {
                try
                {
                    result = Convert.FromBase64String(base64String);
                }
                catch (Exception) { }
            }

            return result;
        }

        /// <summary>
        /// Converts allocated addresses in order, keeping the items converted before any failure. A
        /// null or empty input, or nothing converted, gives null.
        /// </summary>
        private AllocatedAddress[] ConvertDtosToAllocatedAddresses(AllocatedAddressDto[] allocatedAddressDtos)
        {
            var result = new List<AllocatedAddress>();

            if (allocatedAddressDtos != null && allocatedAddressDtos.Length != 0)
            {
                try
                {
                    foreach (var allocatedAddressDto in allocatedAddressDtos)
                    {
                        result.Add(new AllocatedAddress()
                        {
                            Status = AllocatedAddress.ConvertStatus(allocatedAddressDto.Status),
                            AddressType = AddressTemplateAddressType.ConvertAddressType(allocatedAddressDto.AddressType),
                            AddressTypeName = allocatedAddressDto.AddressTypeName,
                            AddressTypeMask = allocatedAddressDto.AddressTypeMask,
                            Value = allocatedAddressDto.Value,
                            NumericValue = allocatedAddressDto.NumericValue,
                        });
                    }
                }
                catch (Exception)
                {
                    Logger.Warn("Failed converting allocated address DTOs into model");
                }
            }

            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// The reverse of the conversion above, with the same stop-on-first-failure,
        /// keep-earlier-items and null-for-empty rules.
        /// </summary>
        private AllocatedAddressDto[] ConvertAllocatedAddressesToDtos(AllocatedAddress[] allocatedAddresses)
        {
            var result = new List<AllocatedAddressDto>();

            if(allocatedAddresses != null && allocatedAddresses.Length != 0)
            {
                try
                {
                    foreach (var allocatedAddress in allocatedAddresses)
                    {
                        result.Add(new AllocatedAddressDto()
                        {
                            Status = AllocatedAddress.ConvertStatus(allocatedAddress.Status),
                            AddressType = AddressTemplateAddressType.ConvertAddressType(allocatedAddress.AddressType),
                            AddressTypeName = allocatedAddress.AddressTypeName,
                            AddressTypeMask = allocatedAddress.AddressTypeMask,
                            Value = allocatedAddress.Value,
                            NumericValue = allocatedAddress.NumericValue,
                        });
                    }
                }
                catch (Exception)
                {
                    Logger.Warn("Failed converting allocated address into DTOs");
                }
            }

            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// Maps proposed addresses to their DTO form, converting only type and value. A null or
        /// empty input gives null, which ManualProvisionDevice then sends as null.
        /// </summary>
        private DeviceProposedAddressDto[] ConvertProposedAddressesToDtos(DeviceProposedAddress[] proposedAddresses)
        {
            var result = new List<DeviceProposedAddressDto>();

            if (proposedAddresses != null && proposedAddresses.Length != 0)
            {
                try
                {
                    foreach (var proposedAddress in proposedAddresses)
                    {
                        result.Add(new DeviceProposedAddressDto()
                        {
                            AddressType = AddressTemplateAddressType.ConvertAddressType(proposedAddress.AddressType),
                            Value = proposedAddress.Value,
                        });
                    }
                }
                catch (Exception)
                {
                    Logger.Warn("Failed converting proposed address into DTOs");
                }
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// Serializes test results as a JSON array of comment, value and unit. Null or empty input
        /// gives null, so SubmitDevice sends no TestStatus.
        /// </summary>
        private string ConvertDeviceTestResultsToJson(DeviceTestResult[] testResults)
        {
            if(testResults != null && testResults.Length != 0)
            {
                var testResultDtos = new List<DeviceTestResultDto>();
                foreach (var testResult in testResults)
                {
                    testResultDtos.Add(new DeviceTestResultDto()
                    {
                        Comment = testResult.Comment,
                        Value = testResult.Value,
                        Unit = testResult.Unit
                    });
                }
                return JsonConvert.SerializeObject(testResultDtos);
            }

            return null;
        }

        /// <summary>
        /// Reads test results stored either as a JSON array or as a single JSON object. The array
        /// form is tried first. If that throws, the single-object form is tried and appended to the
        /// same list. Null or empty JSON gives null, while JSON that fits neither form gives an
        /// empty array.
        /// </summary>
        private DeviceTestResult[] ConvertJsonToDeviceTestResults(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            var result = new List<DeviceTestResult>();
            try
            {
                var deviceTestResultDtos = JsonConvert.DeserializeObject<DeviceTestResultDto[]>(json);
                foreach (var deviceTestResultDto in deviceTestResultDtos)
                {
                    result.Add(new DeviceTestResult()
                    {
                        Value = deviceTestResultDto.Value,
                        Unit = deviceTestResultDto.Unit,
                        Comment = deviceTestResultDto.Comment,
                    });
                }
            }
            catch (Exception)
            {
                Logger.Warn("Failed trying to process test-results as list");

                try
                {
                    var deviceTestResultDto = JsonConvert.DeserializeObject<DeviceTestResultDto>(json);
                    result.Add(new DeviceTestResult()
                    {
                        Comment = deviceTestResultDto.Comment,
                        Value = deviceTestResultDto.Value,
                        Unit = deviceTestResultDto.Unit,
                    });
                }
                catch (Exception)
                {
                    Logger.Warn("Failed trying to process test-results as single entry");
                }
            }
            // Returns any items collected before a failure together with any fallback item.
            return result.ToArray();
        }

        /// <summary>
        /// Blank input gives null. Otherwise DateTime.Parse uses the current culture and converts a
        /// string ending in "Z" to local time with Kind Local. Unparseable text throws
        /// FormatException.
        /// </summary>
        private DateTime? GetDateTime(string iso8601UtcString)
        {
            if (string.IsNullOrWhiteSpace(iso8601UtcString))
                return null;

            return DateTime.Parse(iso8601UtcString);
        }

        /// <summary>
        /// Formats a timestamp as UTC with millisecond precision, for example
        /// "yyyy-MM-ddTHH:mm:ss.fffZ". Local and Unspecified values are converted with
        /// ToUniversalTime, which treats Unspecified as local time, while Utc values are formatted
        /// as they are. Ticks below a millisecond are dropped. A null input gives an empty string.
        /// </summary>
        private string GetIso8601UtcString(DateTime? dateTime)
        {
            var result = string.Empty;

            if (dateTime?.Kind == DateTimeKind.Local || dateTime?.Kind == DateTimeKind.Unspecified)
                result = dateTime?.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");
            else if (dateTime?.Kind == DateTimeKind.Utc)
                result = dateTime?.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");

            return result;
        }

        #endregion DTO conversion methods
    }
}
