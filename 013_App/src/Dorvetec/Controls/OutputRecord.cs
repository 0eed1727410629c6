/*
 * A flat row whose optional parent id links entry rows to summary rows, forming a tree.
 */
using System;
using System.Reflection;

namespace Dorvetec.Controls
{
   [Obfuscation(Exclude = true)]
   internal class OutputRecord
   {
      public int Id { get; set; }

      public int? ParentId { get; set; }

      public string Name { get; set; }

      public DateTime Start { get; set; }

      public DateTime End { get; set; }
   }
}
