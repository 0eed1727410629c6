/*
 * Model item that hands its row object unchanged to the ModelItem base and adds settable StartTime
 * and EndTime values.
 */
using System;
using Annotations;
using GalteZa;
using GalteZa.Extensions;

namespace App.OwnerGantt
{
    class TimedEntry : ModelItem
    {
        public TimedEntry(object rrow) : base(rrow)
        {
            
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime StartTime { get; set; }

        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime EndTime { get; set; }
    }
}
