/*
 * Sends the ignore-duty-cycle flag under ENAPI_SET_IGNORE_DUTY_CYCLE and lets the inherited parser
 * read the device's reply into Ignored.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiIgnoreDutyCycle : GetEnapiIgnoreDutyCycle
    {
        internal SetEnapiIgnoreDutyCycle(bool ignored)
        {
            Ignored = ignored;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_SET_IGNORE_DUTY_CYCLE, 1));
            // true is written as 1 and false as 0.
            request.WriteByte(Convert.ToByte(Ignored));

            return request.ToArray();
        }
    }
}
