/*
 * Holds the array of per-MCU upgrade parameters for a bridge upgrade.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiUpgradeBridgeParams
	{
		public EnapiMcuUpgradeParams[] Mcus { get; set; }
	}
}
