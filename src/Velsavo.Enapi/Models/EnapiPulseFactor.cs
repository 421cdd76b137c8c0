/*
 * Holds a pulse factor as an unsigned 16-bit numerator and denominator.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiPulseFactor
	{
		public ushort Numerator { get; set; }
		public ushort Denominator { get; set; }
	}
}
