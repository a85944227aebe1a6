using System;
using Quarerio.Energy.PLC.M225;

namespace Quarerio.Energy.PLC.Common
{
    /// <summary>
    /// Работа с сегментами концентратора M225 PLC II через транспортный уровень.
    /// Request: EPCL_PTYPE code, child address (UInt16, low byte first), segment number, then the
    /// command's bytes. Answer: the echoed code, then the answer's bytes. The payload of the last
    /// packet read from a segment is left in Inbuffer/Incount.
    /// </summary>
    public class M225PLCII
    {
        const int HeaderSize = 4;

        readonly TransportLevel _transport;
        readonly byte[] _outBuffer = new byte[256];
        readonly byte[] _answer = new byte[512];

        /// <summary> Данные последнего прочитанного пакета сегмента </summary>
        public byte[] Inbuffer = new byte[512];
        /// <summary> Количество байт в Inbuffer </summary>
        public int Incount;
        /// <summary> Состояние сегмента, прочитанное последним GetAnswerPacketFromSegment </summary>
        public SegmentStatus LastReadSegmentStatus;

        public M225PLCII(TransportLevel transport)
        {
            _transport = transport;
        }

        /// <summary>
        /// Задает состояние сегмента: DISABLE - сегмент не опрашивается, иначе период цикла
        /// (bit 5 and bits 6-7 as PLCII_SEG_STS reads them back).
        /// </summary>
        public EPLCIIErrorCode WriteSegmentStatus(int childAddr, byte segment, PLCII_STS_CYCLE_PERIOD period)
        {
            byte status = period == PLCII_STS_CYCLE_PERIOD.DISABLE ? (byte)0 : (byte)(0x20 | ((int)period << 6));
            int answerCount;
            return Exchange(EPCL_PTYPE.SET_SEG_STATUS, childAddr, segment, new byte[] { status }, out answerCount);
        }

        /// <summary>
        /// Записывает пакет для счетчика в сегмент; null очищает сегмент.
        /// </summary>
        public EPLCIIErrorCode PutPacketInSegment(int childAddr, byte segment, EPLCIIHostSendPacketType packetType, byte[] data)
        {
            int length = data == null ? 0 : data.Length;
            if (length > _outBuffer.Length - HeaderSize - 1)
                return EPLCIIErrorCode.InvalidArguments;
            byte[] payload = new byte[1 + length];
            payload[0] = (byte)packetType;
            if (length > 0)
                Buffer.BlockCopy(data, 0, payload, 1, length);
            int answerCount;
            return Exchange(EPCL_PTYPE.SET_SEG_REQ, childAddr, segment, payload, out answerCount);
        }

        public EPLCIIErrorCode PutPacketInSegment(int childAddr, byte segment, byte[] data)
        {
            return PutPacketInSegment(childAddr, segment, EPLCIIHostSendPacketType.FREE_PACKET, data);
        }

        /// <summary>
        /// Читает пакет, записанный в сегмент (тип и данные в Inbuffer).
        /// </summary>
        public EPLCIIErrorCode GetPacketFromSegment(int childAddr, byte segment, out EPLCIIHostSendPacketType packetType)
        {
            packetType = EPLCIIHostSendPacketType.FREE_PACKET;
            Incount = 0;
            int answerCount;
            EPLCIIErrorCode ec = Exchange(EPCL_PTYPE.GET_SEG_REQ, childAddr, segment, null, out answerCount);
            if (ec != EPLCIIErrorCode.OK)
                return ec;
            // An empty segment answers with the code alone.
            if (answerCount < 2)
                return EPLCIIErrorCode.OK;
            packetType = (EPLCIIHostSendPacketType)_answer[1];
            SetInbuffer(2, answerCount - 2);
            return EPLCIIErrorCode.OK;
        }

        /// <summary>
        /// Читает состояние сегмента и, если ответ счетчика готов, сам ответ: тип, время получения
        /// (секунды, минуты, часы, день, месяц, год - 2000) и данные в Inbuffer. Без ответа
        /// answerDt = null.
        /// </summary>
        public EPLCIIErrorCode GetAnswerPacketFromSegment(int childAddr, byte segment, out EPLCIIHostReceivePacketType packetType, out DateTime? answerDt)
        {
            packetType = EPLCIIHostReceivePacketType.FREE_PACKET;
            answerDt = null;
            Incount = 0;

            int answerCount;
            EPLCIIErrorCode ec = Exchange(EPCL_PTYPE.GET_SEG_STATUS, childAddr, segment, null, out answerCount);
            if (ec != EPLCIIErrorCode.OK)
                return ec;
            if (answerCount < 2)
                return EPLCIIErrorCode.M225NotFormatCommandData;
            PLCII_SEG_STS status = new PLCII_SEG_STS(_answer[1]);
            LastReadSegmentStatus = new SegmentStatus { childAddr = childAddr, Num = segment, Status = status.status };
            if (!status.ans_ready)
                return EPLCIIErrorCode.OK;

            ec = Exchange(EPCL_PTYPE.GET_SEG_ANS, childAddr, segment, null, out answerCount);
            if (ec != EPLCIIErrorCode.OK)
                return ec;
            if (answerCount < 8)
                return EPLCIIErrorCode.M225NotFormatCommandData;
            packetType = (EPLCIIHostReceivePacketType)_answer[1];
            try
            {
                answerDt = new DateTime(2000 + _answer[7], _answer[6], _answer[5], _answer[4], _answer[3], _answer[2]);
            }
            catch (ArgumentOutOfRangeException)
            {
                return EPLCIIErrorCode.M225NotFormatCommandData;
            }
            SetInbuffer(8, answerCount - 8);
            return EPLCIIErrorCode.OK;
        }

        void SetInbuffer(int offset, int count)
        {
            Buffer.BlockCopy(_answer, offset, Inbuffer, 0, count);
            Incount = count;
        }

        /// <summary>
        /// Sends one request and reads its answer into _answer; the answer must echo the code.
        /// </summary>
        EPLCIIErrorCode Exchange(EPCL_PTYPE code, int childAddr, byte segment, byte[] payload, out int answerCount)
        {
            answerCount = 0;
            int k = 0;
            _outBuffer[k++] = (byte)code;
            _outBuffer[k++] = (byte)(childAddr & 0xFF);
            _outBuffer[k++] = (byte)((childAddr >> 8) & 0xFF);
            _outBuffer[k++] = segment;
            if (payload != null)
            {
                Buffer.BlockCopy(payload, 0, _outBuffer, k, payload.Length);
                k += payload.Length;
            }
            _transport.SendPacket(_outBuffer, 0, k);
            if (!_transport.ReadPacket(_answer, 0, out answerCount) || answerCount < 1)
                return EPLCIIErrorCode.M225ErrorOnRead;
            if (_answer[0] != (byte)code)
                return EPLCIIErrorCode.M225InvalidCommandData;
            return EPLCIIErrorCode.OK;
        }
    }
}
