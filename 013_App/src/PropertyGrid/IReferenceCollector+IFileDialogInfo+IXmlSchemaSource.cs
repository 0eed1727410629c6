/*
 * Describes a file dialog's role, starting directory and filter, and a source of XML with its
 * target schema.
 */
namespace PropertyGrid
{
	interface IFileDialogInfo
	{
		ReferenceRole Type { get; }
		string InitialDirectory { get; }
		string Filter { get; }
	}

	interface IXmlSchemaSource
	{
		GridTextSet GetXmlAndTargetXsd();
	}
}
