/*
 * Indexed log restricted to one record type, with its log expressions.
 */
namespace GalteZa
{
	public interface IRuntimeLog<TLogRecord> : IDorvetecCollection<TLogRecord> where TLogRecord : IRuntimeLogRecord
	{
		ILogExpressions RuntimeLogExpressions { get; }
	}
}
