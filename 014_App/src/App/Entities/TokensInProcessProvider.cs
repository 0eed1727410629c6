/*
 * Exposes the tokens of a run space as an expression source by treating the run space as an
 * ArrangeContext and reading its token members. Enumeration yields only tokens whose dSI is not
 * null. Count, first and last come straight from aq(), aR() and ar() without that filter. Every
 * method casts source unchecked, so a source that is not an ArrangeContext throws
 * InvalidCastException.
 */
using System.Collections;
using System.Collections.Generic;
using Dorvetec;

namespace App.Entities
{
    internal sealed class TokensInProcessProvider : Buffering.IExpressionSource
    {
        /// <summary>
        /// Name, hint and icon are the same for every instance: ElementReference results shown with
        /// the Token icon.
        /// </summary>
        private readonly string name = "Tokens In Process";
        private readonly ExpressionResultType resultTypeHint = ExpressionResultType.ElementReference;
        private readonly ElementIconIndex iconIndex = ElementIconIndex.Token;

        public string Name { get => this.name; }
        public ExpressionResultType ExpressionResultTypeHint { get => this.resultTypeHint; }
        public ElementIconIndex ElementIconIndex { get => this.iconIndex; }

        public bool IsValid(global::App.Elements.ElementRunSpace source) =>
            true;

        public IEnumerable<Licensing.ExpressionNumber> GetItems(global::App.Elements.ElementRunSpace source)
        {
            // The enumerator is disposed in the finally block, so stopping enumeration early still
            // releases it.
            var enumerator = ((Elements.ArrangeContext)(object)source!).aT();
            try
            {
                while (enumerator.MoveNext())
                {
                    var token = enumerator.Current;
                    if (token.dSI != null)
                    {
                        yield return (Licensing.ExpressionNumber)(global::App.Elements.ElementRunSpace)token;
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
        }
        public Licensing.ExpressionNumber GetFirstItem(global::App.Elements.ElementRunSpace source)
        {
            var token = ((Elements.ArrangeContext)(object)source!).aR();
            // A null token gives ExpressionNumber.alE, the same fallback ItemProvider uses for
            // first and last.
            return token == null ? Licensing.ExpressionNumber.alE : (Licensing.ExpressionNumber)(global::App.Elements.ElementRunSpace)token;
        }
        public Licensing.ExpressionNumber GetLastItem(global::App.Elements.ElementRunSpace source)
        {
            var token = ((Elements.ArrangeContext)(object)source!).ar();
            return token == null ? Licensing.ExpressionNumber.alE : (Licensing.ExpressionNumber)(global::App.Elements.ElementRunSpace)token;
        }
        public int GetItemCount(global::App.Elements.ElementRunSpace source) =>
            ((Elements.ArrangeContext)(object)source!).aq();
    }
}
