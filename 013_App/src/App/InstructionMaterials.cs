/*
 * Holds two shared string constants: an instructions material name and a project resource key.
 */
using AldaLix;
using OgreBindingInterfaces;

namespace App
{
    class InstructionMaterials
    {
        public static readonly string InstructionsMaterial="Dorvetec/Instructions";
    }

	class ProjectResourceNames
	{
		public static readonly string ProjectResourcesKey="DRAVOTRA_RESOURCES";
    }
}
