/*
 * Sends MinInterval and MaxValue as one byte each, in the same order the inherited parser reads
 * them from the reply.
 */
using Velsavo.Enapi.Models;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiListenTimerSettings : GetEnapiListenTimerSettings
    {
        internal SetEnapiListenTimerSettings(EnapiListenTimerSettings settings)
        {
            Settings = settings;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The length of 2 matches the two bytes written; a null Settings throws here.
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MIN_LISTEN_INTERVAL, 2));
            request.WriteByte(Settings.MinInterval);
            request.WriteByte(Settings.MaxValue);

            return request.ToArray();
        }
    }
}
