/*
 * Names a function with its namespace and a position; Empty uses null names and position -1.
 */
namespace App.Support
{
    struct FunctionReference
    {
        public string Name;
        public string Namespace;
        public int Position;
        public static readonly FunctionReference Empty = new FunctionReference() { Name = null, Namespace = null, Position = -1 };
    }
}
