using System;
using System.IO;
using log4net;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for setting enAPI device antenna gain
    /// </summary>
    internal class SetEnapiAntennaGain : GetEnapiAntennaGain
    {
		/// <summary>
		/// Class constructor initializing command to be sent with antenna gain setting
		/// </summary>
		/// <param name="antennaGain">Antenna gain attenuation [-15; 15] in dBi</param>
		internal SetEnapiAntennaGain(byte antennaGain) 
		{
			AntennaGain = antennaGain;
		}

        /// <summary>
        /// Returns the enAPI command bytes for requested command to set new antenna gain
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The gain byte is written unchanged as the single payload byte, and the declared
            // length 1 must stay in step with it.
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_ANTENNA_GAIN, 1));
            memoryStreamRequest.WriteByte(AntennaGain); 
            return memoryStreamRequest.ToArray();
        }

    }
}
