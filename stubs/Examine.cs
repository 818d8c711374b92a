// Stand-in for Examine, the host CMS's indexer: the types through which its indexer asks a data
// service for the rows to index.
using System.Collections.Generic;

namespace Examine
{
    public class IndexedNode
    {
        public string Type { get; set; }
        public int NodeId { get; set; }
    }
}

namespace Examine.LuceneEngine
{
    public class SimpleDataSet
    {
        public IndexedNode NodeDefinition { get; set; }
        public Dictionary<string, string> RowData { get; set; }
    }

    public interface ISimpleDataService
    {
        IEnumerable<SimpleDataSet> GetAllData(string indexType);
    }
}
