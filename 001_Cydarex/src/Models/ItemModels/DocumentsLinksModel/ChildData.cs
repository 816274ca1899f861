/*
 * One child entry under a node, carrying a link or a document.
 */
namespace Cydarex.Models.ItemModels.DocumentsLinksModel
{
    public class ChildData
    {
        public string Title { get; set; }

        public string ClassName { get; set; }

        public int Id { get; set; }

        public LinksData Link { get; set; }

        public DocumentsData Document { get; set; }

        /// <summary>
        /// Uses Link's description when Link is set and otherwise Document's, so Document must be
        /// non-null whenever Link is null.
        /// </summary>
        public string Description => Link != null ? Link.Description : Document.Description;

    }
}
