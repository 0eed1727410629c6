/*
 * Two container access modes; a default ContainerReadMode is ReadOnly.
 */
namespace Containers
{
	enum ContainerReadMode
	{
		ReadOnly = 0,
		ReadWrite = 1
	}
}
