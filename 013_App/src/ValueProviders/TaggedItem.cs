namespace ValueProviders
{
	/// <summary>
	/// An item together with a tag that says which list or kind it came from, so items of
	/// several sources can be walked as one sequence and told apart.
	/// </summary>
	internal readonly struct TaggedItem<TValue, TType>
	{
		public TaggedItem(TValue value, TType type)
		{
			Value = value;
			Type = type;
		}

		public TValue Value { get; }

		public TType Type { get; }
	}
}
