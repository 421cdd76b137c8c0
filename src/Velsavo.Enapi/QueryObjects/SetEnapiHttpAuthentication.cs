/*
 * Sends the HTTP authentication flag as one byte, and the inherited parser sets Enabled from the
 * reply.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiHttpAuthentication : GetEnapiHttpAuthentication
    {
        internal SetEnapiHttpAuthentication(bool enabled)
        {
            Enabled = enabled;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_HTTP_AUTHENTICATION, 1));
            // Convert.ToByte writes true as 1 and false as 0.
            request.WriteByte(Convert.ToByte(Enabled));

            return request.ToArray();
        }
    }
}
