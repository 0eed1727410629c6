/*
 * Pairs a material name with a GeometryType for one geometry subset. The one-argument constructor
 * uses the default kind, and Empty also has a null name.
 */
using AldaLix;

namespace App
{
	internal struct GeometryData
	{
		public string			MaterialName;
		public GeometryType		Kind;

		public GeometryData( string aMaterialName ) : this( aMaterialName, default( GeometryType ) )
		{
		}

		public GeometryData( string aMaterialName, GeometryType aKind )
		{
			MaterialName	= aMaterialName;
			Kind			= aKind;
		}

		public static readonly GeometryData Empty = new GeometryData( null );
	}
}
