/*
 * The two reasons the online client reports for becoming unauthenticated.
 */
namespace Velsavo.Online {
    public enum VelsavoOnlineClientUnauthenticatedReason {
        Requested,
        InvalidatedToken
    }
}
