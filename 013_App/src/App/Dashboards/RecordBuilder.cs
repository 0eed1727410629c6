/*
 * Turns schedule entries into a two-level record list. It emits one summary per distinct non-empty
 * key, spanning its entries' earliest start and latest end, then one record per entry pointing at
 * its key's summary. A single counter numbers the summaries first, in order of first key
 * appearance, and then the entries, so ids never repeat within one run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.Controls;

namespace App.Dashboards
{
   internal class RecordBuilder
   {
      public IEnumerable<OutputRecord> BuildRecords(IEnumerable<ScheduleEntry> entries)
      {
         Dictionary<string, RecordBuilder.GroupSpan> dictionary = new Dictionary<string, GroupSpan>();
         int num = 1;

         // The entries are collected once so that both passes see the same items without
         // enumerating the source twice.
         IList<ScheduleEntry> list = entries as IList<ScheduleEntry> ?? entries.ToList();
         foreach (var value in list)
         {
            if (!string.IsNullOrEmpty(value.Key))
            {
               // Keys compare case-sensitively, and a key keeps the id it gets when first seen:
               // keys A, B, A give A=1 and B=2.
               if (!dictionary.TryGetValue(value.Key, out var group))
               {
                  var newGroup = new GroupSpan();
                  newGroup.SetGroupId(num++);
                  group = newGroup;
                  dictionary[value.Key] = group;
               }

               if (value.GetStart() < group.GetEarliestStart()) group.SetEarliestStart(value.GetStart());
               if (value.GetEnd() > group.GetLatestEnd()) group.SetLatestEnd(value.GetEnd());
            }
         }

         // Summaries come before any entry, so a parent always precedes its children; the counter
         // is now one past the last group id.
         foreach (var item in dictionary)
         {
            yield return new OutputRecord
            {
               Id = item.Value.GetGroupId(),
               ParentId = null,
               Name = item.Key,
               Start = item.Value.GetEarliestStart(),
               End = item.Value.GetLatestEnd()
            };
         }

         foreach (var entry in list)
         {
            // Entries with a null or empty key are still emitted, but with no parent.
            int? parentId = null;
            if (!string.IsNullOrEmpty(entry.Key) && dictionary.TryGetValue(entry.Key, out var group))
               parentId = group.GetGroupId();

            yield return new OutputRecord
            {
               Id = num++,
               ParentId = parentId,
               Name = entry.GetName(),
               Start = entry.GetStart(),
               End = entry.GetEnd(),
            };
         }
      }

      private class GroupSpan
      {
         private int groupId;

         /// <summary>
         /// These extreme defaults make sure the first entry's dates always replace them.
         /// </summary>
         private DateTime earliestStart = DateTime.MaxValue;

         private DateTime latestEnd = DateTime.MinValue;

         public int GetGroupId()
         {
            return groupId;
         }

         public void SetGroupId(int value)
         {
            groupId = value;
         }

         public DateTime GetEarliestStart()
         {
            return earliestStart;
         }

         public void SetEarliestStart(DateTime value)
         {
            earliestStart = value;
         }

         public DateTime GetLatestEnd()
         {
            return latestEnd;
         }

         public void SetLatestEnd(DateTime value)
         {
            latestEnd = value;
         }
      }
   }
}
