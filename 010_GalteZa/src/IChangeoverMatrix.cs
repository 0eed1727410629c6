/*
 * Named matrix of from-to changeover values in DurationTimeUnit, set and read by string names or
 * by integer indexes, with a named list attached through StringList.
 */
namespace GalteZa
{
    public interface IChangeoverMatrix
    {
        string Name { get; set; }
        string Description { get; set; }

        TimeUnit DurationTimeUnit { get; set; }
        INamedList StringList { get; set; }

        void SetValue(string from, string to, double value);
        void SetValue(int from, int to, double value);
        double GetValue(string from, string to);
        double GetValue(int from, int to);
    }
}
