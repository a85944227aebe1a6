/*
 * Describes how to reach a metering device over one of several link types, and converts that
 * description to a compact string and back. Encode writes a type code, then the fields that type
 * uses, each followed by an underscore. Decode reverses this and rejects malformed text. Equals
 * and GetHashCode compare encoded strings, so fields the type does not use are ignored.
 * TransformKoeff is a separate holder of four float values.
 */
using System;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16LEnergy
{
    [Serializable]
    [ExcludeObfuscation]
    public class TransformKoeff
    {
        public float CurrentPrimaryWinding;
        public float CurrentSecondaryWinding;
        public float VoltagePervichnoiObmotki;
        public float VoltageVtorichnoiObmotki;
    }

    [Serializable]
    [ExcludeObfuscation]
    public class LineAddress
    {
        /// <summary>
        /// Which fields below matter depends on LineType. Serial types use ComNumber and OptoHead.
        /// RS485, INTPLC and CE832C_RS485 use RsNumber. IP485 and TCPIP use IP, TcpPort and
        /// IP485LineNumber.
        /// </summary>
        public LineType LineType;//линия связи
        public byte RsNumber;//номер аппарата в линии RS
        public string IP;//адрес контроллера rs-ip
        public ushort TcpPort;//номер порта контроллера rs-ip
        public byte IP485LineNumber;//номер линии 485 в контроллере rs-ip
        public byte ComNumber;//номер порта компьютера
        public bool OptoHead;//использовать ли оптоголовку подключенную через USB

        #region Закодировать/раскодировать

        /// <summary>
        /// Returns null for an empty string or an unknown type code. Other malformed input throws,
        /// including non-numeric or out-of-range parts rejected by Convert. For example, "2_3_"
        /// splits into "2", "3" and "" and yields RS485 with RsNumber 3.
        /// </summary>
        static public LineAddress Decode(string lineAddrStr)
        {
            if (lineAddrStr == "")
                return null;
            if (lineAddrStr.Length < 2)
                throw (new Exception());
            LineAddress ret = new LineAddress();
            // Encoded strings end with an underscore, so the last split element must be empty;
            // "2_3" fails this check.
            string[] strs = lineAddrStr.Split('_');
            if (strs[strs.Length - 1] != "")
                throw (new Exception());
            switch (Convert.ToByte(strs[0]))
            {
                case 1:
                    ret.LineType = LineType.RS232;
                    break;
                case 2:
                    ret.LineType = LineType.RS485;
                    break;
                case 3:
                    ret.LineType = LineType.IP485;
                    break;
                case 4:
                    ret.LineType = LineType.TCPIP;
                    break;
                case 5:
                    ret.LineType = LineType.INTPLC;
                    break;
                case 6:
                    ret.LineType = LineType.CE832C_RS232;
                    break;
                case 7:
                    ret.LineType = LineType.CE832C_RS485;
                    break;
                default:
                    return null;
            }


            switch (ret.LineType)
            {
                case LineType.RS232:
                case LineType.CE832C_RS232:
                    {

                        // A value of 0xFF is refused as a port number, as is an RsNumber of 0xFF
                        // below.
                        ret.ComNumber = Convert.ToByte(strs[1]);
                        if (ret.ComNumber == 0XFF)
                            throw (new Exception());
                        // The trailing underscore guarantees at least three elements, so "1_4_"
                        // gives an empty third element and OptoHead false, while "1_4_1_" gives
                        // true.
                        if (strs.Length >= 3)
                            ret.OptoHead = strs[2] == "1";
                        else
                            ret.OptoHead = false;

                    }
                    break;
                case LineType.RS485:
                case LineType.INTPLC:
                case LineType.CE832C_RS485:
                    {
                        ret.RsNumber = Convert.ToByte(strs[1]);
                        if (ret.RsNumber == 0XFF)
                            throw (new Exception());
                    }
                    break;
                case LineType.IP485:
                case LineType.TCPIP:
                    {
                        // These types need three parts plus the trailing empty one, so a shorter
                        // string throws when strs[3] is indexed. An empty IP or a port of 65535 is
                        // then rejected.
                        ret.IP = strs[1];
                        ret.TcpPort = Convert.ToUInt16(strs[2]);
                        ret.IP485LineNumber = Convert.ToByte(strs[3]);
                        if (ret.IP == "" || ret.TcpPort == 0XFFFF)
                            throw (new Exception());
                    }
                    break;
            }

            return ret;
        }
        /// <summary>
        /// A null address encodes as the empty string, which Decode turns back into null, so null
        /// survives the round trip.
        /// </summary>
        static public string Encode(LineAddress lineAddr)
        {
            if (lineAddr == null)
                return "";
            string ret = "";
            switch (lineAddr.LineType)
            {
                case LineType.RS232:
                    ret += "1";
                    break;
                case LineType.RS485:
                    ret += "2";
                    break;
                case LineType.IP485:
                    ret += "3";
                    break;
                case LineType.TCPIP:
                    ret += "4";
                    break;
                case LineType.INTPLC:
                    ret += "5";
                    break;
                case LineType.CE832C_RS232:
                    ret += "6";
                    break;
                case LineType.CE832C_RS485:
                    ret += "7";
                    break;
                default:
                    // An unlisted type writes "0" here but then throws in the next switch, so no
                    // string is ever returned for it.
                    ret += "0";
                    break;
            }
            ret += "_";
            switch (lineAddr.LineType)
            {
                case LineType.RS232:
                case LineType.CE832C_RS232:
                    {
                        // Numbers are appended in default decimal form, which Convert.ToByte and
                        // Convert.ToUInt16 in Decode parse back.
                        ret += lineAddr.ComNumber;
                        ret += "_";
                        ret += lineAddr.OptoHead ? "1" : "0";
                        ret += "_";
                    }
                    break;
                case LineType.RS485:
                case LineType.INTPLC:
                case LineType.CE832C_RS485:
                    {
                        ret += lineAddr.RsNumber;
                        ret += "_";
                    }
                    break;
                case LineType.IP485:
                case LineType.TCPIP:
                    {
                        ret += lineAddr.IP;
                        ret += "_";
                        ret += lineAddr.TcpPort;
                        ret += "_";
                        ret += lineAddr.IP485LineNumber;
                        ret += "_";
                    }
                    break;
                default:
                    throw (new Exception());
            }
            return ret;
        }
        #endregion
        public void SetDefault()
        {
            LineType = LineType.RS485;
            RsNumber = 1;
            IP = string.Empty;
            TcpPort = 0;
            IP485LineNumber = 0;
            ComNumber = 0;
        }

        public override bool Equals(object obj)
        {
            // A null obj, or one that is not a LineAddress, encodes to "". A real encoding is
            // never empty, so the result is false.
            return Encode(this) == Encode(obj as LineAddress);
        }
        public override int GetHashCode()
        {
            // Hashing the same string that Equals compares gives equal addresses equal hash codes.
            return Encode(this).GetHashCode();
        }
    }
}
