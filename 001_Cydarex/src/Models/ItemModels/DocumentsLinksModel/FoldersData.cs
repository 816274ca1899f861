/*
 * Holds only the name of a folder node.
 */
namespace Cydarex.Models.ItemModels.DocumentsLinksModel
{
    public class FoldersData
    {
        public string Name { get; set; }
    }
}
