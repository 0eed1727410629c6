/*
 * Orders names case-insensitively after removing backquotes, so quoted names sort among plain
 * ones.
 */
using System;
using System.Collections.Generic;

namespace App.Expressions3
{
  internal class ValueNameComparer : IComparer<string>
  {
    public int Compare(string x, string y)
    {
      return string.Compare(x.Replace("`", ""), y.Replace("`", ""), true);
    }
  }
}
