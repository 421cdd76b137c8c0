/*
 * Event data that carries the authenticated User; the setter is internal, so only code in this
 * assembly assigns it.
 */
using System;
using Velsavo.Online.Models;

namespace Velsavo.Online {
    public class VelsavoOnlineClientUserAuthenticatedEventArgs : EventArgs {
        public User User { get; internal set; }
        public VelsavoOnlineClientUserAuthenticatedEventArgs() : base() { }
    }
}
