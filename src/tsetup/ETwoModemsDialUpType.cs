/*
 * Splits GSM and GPRS between the internal and external modems. No member is 0.
 */
using System;
using Quarerio.Common.Shared;

namespace tsetup
{
	[ExcludeObfuscation]
	[Serializable]
	public enum ETwoModemsDialUpType
	{
		[Settings("Встр=GSM; Внеш=GPRS")]
		INT_GSM_EXT_GPRS = 1,

		[Settings("Встр=GPRS; Внеш=GSM")]
		INT_GPRS_EXT_GSM = 2
	}
}
