/*
 * Process states from Invalid at -1 to Expired at 19, one apart; a default ProcessState is Ok (0),
 * not Invalid, so unset values read as Ok.
 */
namespace Engine
{
	enum ProcessState
	{
		Invalid = -1,
		Ok = 0,
		Pending = 1,
		Running = 2,
		Paused = 3,
		Stopped = 4,
		Faulted = 5,
		Cancelled = 6,
		TimedOut = 7,
		Retrying = 8,
		Skipped = 9,
		Deferred = 10,
		Queued = 11,
		Blocked = 12,
		Archived = 13,
		Restored = 14,
		Locked = 15,
		Unlocked = 16,
		Signed = 17,
		Unsigned = 18,
		Expired = 19
	}
}
