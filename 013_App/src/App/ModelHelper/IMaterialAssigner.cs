/*
 * Sets a material on a subpart reached through a list of drawing elements, with an index hint.
 */
using System.Collections.Generic;

namespace App.ModelHelper
{
	internal interface IMaterialAssigner 
	{
		void SetMaterial(IList<IDrawingElement> subpartPath, int localIndexHint, AldaLix.IMaterial material);
	}
}
