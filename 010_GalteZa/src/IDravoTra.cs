/*
 * Top-level contract exposing a settable name, its models and libraries, and a settable
 * source-control flag.
 */
using System;

namespace GalteZa
{
	public interface IDravoTra
	{
		String Name { get; set; }
		IModels Models { get; }
		ILibraries Libraries { get; }
		Boolean SupportSourceControl { get; set; }
	}
}
