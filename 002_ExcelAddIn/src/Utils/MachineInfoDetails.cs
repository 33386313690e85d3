/*
 * Holds machine and user environment details as settable strings with no logic; nothing here fills
 * or checks them.
 */
namespace ExcelAddIn.Utils
{
	public class MachineInfoDetails
	{
		public string ComputerName { get; set; }
		public string NetworkUsername { get; set; }
		public string Domain { get; set; }
		public string IPAddress { get; set; }
		public string MacId { get; set; }
		public string HardDriver { get; set; }
		public string OfficeVersion { get; set; }
		public string OS { get; set; }
	}
}
