/*
 * Whether a container is signed; a default ContainerSigningMode is Unsigned.
 */
namespace Containers
{
	enum ContainerSigningMode
	{
		Unsigned = 0,
		Signed = 1
	}
}
