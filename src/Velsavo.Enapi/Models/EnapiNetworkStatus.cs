/*
 * Splits one status byte into StatusCode when it is a defined EnapiNetworkStatusCode member and
 * ErrorCode otherwise, so the constructor leaves exactly one of them set.
 */
using Velsavo.Helpers;

namespace Velsavo.Enapi.Models
{
	public class EnapiNetworkStatus
	{
		public EnapiNetworkStatusCode? StatusCode { get; set; }
		public byte? ErrorCode { get; set; }

		public EnapiNetworkStatus(byte value)
		{
			if (EnumHelper.IsValidMember<EnapiNetworkStatusCode>(value))
			{
				StatusCode = (EnapiNetworkStatusCode)value;
			}
			else
			{
				ErrorCode = value;
			}
		}

		public override string ToString()
		{
			if (StatusCode != null)
			{
				return EnumHelper.GetDescriptionFromEnumValue(StatusCode.Value);
			}
			else if (ErrorCode != null)
			{
				// For example 0x3A prints as "Error (3Ah)".
				return "Error (" + ErrorCode.Value.ToString("X2") + "h)";
			}
			return "Unknown";
		}
	}
}
