/*
 * Minimal contract for a neural network model: only a settable name.
 */
using System;

namespace GalteZa
{
	public interface INeuralNetworkModel
	{
		String Name { get; set; }
	}
}
