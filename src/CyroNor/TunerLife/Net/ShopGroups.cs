/*
 * String names of shop groups. The VINYLS constant holds the singular "vinyl".
 */
namespace CyroNor.TunerLife.Net
{
	public class ShopGroups
	{
		public const string CARS = "cars";
		public const string PARTS = "parts";
		public const string GADGETS = "gadgets";
		public const string DISKS = "disks";
		public const string COLORS = "colors";
		public const string VINYLS = "vinyl";
	}
}
