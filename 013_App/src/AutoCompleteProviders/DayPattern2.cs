namespace AutoCompleteProviders
{
    /// <summary>
    /// A day pattern of a model's work schedules: a named day (the periods of work in it) that
    /// schedules repeat. Expressions and schedules name it.
    /// </summary>
    internal class DayPattern2
    {
        public DayPattern2(string name)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; set; }

        public override string ToString() => Name;
    }
}
