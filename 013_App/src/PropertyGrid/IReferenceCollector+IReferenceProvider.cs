/*
 * Lists the property references an item needs and whether it may reference its parent; also
 * declares a direct or indirect kind.
 */
namespace PropertyGrid
{
	interface IReferenceProvider
	{
		bool CanReferenceParent { get; }
		PropertyReference[] ReferenceValuesNeeded();
	}

	enum ReferenceKind
	{
		Direct = 0,
		Indirect = 1
	}
}
