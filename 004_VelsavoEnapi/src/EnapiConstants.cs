namespace Velsavo.Enapi
{
	public enum EnapiDataSource
	{
		Unknown,
		Wireless,
		Wired
	}
}
