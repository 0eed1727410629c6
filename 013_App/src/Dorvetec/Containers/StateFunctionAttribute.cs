/*
 * Function-tagging attributes: StateFunctionAttribute passes a name, optional argument names and
 * an optional description to its base, and DeprecatedElementFunction marks an element function as
 * deprecated.
 */
using AddInContexts;
using System.Reflection;
using System.Resources;

namespace Dorvetec.Containers
{
    [Obfuscation(Exclude = true)]
    internal class StateFunctionAttribute : StateFunctionAttributeBase
    {
        private static ResourceManager _localizedDescriptionResourceManager;

        /// <summary>
        /// An omitted argument list or description is passed to the base as null.
        /// </summary>
        public StateFunctionAttribute(string name) : base(name, (string[])null, (string)null)
        {
        }

        public StateFunctionAttribute(string name, string description) : base(name, (string[])null, description)
        {
        }

        public StateFunctionAttribute(string name, string[] args) : base(name, args, (string)null)
        {
        }

        public StateFunctionAttribute(string name, string[] args, string description) : base(name, args, description)
        {
        }

        public override ResourceManager LocalizedDescriptionResourceManager
        {
            get
            {
                // The resource manager is fetched once and cached in a static field, so all
                // instances share it.
                if (_localizedDescriptionResourceManager == null)
                {
                    _localizedDescriptionResourceManager = ResourceStrings.HsL;
                }
                return _localizedDescriptionResourceManager;
            }
        }
    }

    [Obfuscation(Exclude = true)]
    internal class DeprecatedElementFunction : ElementFunctionAttribute
    {
        public DeprecatedElementFunction(string name) : base(name)
        {
        }

        public DeprecatedElementFunction(string name, string[] args) : base(name, args, (string)null)
        {
        }

        /// <summary>
        /// Always true, which is the only behaviour this subclass adds.
        /// </summary>
        public override bool IsDeprecated
        {
            get
            {
                return true;
            }
        }
    }
}
