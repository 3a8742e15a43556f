/*
 * Declares log severity levels, numbered upward from VERBOSE to ERROR, and output modes.
 */
namespace Obberel
{
	public enum DEBUG_LOG_LEVEL : int
	{
		VERBOSE = 0,
		INFO = 1,
		WARN = 2,
		ERROR = 3,
	}

	public enum DEBUG_LOG_MODE : int
	{
		OFF = 0,
		LOGCAT = 1,
		FILE = 2,
		ALL = 3,
	}
}
