/*
 * Dial-up kind, where None is 0 so an unset value means no dial-up.
 */
using System;
using Quarerio.Common.Shared;

namespace tsetup
{
	[ExcludeObfuscation]
	[Serializable]
	public enum DialUpType
	{
		[Settings("None")]
		None = 0,

		[Settings("GSM")]
		GSM = 1,

		[Settings("GPRS")]
		GPRS = 2
	}
}
