namespace App.Interop
{
	using System;
	using System.CodeDom.Compiler;

	[GeneratedCode( "Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR" )]
	internal static class NullTerminatedStringExtensions
	{
		internal static ReadOnlySpan<char> TrimNullTerminator( this ReadOnlySpan<char> value )
		{
			int index = MemoryExtensions.IndexOf<char>( value, '\0' );
			if ( index >= 0 )
			{
				return value.Slice( 0, index );
			}
			return value;
		}
	}
}
