/*
 * Holds a local upgrade file's header, filename, raw data and a separate size value.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiUpgradeLocalFile
	{
		public EnapiUpgradeLocalFileHeader Header { get; set; }
		public string Filename { get; set; }
		public byte[] Data { get; set; }
		public uint Size { get; set; }
	}
}
