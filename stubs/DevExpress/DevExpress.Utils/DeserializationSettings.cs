// Stand-in for DevExpress Utils: DeserializationSettings, the list of classes trusted when layouts are loaded.
using System;
using System.Collections.Generic;

namespace DevExpress.Utils
{
    public static class DeserializationSettings
    {
        private static readonly HashSet<Type> trustedClasses = new HashSet<Type>();

        public static void RegisterTrustedClass(Type type)
        {
            lock (trustedClasses)
                trustedClasses.Add(type);
        }

        public static bool IsTrustedClass(Type type)
        {
            lock (trustedClasses)
                return trustedClasses.Contains(type);
        }

        /// <summary>Runs an action that loads a layout from a source the caller trusts.</summary>
        public static void InvokeTrusted(Action action) => action();
    }
}
