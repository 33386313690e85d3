namespace SelraVik.Models
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;

	/// <summary>
	/// Model for storing the units or unit options retrieved from the meta data downloaded in metav3.mcd.gz
	/// or from feed specific data contained in <feedname>.mcd.gz or <feedname>_m.mcd.gz
	/// </summary>
	public class UnitOfMeasureObj
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UnitOfMeasureObj"/> class.
		/// </summary>
		[JsonConstructorAttribute]
		public UnitOfMeasureObj()
		{ }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; set; }

		//the type of the unit available for a feed or entitlement. Type contains values like "M","Q","G" etc.
		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public string Type { get; set; }

		//This is the description of the units i.e. Megawatt Hours or Kilowatt Hours etc.
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get; set; }

		//an array of unit options
		/// <summary>
		/// Gets or sets the aliases.
		/// </summary>
		/// <value>
		/// The aliases.
		/// </value>
		public HashSet<string> Aliases { get; set; }
	}
}
