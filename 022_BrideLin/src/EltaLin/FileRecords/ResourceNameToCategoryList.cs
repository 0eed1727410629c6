/*
 * Serializes a list of name/category pairs as an int version, an int count, then two
 * length-prefixed strings per pair, and reads the same layout back. Reading shares one string
 * cache across the whole list. Repeated category values therefore become a single instance, while
 * names are kept as read.
 */
using System.Collections.Generic;
using System.IO;

namespace EltaLin.FileRecords
{
    public class ResourceNameToCategoryList : List<ResourceNameToCategory>
    {
        public void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(1); //version
            writer.Write(Count);
            foreach (var responseSummary in this)
            {
                responseSummary.WriteToBinary(writer);
            }
        }

        public void ReadFromBinary(BinaryReader reader)
        {
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            // Presizes the list. A negative count from a damaged stream throws here, before any
            // entry is read.
            Capacity = count;
            var stringCache = new CollectibleStringCache();
            for (var i = 0; i < count; i++)
            {
                Add(ResourceNameToCategory.CreateFromBinary(reader, stringCache));
            }
        }
    }

    public class ResourceNameToCategory
    {
        private readonly string _name;
        private readonly string _category;

        public ResourceNameToCategory(string name, string category)
        {
            _name = name;
            _category = category;
        }

        public string Name => _name;
        public string Category => _category;

        internal void WriteToBinary(BinaryWriter writer)
        {
            // Null is written as empty, so a null name or category reads back as an empty string.
            writer.Write(_name ?? string.Empty);
            writer.Write(_category ?? string.Empty);
        }

        internal static ResourceNameToCategory CreateFromBinary(BinaryReader reader, CollectibleStringCache stringCache)
        {
            var name = reader.ReadString();
            var category = reader.ReadString();
            category = stringCache.Get(category);
            return new ResourceNameToCategory(name, category);
        }
    }
}
