/*
 * Data holder for a project's name, owner, upload time and size.
 */
namespace BrideLin
{
	public class ProjectStorageDetails
	{
		public string Name { get; set; }
		public string Owner { get; set; }
		public string UploadDateTime { get; set; }
		public double ProjectSizeInGB { get; set; }

	}
}
