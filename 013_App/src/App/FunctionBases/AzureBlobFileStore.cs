/*
 * Connects the file-store add-in model to Azure Blob Storage. AzureBlobFileStore declares the
 * settings a user fills in: protocol, account name and key, shared access signature, endpoint and
 * extra options. From a filled property bag it builds an Azure connection string and wraps it in
 * an AzureBlobStoreInstance. That instance holds one BlobServiceClient and maps each location and
 * path to a container and a blob key, taking the location's first folder as the container. Uploads
 * overwrite, reads return a stream, and listings return paths relative to the location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Constraints;
using GalteZa.Extensions;

namespace App.FunctionBases
{
	internal class AzureBlobFileStore : IFileConnector
	{
        public string Name => "AzureStorageFileStore";

        public string Description => "Connect to Azure Blob Storage.\nThe first folder specified in locations on this File Store will be the container name. For example [MyFileStore]/A/B/C.txt is a reference to the file keyed to B/C.txt inside container A.";

        /// <summary>
        /// Returns the static TypeId, so every instance reports the same identifier.
        /// </summary>
        public Guid UniqueID => TypeId;

        public byte[] IconData => null;

        /// <summary>
        /// Returns IconData, so it is null as well.
        /// </summary>
        public byte[] Signature => IconData;

        public void DefineSchema(ISchemaHolder schemaHolder)
        {
            // CreateInstance reads values back by these same key strings, so a key renamed here
            // must be renamed there too.
            IListAddInProperty protocolProperty = schemaHolder.Schema.AddListProperty("DefaultEndpointsProtocol", new string[] { "https", "http" });

            protocolProperty.DisplayName = "Default Endpoints Protocol";
            // Pre-selects https; CreateInstance also falls back to https when the value is missing
            // or blank.
            protocolProperty.DefaultValue = "https";

            IStringAddInProperty accountNameProperty = schemaHolder.Schema.AddStringProperty("AccountName");

            accountNameProperty.DisplayName = "Account Name";
            accountNameProperty.Description = "The name of the account used to access the Azure Blob Store. If this is used, then Shared Access Signature should not be specified.";


            ICredentialAddInProperty accountKeyProperty = schemaHolder.Schema.AddCredentialProperty("AccountKey");

            accountKeyProperty.DisplayName = "Account Key";
            accountKeyProperty.Description = "The key for the given Account Name used to access the Azure Blob Store. If this is used, then Shared Access Signature should not be specified.";

            ICredentialAddInProperty signatureProperty = schemaHolder.Schema.AddCredentialProperty("SharedAccessSignature");
            signatureProperty.DisplayName = "Shared Access Signature";
            signatureProperty.Description = "The Shared Access Signature that grants access to a resource in a storage account. If this is used, then Account Name and Account Key should not be specified.";

            IStringAddInProperty endpointProperty = schemaHolder.Schema.AddStringProperty("BlobEndpoint");
            endpointProperty.DisplayName = "Blob Endpoint";
            endpointProperty.Description = "Endpoint of the blob store to use. Optional if using the Account Name and Account Key, required if using the Shared Access Signature.";

            IStringAddInProperty optionsProperty = schemaHolder.Schema.AddStringProperty("AdditionalOptions");
            optionsProperty.DisplayName = "Additional Options";
            optionsProperty.Description = "Any additional options that should be appended to the underlying Azure connection string.";
        }

        public ILibraryFileStore CreateInstance(IPropertyBag propertyBag)
        {
            // The null-conditional chain turns a null entry or a null Value into null, or into
            // https for the protocol.
            string protocol = propertyBag.Properties["DefaultEndpointsProtocol"]?.Value?.ToString() ?? "https";

            string accountName = propertyBag.Properties["AccountName"]?.Value?.ToString();

            string accountKey = propertyBag.Properties["AccountKey"]?.Value?.ToString();

            string sharedAccessSignature = propertyBag.Properties["SharedAccessSignature"]?.Value?.ToString();

            string blobEndpoint = propertyBag.Properties["BlobEndpoint"]?.Value?.ToString();

            string additionalOptions = propertyBag.Properties["AdditionalOptions"]?.Value?.ToString();

            // A shared access signature takes precedence: when it is set, the account name and key
            // are ignored even if they are filled in.
            if(!string.IsNullOrWhiteSpace(sharedAccessSignature))
            {
                // Signature mode has no account to derive an endpoint from, so a blank endpoint
                // fails here.
                if (string.IsNullOrWhiteSpace(blobEndpoint))
                    throw new InvalidOperationException("Must provide a value for 'Blob Endpoint' if specifying 'Shared Access Signature'");


                if (string.IsNullOrWhiteSpace(additionalOptions))
                    return new AzureBlobStoreInstance($"BlobEndpoint={blobEndpoint};SharedAccessSignature={sharedAccessSignature}");

                else
                {
                    // One trailing semicolon is dropped so the parts join cleanly: options A=1;
                    // give BlobEndpoint=…;A=1;SharedAccessSignature=….
                    if (additionalOptions.EndsWith(";"))
                        additionalOptions = additionalOptions.Substring(0, additionalOptions.Length - 1);

                    return new AzureBlobStoreInstance($"BlobEndpoint={blobEndpoint};{additionalOptions};SharedAccessSignature={sharedAccessSignature}");
                }
            }
            else
            {
                // Without a signature, both the account name and the key are required; a value of
                // only whitespace counts as missing.
                if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(accountKey))
                    throw new InvalidOperationException("Must provide values for both 'Account Name' and 'Account Key'");

                if (string.IsNullOrWhiteSpace(protocol))
                    protocol = "https";

                // Example: protocol https, account acct and key k give
                // DefaultEndpointsProtocol=https;AccountName=acct;AccountKey=k. The endpoint and
                // the options are appended after it only when they are set.
                string connectionString = $"DefaultEndpointsProtocol={protocol};AccountName={accountName};AccountKey={accountKey}";

                if (!string.IsNullOrWhiteSpace(blobEndpoint))
                    connectionString += $";BlobEndpoint={blobEndpoint}";

                if (!string.IsNullOrWhiteSpace(additionalOptions))
                    connectionString += $";{additionalOptions}";

                return new AzureBlobStoreInstance(connectionString);

            }

        }

        public static readonly Guid TypeId = new Guid("4C8AF089-4400-462E-AEF8-E944327D63B7");
    }
	/// <summary>
	/// A file store in Azure Blob Storage: the first folder of a location names the container, and
	/// the rest of the location with the path is the blob's key in it ([Store]/A/B/C.txt is the blob
	/// B/C.txt of container A).
	/// </summary>
	internal class AzureBlobStoreInstance : ILibraryFileStore
	{
		/// <summary>
		/// Created once per store from the connection string and shared by every upload, read and
		/// listing.
		/// </summary>
		private readonly BlobServiceClient client;

		public AzureBlobStoreInstance(string connectionString)
		{
			client = new BlobServiceClient(connectionString);
		}

		public void Upload(Stream stream, string location, string path)
		{
			// overwrite: true replaces a blob that already has the same key instead of failing.
			GetBlob(location, path).Upload(stream, overwrite: true);
		}

		public Stream OpenRead(string location, string path)
		{
			return GetBlob(location, path).OpenRead();
		}

		/// <summary>
		/// The paths of the blobs under the location, relative to it; without recursion only the
		/// blobs directly under it.
		/// </summary>
		public IEnumerable<string> GetPathsForLocation(string location, bool recursive)
		{
			SplitLocation(location, out string container, out string prefix);
			BlobContainerClient containerClient = client.GetBlobContainerClient(container);
			// With the '/' delimiter the listing stops at the next folder level and also returns
			// folder prefixes. With a null delimiter every blob under the prefix comes back.
			foreach (BlobHierarchyItem item in containerClient.GetBlobsByHierarchy(prefix: prefix, delimiter: recursive ? null : "/"))
			{
				// Folder-prefix items are skipped. The prefix is cut from each blob name, so
				// location A/B and blob B/C.txt yield C.txt.
				if (item.IsBlob)
					yield return item.Blob.Name.Substring(prefix.Length);
			}
		}

		private BlobClient GetBlob(string location, string path)
		{
			SplitLocation(location, out string container, out string prefix);
			// The path gets the same slash normalising and loses its leading slashes, so exactly
			// one '/' separates the prefix and the path. Location \A\B with path \C.txt gives blob
			// B/C.txt in container A.
			return client.GetBlobContainerClient(container).GetBlobClient(prefix + path.Replace('\\', '/').TrimStart('/'));
		}

		/// <summary>The container (the location's first folder) and the key prefix (the rest of it, ending in '/' unless empty).</summary>
		private static void SplitLocation(string location, out string container, out string prefix)
		{
			// Null becomes empty, backslashes become slashes and outer slashes are trimmed, so
			// /A/B/ and A\B split the same way. A null or empty location gives an empty container
			// name.
			string normalized = (location ?? string.Empty).Replace('\\', '/').Trim('/');
			int slash = normalized.IndexOf('/');
			if (slash < 0)
			{
				container = normalized;
				prefix = string.Empty;
			}
			else
			{
				container = normalized.Substring(0, slash);
				// The trailing '/' keeps a prefix from matching sibling names, so prefix B/ does
				// not match the key BC/x.
				prefix = normalized.Substring(slash + 1) + "/";
			}
		}
	}
}
