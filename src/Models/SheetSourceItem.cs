/*
 * A list entry for a source sheet with path, shown file name, source name, order and an inclusion
 * flag defaulting to true.
 */
namespace GarroRen.Models
{
    public class SheetSourceItem
    {
        public string FilePath { get; set; }

        public string DisplayFileName { get; set; }

        public string SourceName { get; set; }

        public int Order { get; set; }

        public bool IncludeInMaster { get; set; } = true;
    }
}
