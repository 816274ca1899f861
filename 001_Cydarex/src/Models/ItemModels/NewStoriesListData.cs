/*
 * Holds a title, subtitle and description string for one list row.
 */
namespace Cydarex.Models.ItemModels
{
    public class NewStoriesListData
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Description { get; set; }
    }
}
