/*
 * Mirrors Windows API error codes, wait results, comm escape functions and event actions as typed
 * enums for native calls.
 */
namespace Quarerio.Common.SerialPort_IP485
{
	internal enum APIErrors : int
	{
		ERROR_FILE_NOT_FOUND			= 0x0002,
		ERROR_INVALID_NAME				= 0x007B,
		ERROR_ACCESS_DENIED				= 0x0005,
		ERROR_INVALID_HANDLE			= 0x0006,
		ERROR_IO_PENDING				= 0x03e5 
	}

	internal enum APIConstants : uint 
	{
		WAIT_OBJECT_0       = ( 0x00000000 ), 
		/// <summary>
		/// WAIT_ABANDONED and WAIT_ABANDONED_0 share 0x80, and WAIT_FAILED and INFINITE share
		/// 0xFFFFFFFF, so these values can't be told apart by name.
		/// </summary>
		WAIT_ABANDONED      = ( (0x00000080 ) + 0 ),  
		WAIT_ABANDONED_0    = ( (0x00000080 ) + 0 ),  
		WAIT_FAILED         = 0xFFFFFFFF ,
		INFINITE            = 0xFFFFFFFF,
	}

	internal enum CommEscapes : uint 
	{
		SETXOFF				= 1,
		SETXON				= 2,
		SETRTS				= 3,
		CLRRTS				= 4,
		SETDTR				= 5,
		CLRDTR				= 6,
		SETBREAK			= 8,
		CLRBREAK			= 9,
		SETIR				= 10,
		CLRIR				= 11,

	}

	internal enum EventFlags : int
	{
		EVENT_PULSE			= 0x00000001,
		EVENT_RESET			= 0x00000002,
		EVENT_SET			= 0x00000003
	}
}
