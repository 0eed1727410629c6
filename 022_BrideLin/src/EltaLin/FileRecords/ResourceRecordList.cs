/*
 * Writes a list of resource records behind version 3 and a count. When reading, it passes the
 * stored version down to each record, so entries written under versions 1 or 2 are read with their
 * older field layouts.
 */
using System.Collections.Generic;
using System.IO;

namespace EltaLin.FileRecords
{
    public class ResourceRecordList : List<ResourceRecord>
    {
        public void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(3);
            writer.Write(Count);
            foreach (var responseSummary in this)
            {
                responseSummary.WriteToBinary(writer);
            }
        }

        public void ReadFromBinary(BinaryReader reader)
        {
            // read version
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            Capacity = count;
            for (var i = 0; i < count; i++)
            {
                Add(ResourceRecord.CreateFromBinary(reader, version));
            }
        }
    }
}
