/*
 * Value types a target can hold: real, integer, boolean or date-time.
 */
using System;

namespace GalteZa
{
   public enum TargetType
   {
      Real,
      Integer,
      Boolean,
      DateTime
   }
}
