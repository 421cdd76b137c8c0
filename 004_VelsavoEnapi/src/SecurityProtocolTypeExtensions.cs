namespace System.Net
{
	public static class SecurityProtocolTypeExtensions
	{
		public const SecurityProtocolType Tls12 = (SecurityProtocolType)3072;
		public const SecurityProtocolType Tls13 = (SecurityProtocolType)12288;
	}
}
