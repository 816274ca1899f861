/*
 * Passes one event's data model to the event popup.
 */
using Cydarex.Models.ItemModels.EventsModel;

namespace Cydarex.Models.Parameters
{
	public class EventPageParam
	{
		public EventDataModel EventDataModel { get; set; }
	}
}
