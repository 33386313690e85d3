/*
 * Holds a root, its column and description as strings.
 */
namespace SelraVik.Class
{
	public class RootCol4Cs
	{
		public string Root { get;set; }
		public string Column { get; set; }
		public string RootDesc { get; set; }
	}
}
