/*
 * Adapts a caller-supplied selector into an expression source: each query runs the selector on the
 * given run space and turns the elements of the resulting collection into ExpressionNumber values
 * by casting them through ElementRunSpace. Nothing is cached, so every call runs the selector
 * again and sees the current collection. A null selector or a null result gives an empty sequence,
 * a count of zero, or ExpressionNumber.alE.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dorvetec;

namespace App.Entities
{
    internal sealed class ItemProvider<TItem> : Buffering.IExpressionSource
        where TItem : global::App.Elements.ElementRunSpace?
    {
        private readonly Func<global::App.Elements.ElementRunSpace, ExpressionSupport.FM<TItem>?> itemsSelector;
        private readonly string name;
        private readonly ExpressionResultType resultTypeHint;
        private readonly ElementIconIndex iconIndex;

        public ItemProvider(string name, ElementIconIndex iconIndex, Func<global::App.Elements.ElementRunSpace, ExpressionSupport.FM<TItem>?> itemsSelector)
        {
            this.itemsSelector = itemsSelector;
            this.name = name;
            // The result type hint is fixed to ElementReference for every instance; only the name,
            // icon and selector vary.
            this.resultTypeHint = ExpressionResultType.ElementReference;
            this.iconIndex = iconIndex;
        }
        public string Name { get => this.name; }
        public ExpressionResultType ExpressionResultTypeHint { get => this.resultTypeHint; }
        public ElementIconIndex ElementIconIndex { get => this.iconIndex; }

        public bool IsValid(global::App.Elements.ElementRunSpace source) =>
            true;

        public IEnumerable<Licensing.ExpressionNumber> GetItems(global::App.Elements.ElementRunSpace source)
        {
            var items = this.itemsSelector?.Invoke(source);
            if (items != null)
            {
                int index = 0;
                // Walks by index from zero while the index is below items.a(), applying E() to
                // each element before the double cast. Because this is an iterator, the selector
                // runs only when enumeration starts, not when GetItems is called.
                while (index < items!.a())
                {
                    yield return (Licensing.ExpressionNumber)(global::App.Elements.ElementRunSpace)items!.a(index).E();
                    index = index + 1;
                }
            }
        }
        public Licensing.ExpressionNumber GetFirstItem(global::App.Elements.ElementRunSpace source)
        {
            // Any null along the chain (selector, result, B(), E()) falls back to alE instead of
            // casting null.
            var item = this.itemsSelector?.Invoke(source)?.B()?.E();
            return item == null ? Licensing.ExpressionNumber.alE : (Licensing.ExpressionNumber)(global::App.Elements.ElementRunSpace)item;
        }
        public Licensing.ExpressionNumber GetLastItem(global::App.Elements.ElementRunSpace source)
        {
            var item = this.itemsSelector?.Invoke(source)?.b()?.E();
            return item == null ? Licensing.ExpressionNumber.alE : (Licensing.ExpressionNumber)(global::App.Elements.ElementRunSpace)item;
        }
        public int GetItemCount(global::App.Elements.ElementRunSpace source)
        {
            var items = this.itemsSelector?.Invoke(source);
            return items == null ? 0 : items!.a();
        }
    }
}
