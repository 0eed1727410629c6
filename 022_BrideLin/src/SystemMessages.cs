/*
 * Numeric IDs for system conditions, and a message record pairing such an ID with title, content
 * and detail text.
 */
namespace BrideLin
{
	public class MySystemMessageIDs
	{
		public const int NoCoreLicense = 1;
		public const int TooManyExperimenters = 2;
		public const int NoDBConnection = 3;
		public const int NoDBFileStorage = 4;
		public const int TooManySchedulers = 5;
		public const int TooManyUsers = 6;
		public const int TooManyOptQuest = 7;
		public const int FileStorageTestFailed = 8;	}

	public class SystemMessage
	{
		public SystemMessage(int id, string title, string content, string detail)
		{
			Id = id;
			Title = title;
			Content = content;
			Detail = detail;
		}
		/// <summary>
		/// Private setters mean that, outside the class, the values are fixed by the constructor.
		/// </summary>
		public int Id { get; private set; }
		public string Title { get; private set; }
		public string Content { get; private set; }
		public string Detail { get; private set; }
	}

}
