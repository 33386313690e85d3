namespace SelraVik.Models
{
	using System;
	using System.Linq;
	using Newtonsoft.Json;

	/// <summary>
	/// Data structure for storing group in favorite xml file
	/// </summary>
	public class FavoriteSymbolGroup
	{
		/// <summary>
		/// Prevents a default instance of the <see cref="FavoriteSymbolGroup" /> class from being created.
		/// </summary>
		private FavoriteSymbolGroup()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FavoriteSymbolGroup" /> class.
		/// </summary>
		/// <param name="ParentId">The parent identifier.</param>
		/// <param name="GroupId">The group identifier.</param>
		/// <param name="GroupName">Name of the group.</param>
		[JsonConstructorAttribute]
		public FavoriteSymbolGroup(string ParentId, string GroupId, string GroupName)
		{
			this.ParentId = ParentId;
			this.GroupId = GroupId;
			this.GroupName = GroupName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FavoriteSymbolGroup" /> class.
		/// </summary>
		/// <param name="ParentId">The parent identifier.</param>
		/// <param name="GroupName">Name of the group.</param>
		public FavoriteSymbolGroup(string ParentId, string GroupName)
		{
			this.ParentId = ParentId;
			// Each call gets a fresh GUID, so two groups with the same name and parent remain
			// distinct.
			this.GroupId = System.Guid.NewGuid().ToString();
			this.GroupName = GroupName;
		}

		/// <summary>
		/// Gets or sets the parent id.
		/// </summary>
		/// <value>
		/// The parent id.
		/// </value>
		public string ParentId { get; set; }

		/// <summary>
		/// Gets or sets the group id.
		/// </summary>
		/// <value>
		/// The group id.
		/// </value>
		public string GroupId { get; set; }

		/// <summary>
		/// Gets or sets the name of the group.
		/// </summary>
		/// <value>
		/// The name of the group.
		/// </value>
		public string GroupName { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is top group.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is top group; otherwise, <c>false</c>.
		/// </value>
		public bool IsTopGroup
		{
			// The top group is recognised only by its id matching ALL_SYMBOLS_GROUP_ID, not by its
			// ParentId.
			get { return this.GroupId == Class.FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is sub folder.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is sub folder; otherwise, <c>false</c>.
		/// </value>
		public bool hasSubFolder
		{
			get
			{
				// This is true for the top group and for its direct children. Deeper groups return
				// false, which limits nesting to two levels below the top.
				return this.GroupId == Class.FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID ||
					   this.ParentId == Class.FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID;
			}
		}

		/// <summary>
		/// Gets the content by folder layer.
		/// </summary>
		/// <value>
		/// The content by folder layer.
		/// </value>
		public string ContentByFolderLayer
		{
			get
			{
				// The top group offers a new group, and its children offer a new sub group. Any
				// deeper group gets an empty string.
				if (this.GroupId == Class.FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID)
				{
					return Class.FavoriteSymbolData.NEW_GROUP;
				}
				else if (this.ParentId == Class.FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID)
				{
					return Class.FavoriteSymbolData.NEW_SUB_GROUP;
				}

				return "";
			}
		}

		/// <summary>
		/// Returns the group name
		/// </summary>
		/// <returns>returns group name</returns>
		public override string ToString()
		{
			return this.GroupName;
		}
	}
}
