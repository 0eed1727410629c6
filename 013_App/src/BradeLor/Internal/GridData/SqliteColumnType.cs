using System;
using System.Reflection;

namespace BradeLor.Internal.GridData
{
	/// <summary>
	/// Supported column types
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum SqliteColumnType
	{
		/// <summary>
		/// Maps to a Text column type in Sqlite
		/// </summary>
		TEXT,

		/// <summary>
		/// Maps to an Integer column type in Sqlite
		/// </summary>
		INTEGER,

		/// <summary>
		/// Maps to a Real column type in Sqlite
		/// </summary>
		REAL,

		/// <summary>
		/// Maps to an Integer column type in Sqlite that is always stored as zero or one
		/// </summary>
		BOOLEAN,

		/// <summary>
		/// Maps to a Text column type in Sqlite that is saved in DateTime format
		/// </summary>
		DATETIME
	}
}
