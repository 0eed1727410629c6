/*
 * Event data that carries an item together with its definition, both fixed at construction as
 * read-only fields.
 */
using System;
using SequenceProperties;
namespace Collections {
    internal class ItemDefinitionEventArgs : EventArgs {
        public readonly Item Item;
        public readonly ItemDefinition Definition;
        public ItemDefinitionEventArgs(Item item, ItemDefinition definition) {
            this.Item = item;
            this.Definition = definition;
        }
    }
}
