namespace App.Support
{
    using System.ComponentModel;
    using App.Facility;
    using ValueProviders;

    /// <summary>
    /// The functions a model defines, in order. Views bind to it; expressions and auto-complete
    /// look functions up by name.
    /// </summary>
    internal class ChildQuery : BindingList<ExpressionFunctionItem>
    {
        /// <summary>
        /// The model that defines these functions.
        /// </summary>
        private readonly FacilityModel owner;

        public ChildQuery(FacilityModel owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A function put in the list belongs to the list's model.
        /// </summary>
        protected override void InsertItem(int index, ExpressionFunctionItem item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ExpressionFunctionItem item)
        {
            item.Owner = owner;
            base.SetItem(index, item);
        }

        /// <summary>
        /// The function with this name (compared as model names are), or null.
        /// </summary>
        public ExpressionFunctionItem A(string name)
        {
            foreach (ExpressionFunctionItem function in this)
            {
                if (global::Csv.NameComparer.a(function.Name, name))
                {
                    return function;
                }
            }
            return null;
        }

        /// <summary>
        /// The function with this name, or null (the same lookup as <see cref="A"/>).
        /// </summary>
        public ExpressionFunctionItem Find(string name) => A(name);

        public ExpressionFunctionItem FindByName(string name) => A(name);

        /// <summary>
        /// Puts the function at this index in place of the one there.
        /// </summary>
        public void Replace(int index, ExpressionFunctionItem function)
        {
            this[index] = function;
        }
    }
}
