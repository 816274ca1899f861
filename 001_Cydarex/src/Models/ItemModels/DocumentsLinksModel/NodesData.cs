/*
 * One node of the tree: an id, title, class name, child entries, folder details and an Expanded
 * flag that defaults to false.
 */
using System.Collections.ObjectModel;

namespace Cydarex.Models.ItemModels.DocumentsLinksModel
{
    public class NodesData
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string ClassName { get; set; }
        public ObservableCollection<ChildData> Children { get; set; }
        public FoldersData Folder { get; set; }
        public bool Expanded { get; set; }
    }
}
