namespace System.Security.Authentication
{
	public static class SslProtocolsExtensions
	{
		public const SslProtocols Tls12 = (SslProtocols)3072;
		public const SslProtocols Tls13 = (SslProtocols)12288;
	}
}
