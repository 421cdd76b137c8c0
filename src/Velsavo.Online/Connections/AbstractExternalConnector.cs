/*
 * Base for connectors that push a freshly programmed device to an outside service. The constructor
 * builds a RestClient for the given API root with optional authorization, and each subclass
 * implements ProcessAsync on top of that client.
 */
using Velsavo.Online.Authorizations;
using Velsavo.Online.Models;
using log4net;
using System;
using System.Threading.Tasks;

namespace Velsavo.Online.Connections
{
    public abstract class AbstractExternalConnector
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set only in the constructor, but subclasses may still change Client.Authorization
        /// between calls.
        /// </summary>
        protected RestClient Client { get; private set; } = null;

        public AbstractExternalConnector(Uri api, AbstractAuthorization authorization = null)
        {
            Client = new RestClient(api);
            Client.Authorization = authorization;
        }

        /// <summary>
        /// Implementations receive the credentials to provision, the programmed device and its
        /// configuration template, and may use only some of them.
        /// </summary>
        public abstract Task ProcessAsync(string username, string password, Device programmedDevice, ConfigurationTemplate configTemplate);

    }
}
