/*
 * Mirrors Windows serial-port constants and one native struct so that comm settings, capabilities,
 * events and errors can be passed as typed values. Most enums are bit flags that callers OR
 * together. Others, such as parity, stop bits and the line controls, are plain index codes, and
 * nBaudRates holds literal rates. OVERLAPPED is the only marshalled type, and its layout follows
 * its field order.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Quarerio.Common.SerialPort_IP485  
{  
	#region enums
	/// <summary>
	/// Single flag value 1; public, unlike most of the capability masks here.
	/// </summary>
	[Flags]
	public enum SEP : int 
	{
		SEP_SERIALCOMM				= 0x00000001,
	}


	/// <summary>
	/// Capability bits, one per feature, so a mask can hold several at once: for example PCF_RTSCTS
	/// | PCF_XONXOFF gives 0x0012.
	/// </summary>
	[Flags]
	internal enum PCF : int 
	{
		PCF_DTRDSR					= 0x0001,
		PCF_RTSCTS					= 0x0002,
		PCF_RLSD					= 0x0004,
		PCF_PARITY_CHECK			= 0x0008,
		PCF_XONXOFF					= 0x0010,
		PCF_SETXCHAR				= 0x0020,
		PCF_TOTALTIMEOUTS			= 0x0040,
		PCF_INTTIMEOUTS				= 0x0080,
		PCF_SPECIALCHARS			= 0x0100,
		PCF_16BITMODE				= 0x0200
	}


	[Flags]
	internal enum SP : int
	{
		SP_PARITY					= 0x0001,
		SP_BAUD						= 0x0002,
		SP_DATABITS					= 0x0004,
		SP_STOPBITS					= 0x0008,
		SP_HANDSHAKING				= 0x0010,
		SP_PARITY_CHECK				= 0x0020,
		SP_RLSD						= 0x0040
	}

	/// <summary>
	/// Plain provider-type codes rather than flags; they are compared whole and never ORed.
	/// </summary>
	public enum PST : int
	{
		PST_UNSPECIFIED				= 0x00000000,
		PST_RS232					= 0x00000001,
		PST_PARALLELPORT			= 0x00000002,
		PST_RS422					= 0x00000003,
		PST_RS423					= 0x00000004,
		PST_RS449					= 0x00000005,
		PST_MODEM					= 0x00000006,
		PST_FAX						= 0x00000021,
		PST_SCANNER					= 0x00000022,
		PST_NETWORK_BRIDGE			= 0x00000100,
		PST_LAT						= 0x00000101,
		PST_TCPIP_TELNET			= 0x00000102,
		PST_X25						= 0x00000103
	}

	/// <summary>
	/// One bit per supported data width, so 0x000C means both 7 and 8 data bits are supported.
	/// </summary>
	[Flags]
	internal enum DB : int 
	{
		DATABITS_5					= 0x0001,
		DATABITS_6					= 0x0002,
		DATABITS_7					= 0x0004,
		DATABITS_8					= 0x0008,
		DATABITS_16					= 0x0010,
		DATABITS_16X				= 0x0020,
	}

	/// <summary>
	/// Stop-bit flags sit in bits 16 to 18 and parity flags in bits 24 to 28, so one int can report
	/// both without overlap.
	/// </summary>
	[Flags]
	internal enum SB : int 
	{
		STOPBITS_10					= 0x00010000,
		STOPBITS_15					= 0x00020000,
		STOPBITS_20					= 0x00040000,
		PARITY_NONE					= 0x01000000,
		PARITY_ODD					= 0x02000000,
		PARITY_EVEN					= 0x04000000,
		PARITY_MARK					= 0x08000000,
		PARITY_SPACE				= 0x10000000
	}


	/// <summary>
	/// One bit per supported speed; bit order doesn't follow speed, since BAUD_128K is 0x10000,
	/// below BAUD_115200 at 0x20000.
	/// </summary>
	[Flags]
	public enum nBaud : int 
	{
		BAUD_075					= 0x00000001,
		BAUD_110					= 0x00000002,
		BAUD_134_5					= 0x00000004,
		BAUD_150					= 0x00000008,
		BAUD_300					= 0x00000010,
		BAUD_600					= 0x00000020,
		BAUD_1200					= 0x00000040,
		BAUD_1800					= 0x00000080,
		BAUD_2400					= 0x00000100,
		BAUD_4800					= 0x00000200,
		BAUD_7200					= 0x00000400,
		BAUD_9600					= 0x00000800,
		BAUD_14400					= 0x00001000,
		BAUD_19200					= 0x00002000,
		BAUD_38400					= 0x00004000,
		BAUD_56K					= 0x00008000,
		BAUD_128K					= 0x00010000,
		BAUD_115200					= 0x00020000,
		BAUD_57600					= 0x00040000,
		BAUD_USER					= 0x10000000
	}

	/// <summary>
	/// Each value is the speed itself in bits per second, not a flag, so it can be used directly as
	/// a numeric rate.
	/// </summary>
	public enum nBaudRates : int 
	{
		CBR_110						= 110,
		CBR_300						= 300,
		CBR_600						= 600,
		CBR_1200					= 1200,
		CBR_2400					= 2400,
		CBR_4800					= 4800,
		CBR_9600					= 9600,
		CBR_14400					= 14400,
		CBR_19200					= 19200,
		CBR_38400					= 38400,
		CBR_56000					= 56000,
		CBR_57600					= 57600,
		CBR_115200					= 115200,
		CBR_128000					= 128000,
		CBR_230400					= 230400,
		CBR_256000					= 256000,
		CBR_460800					= 460800,
		CBR_921600					= 921600 
	}

	[Flags]
	internal enum CPS : uint 
	{
		COMMPROP_INITIALIZED		= 0xE73CF52E
	}



	/// <summary>
	/// Index codes from 0 to 4, not flags.
	/// </summary>
	public enum nParity : int 
	{
		none		= 0,
		odd			= 1,
		even		= 2,
		mark		= 3,
		space		= 4
	}


	/// <summary>
	/// Indexes rather than counts: two stop bits is 2, but one stop bit is 0 and one and a half is
	/// 1.
	/// </summary>
	public enum nStopBits : int 
	{
		one 			= 0,
		onePointFive	= 1,
		two				= 2
	}

	/// <summary>
	/// Flags meant to be combined: aborting and clearing both queues is 0x000F.
	/// </summary>
	[Flags]
	public enum nPurge : int 
	{
		TXABORT  = 0x0001,
		RXABORT  = 0x0002,
		TXCLEAR  = 0x0004,
		RXCLEAR  = 0x0008
	}

	/// <summary>
	/// Codes 0 to 2; only RTSControlFlows adds a fourth mode, toggle = 3.
	/// </summary>
	public enum DTRControlFlows : int
	{
		disable		= 0x00,
		enable		= 0x01,
		handshake	= 0x02
	}

	/// <summary>
	/// Sequential codes 0 to 3 that pick one handshake each, not bits to combine.
	/// </summary>
	public enum Handshake : int
	{
		none		= 0x00,
		XonXoff		= 0x01,
		CtsRts		= 0x02,
		DsrDtr		= 0x03
	}

	public enum RTSControlFlows : int
	{
		disable		= 0x00,
		enable		= 0x01,
		handshake	= 0x02,
		toggle		= 0x03
	}

	[Flags]
	public enum CommModemStatusFlags : int
	{
		MS_CTS_ON		= 0x0010,
		MS_DSR_ON		= 0x0020,
		MS_RING_ON		= 0x0040,
		MS_RLSD_ON		= 0x0080
	}

	[Flags]
	public enum CommErrorFlags : int 
	{
		RXOVER			= 0x01,
		OVERRUN			= 0x02,
		RXPARITY		= 0x04,
		FRAME			= 0x08,
		BREAK			= 0x10,
		TXFULL			= 0x100,
		IOE				= 0x400,
		MODE			= 0x8000
	}

	/// <summary>
	/// Single-bit event masks, plus three named combinations for waiting on several events at once.
	/// </summary>
	[Flags]
	public enum CommEventFlags: int	
	{
		NONE					= 0x0000,	// Unknown error
		RXCHAR      			= 0x0001,	// Any Character received
		RXFLAG					= 0x0002,	// Received certain character
		TXEMPTY					= 0x0004,	// Transmitt Queue Empty
		CTS						= 0x0008,	// CTS changed state
		DSR						= 0x0010,	// DSR changed state
		RLSD					= 0x0020,	// RLSD changed state
		BREAK					= 0x0040,	// BREAK received
		ERR						= 0x0080,	// Line status error occurred
		RING					= 0x0100,	// Ring signal detected
		PERR					= 0x0200,	// Printer error occured
		RX80FULL				= 0x0400,	// Receive buffer is 80 percent full
		EVENT1					= 0x0800,	// Provider specific event 1
		EVENT2					= 0x1000,	// Provider specific event 2
        POWER                   = 0x2000,
        /// <summary>
        /// Every single flag from RXCHAR to POWER, giving 0x3FFF.
        /// </summary>
        ALLCE                   = RXCHAR | RXFLAG | TXEMPTY | CTS | DSR | RLSD | BREAK | ERR | RING | PERR | RX80FULL | EVENT1 | EVENT2 | POWER,
        /// <summary>
        /// Leaves out TXEMPTY, PERR, RX80FULL, EVENT1, EVENT2 and POWER: 1 + 2 + 8 + 0x10 + 0x20 +
        /// 0x40 + 0x80 + 0x100 = 0x01FB.
        /// </summary>
        ALLCE_2                 = RXCHAR | RXFLAG | CTS | DSR | RLSD | BREAK | ERR | RING,
        /// <summary>
        /// ALLCE_2 plus TXEMPTY (4), giving 0x01FF.
        /// </summary>
        ALLPC                   = RXCHAR | RXFLAG | TXEMPTY | CTS | DSR | RLSD | BREAK | ERR | RING
	}

	/// <summary>
	/// Byte flags that can be combined: ContinueOnTimeout | SendCmndSecondTimeout is 0x05; None is
	/// 0.
	/// </summary>
	[Flags]
	public enum ReceiveMode : byte
	{
		None = 0x0,
		ContinueOnTimeout = 0x1,
		SendCmndFirstTimeout = 0x2,
		SendCmndSecondTimeout = 0x4
	}

	/// <summary>
	/// Sequential port-mode codes 0 to 3, picked one at a time.
	/// </summary>
	public enum RemotePortMode : int
	{
		None = 0,
		IP485Old = 1,
		IP485New = 2,		
		TCPIP = 3
	}

	#endregion

	#region Marshalled structs
	/// <summary>
	/// Sequential layout sends the fields to native code in declaration order, so reordering or
	/// retyping them changes what the native side reads.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	internal struct OVERLAPPED
	{
		internal UIntPtr	Internal;
		internal UIntPtr	InternalHigh;
		internal uint		Offset;
		internal uint		OffsetHigh;
		internal IntPtr 	hEvent; 
	} 
	#endregion
}
