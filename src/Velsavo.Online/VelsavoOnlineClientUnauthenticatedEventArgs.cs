/*
 * Event data that carries the reason and message when the client raises an unauthenticated event.
 */
using System;
using Velsavo.Online.Models;

namespace Velsavo.Online {
    public class VelsavoOnlineClientUnauthenticatedEventArgs : EventArgs {
        /// <summary>
        /// Both setters are internal, so only code in this assembly fills these values and event
        /// handlers can only read them.
        /// </summary>
        public VelsavoOnlineClientUnauthenticatedReason Reason { get; internal set; }
        public string Message { get; internal set; }
        public VelsavoOnlineClientUnauthenticatedEventArgs() : base() { }
    }
}
