namespace SelraVik.Models
{
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using MIMICShared.Model;
	using SelraVik.MPTimeSeries.Models;

	/// <summary>
	/// This class serves as an intermediary between the view (FeedControl) and viewModel (FeedControlVM).
	/// </summary>
	public class FeedControlModel : ModelBase
	{
		/// <summary>
		/// Gets or sets the feeds.
		/// </summary>
		/// <value>
		/// The feeds.
		/// </value>
		public List<string> Feeds { get; set; }

		/// <summary>
		/// Gets or sets the index of the selected feed.
		/// </summary>
		/// <value>
		/// The index of the selected feed.
		/// </value>
		public int SelectedFeedIndex { get; set; }

		/// <summary>
		/// Gets or sets the name of the selected feed.
		/// </summary>
		/// <value>
		/// The name of the selected feed.
		/// </value>
		public string SelectedFeedName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [feed control enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [feed control enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool FeedControlEnabled { get; set; }

		/// <summary>
		/// Gets or sets the feed selected row.
		/// </summary>
		/// <value>
		/// The feed selected row.
		/// </value>
		public FeedListControlRow FeedListSelectedRow { get; set; }
	}
}
