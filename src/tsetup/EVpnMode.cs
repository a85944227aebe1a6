/*
 * VPN start mode: None (0) is off, Direct starts it at once, and AfterGPRS waits for the GPRS
 * link.
 */
using System;
using Quarerio.Common.Shared;

namespace tsetup
{
	[ExcludeObfuscation]
	[Serializable]
	public enum EVpnMode
	{
		[Settings("Выкл.")]
		None = 0,

		[Settings("Вкл.")]
		Direct = 1,

		[Settings("Вкл. после установки GPRS соединения")]
		AfterGPRS = 2
	}
}
