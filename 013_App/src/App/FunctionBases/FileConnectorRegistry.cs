using Constraints;
using System;

namespace App.FunctionBases
{
    /// <summary>
    /// Holds a fixed set of file connectors, built once by the shared Instance.
    /// </summary>
    internal class FileConnectorRegistry : IFileConnectorCollection
    {
        private readonly IFileConnector[] connectors;

        protected FileConnectorRegistry()
        {
            connectors = new IFileConnector[]
            {
                new Xq(),
                new AzureBlobFileStore(),
                new ItemIdentifiers()
            };
        }

		public int Count
		{
			get
			{
                return connectors.Length;
			}
		}

        public IFileConnector this[int index]
		{
			get
			{
                return connectors[index];
			}
		}

		/// <summary>
		/// Returns the first connector whose UniqueID matches, or null when none does.
		/// </summary>
		public IFileConnector GetFileConnectorFor(Guid guid)
		{
            for (int i = 0; i < connectors.Length; i++)
            {
                var connector = connectors[i];
                if (connector.UniqueID == guid)
                {
                    return connector;
                }
            }
            return null;
		}

		public static readonly IFileConnectorCollection Instance = new FileConnectorRegistry();
    }
}
