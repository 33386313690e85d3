/*
 * Holds two process-wide static lists; each ADXRTDTopic adds itself to Topics when constructed.
 */
namespace ObroVik.RTD {
	using System.Collections;

	#region ADXTopicCollection
	internal class ADXTopicCollection {

	#region Public fields
	public static readonly ArrayList Topics = new ArrayList();
	public static readonly SortedList TopicsID = new SortedList();
	#endregion

	}
	#endregion
}
