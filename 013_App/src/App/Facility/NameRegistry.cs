namespace App.Facility
{
    using System.Collections.Generic;
    using System.Linq;
    using Csv;
    using Parsing;

    /// <summary>
    /// The names used in a model (its members, elements, nodes, links and the built-in function
    /// names) and the objects that carry each name. Names compare as model names do (case is
    /// ignored); one name may be carried by more than one object.
    /// </summary>
    internal class NameRegistry
    {
        private readonly Dictionary<string, List<object>> items = new Dictionary<string, List<object>>(NameComparer.Get());

        public void Register(string name, object item)
        {
            if (name == null)
            {
                return;
            }
            if (!items.TryGetValue(name, out List<object> list))
            {
                list = new List<object>();
                items[name] = list;
            }
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Removes one object from a name; the name is freed when no object carries it any more.
        /// </summary>
        public void Unregister(string name, object item)
        {
            if (name == null || !items.TryGetValue(name, out List<object> list))
            {
                return;
            }
            list.Remove(item);
            if (list.Count == 0)
            {
                items.Remove(name);
            }
        }

        public void Remove(string name, object item)
        {
            Unregister(name, item);
        }

        public void Rename(string oldName, string newName, object item)
        {
            Unregister(oldName, item);
            Register(newName, item);
        }

        /// <summary>
        /// The objects carrying this name, in the order they were registered; empty when none.
        /// </summary>
        public IEnumerable<object> GetItemsWithName(string name)
        {
            if (name != null && items.TryGetValue(name, out List<object> list))
            {
                return list.ToArray();
            }
            return Enumerable.Empty<object>();
        }

        public IEnumerable<object> FindAll(string name)
        {
            return GetItemsWithName(name);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// A name is valid when it is a well-formed identifier that nothing in the model carries
        /// yet; otherwise message says why.
        /// </summary>
        public bool IsValidIdentifier(string name, ref string message)
        {
            if (!NameValidator.TryValidateName(name, ref message))
            {
                return false;
            }
            if (items.TryGetValue(name, out List<object> list))
            {
                // Named with the class of the object that already carries the name.
                message = string.Format(NameValidator.DuplicateNameMessage, name, (list[0] as PropertyGrid.IGridObject)?.GetGridObjectClassName() ?? string.Empty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The error of a name carried by more than one object, named as IsValidIdentifier names
        /// it; null while at most one object carries it.
        /// </summary>
        internal string GetDuplicateNameError(string name)
        {
            if (name != null && items.TryGetValue(name, out List<object> list) && list.Count > 1)
            {
                return string.Format(NameValidator.DuplicateNameMessage, name, (list[0] as PropertyGrid.IGridObject)?.GetGridObjectClassName() ?? string.Empty);
            }
            return null;
        }

        /// <summary>
        /// A name nothing carries yet. With alwaysNumbered the result is always a numbered
        /// variant ("Server" gives "Server1"); otherwise a free name is kept as it is.
        /// </summary>
        public string GetUniqueName(string name, bool alwaysNumbered)
        {
            if (!alwaysNumbered && !string.IsNullOrEmpty(name) && !items.ContainsKey(name))
            {
                return name;
            }
            return NameValidator.MakeUniqueName(name, items.ContainsKey);
        }

        // The names other pieces of the model use for the same operations.

        public void Add(string name, object item) => Register(name, item);

        public string MakeUniqueName(string name, bool alwaysNumbered) => GetUniqueName(name, alwaysNumbered);
    }
}
