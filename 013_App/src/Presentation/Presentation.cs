/*
 * Defines small carriers for presentation code: Link2 pairs a grid coordinate with start and end
 * view kinds, and three EventArgs types pass one connector grid, two grids, or a grid with the
 * step that changed it. A step definition under the name "Multiple" supplies no factory and no
 * instance, but carries a settable AllowMultiple flag.
 */
using System;
using App.Tables;
using App.Tokens;

namespace Presentation
{
    internal struct Link2
    {
        private readonly App.Model2.GridCoord position;
        private readonly ViewKind start;
        private readonly ViewKind end;

        /// <summary>
        /// Builds the coordinate from x and y here; every field is readonly, so a changed link
        /// needs a new value.
        /// </summary>
        public Link2(int x, int y, ViewKind startKind, ViewKind endKind)
        {
            this.position = new App.Model2.GridCoord(x, y);
            this.start = startKind;
            this.end = endKind;
        }

        /// <summary>
        /// Readonly members let calls on a readonly struct instance skip a defensive copy.
        /// </summary>
        public readonly App.Model2.GridCoord GetPosition()
        {
            return this.position;
        }

        public readonly ViewKind GetStart()
        {
            return this.start;
        }

        public readonly ViewKind GetEnd()
        {
            return this.end;
        }
    }

    internal class ItemEventArgs : EventArgs
    {
        public readonly App.Model2.ConnectorGrid Item;

        public ItemEventArgs(App.Model2.ConnectorGrid item)
        {
            this.Item = item;
        }
    }

    internal class PairEventArgs : EventArgs
    {
        public readonly App.Model2.ConnectorGrid First;
        public readonly App.Model2.ConnectorGrid Second;

        public PairEventArgs(App.Model2.ConnectorGrid first, App.Model2.ConnectorGrid second)
        {
            this.First = first;
            this.Second = second;
        }
    }

    internal class ChangeEventArgs : EventArgs
    {
        public readonly App.Model2.ConnectorGrid Item;
        public readonly App.Tables.StepBase Source;

        public ChangeEventArgs(App.Model2.ConnectorGrid item, App.Tables.StepBase source)
        {
            this.Item = item;
            this.Source = source;
        }
    }
}

namespace App.Tokens
{
    [Dorvetec.Containers.StepNotUsed]
    internal class MultipleDefinition : App.Tables.Step2
    {
        internal MultipleDefinition(AgentStatistics.ModelContext context) : base("Multiple", context)
        {
        }

        /// <summary>
        /// Returns null, so anything built through this property gets nothing back.
        /// </summary>
        public override App.Tables.Step2 Factory
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Ignores the name and returns null for every input.
        /// </summary>
        public override App.Model.ObjectInstance CreateInstance(string name)
        {
            return null;
        }

        /// <summary>
        /// A plain public field, unlike the readonly event fields; it starts false.
        /// </summary>
        public bool AllowMultiple;
    }
}
