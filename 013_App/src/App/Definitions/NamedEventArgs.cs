/*
 * Event data that carries a single string, set at construction and read back through Name().
 */
using System;
namespace App.Definitions
{
    internal class NamedEventArgs : EventArgs
    {
        private readonly string name;
        [global::System.Runtime.CompilerServices.SpecialName]
        public string Name()
        {
            return name;
        }
        public NamedEventArgs(string p_path)
        {
            name = p_path;
        }
    }
}
