/*
 * Pairs a reference name with an EditState value.
 */
namespace PropertyGrid
{
	struct PropertyReference
	{
		public string ReferenceName;
		public EditState ReferenceKindValue;
	}
}
