/*
 * Pairs one colour with a list of geometry buffers.
 */
using System.Collections.Generic;
using ST = AldaLix;

namespace App
{
	internal class RenderLayer
	{
		public ST.ColourValue Colour;
		public List<GeometryBuffer> Buffers = new List<GeometryBuffer>();
	};
}
