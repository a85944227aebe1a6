/*
 * Decodes single status and configuration bytes read from the M225 device into typed fields.
 * PLCII_SEG_STS splits one byte into a 4-bit segment status, two flag bits and a 2-bit cycle
 * period. PLCII_M225CONFIG reads a mode from the low nibble and a daylight-saving flag from the
 * top bit. Code() packs those two values back into a byte, and ToString gives a readable label.
 */
namespace Quarerio.Energy.PLC.M225
{
    public struct PLCII_SEG_STS
    {
        [Quarerio.Common.Shared.ExcludeObfuscation]
        public enum ESegmentStatus
        {
            EMPTY = 0,
            PENDING = 1,
            TRANSACTION = 2,
            OK = 3,
            ERROR = 4,
            T_ERROR = 5,
            R1_ERROR = 8,
            R2_ERROR = 9,
            R3_ERROR = 10,
            R4_ERROR = 11,
            R5_ERROR = 12,
            R6_ERROR = 13,
            R7_ERROR = 14,
            R8_ERROR = 15,
        }

        public ESegmentStatus status;
        public bool ans_ready;
        public bool trans_cycle;
        public PLCII_STS_CYCLE_PERIOD cyclePeriod;

        public PLCII_SEG_STS(byte sts)
        {
            // The low nibble gives the status, and values 6 and 7 have no named member. Example:
            // 0x63 (0110 0011) gives status 3 (OK), ans_ready false (bit 4), trans_cycle true (bit
            // 5) and cyclePeriod (0x63 >> 6) & 3 = 1.
            status = (ESegmentStatus)(sts & 0xf);
            ans_ready = ((sts >> 4) & 1) > 0;
            trans_cycle = ((sts >> 5) & 1) > 0;
            // When bit 5 is clear, bits 6-7 are ignored and the period is forced to DISABLE.
            if (!trans_cycle)
            {
                cyclePeriod = PLCII_STS_CYCLE_PERIOD.DISABLE;
                return;
            }
            cyclePeriod = (PLCII_STS_CYCLE_PERIOD)((sts >> 6) & 3);
        }
    }

    public struct PLCII_M225CONFIG
    {
        [Quarerio.Common.Shared.ExcludeObfuscation]
        public enum EMODE
        {
            IDLE = 0x0,
            MASTER = 0xD,
            SLAVE = 0x2,
        }

        public EMODE mode;
        public bool dstOn;

        public PLCII_M225CONFIG(byte b)
        {
            mode = (EMODE)(b & 0xF);
            // Only bit 7 is tested, because a byte shifted right by 7 is 0 or 1. Bits 4-6 are read
            // by neither field.
            dstOn = ((b >> 7) > 0);
        }

        public override string ToString()
        {
            string s = string.Empty;
            // A mode value outside the three named members adds no mode name, so the text starts
            // with the daylight-saving part.
            switch (mode)
            {
                case EMODE.IDLE:
                    s += "IDLE";
                    break;
                case EMODE.MASTER:
                    s += "MASTER";
                    break;
                case EMODE.SLAVE:
                    s += "SLAVE";
                    break;                
            }
            s += " переход з/л ";
            if (dstOn) s += "вкл";
            else
                s += "выкл";
            return s;
        }

        public byte Code()
        {
            // This is the inverse of the constructor for the fields it keeps. 0x8D decodes to
            // MASTER with DST on and encodes back to 0x8D. Bits 4-6 of the byte that was read are
            // not kept.
            return (byte)((((byte)mode) | (dstOn ? 0x80 : 0x00)));
        }
    }

}
