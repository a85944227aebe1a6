/*
 * Frames and unframes packets on a serial port in one of two modes. With InternalPlcModem set,
 * bytes are written and read raw. Otherwise each packet gets an 8-byte header: a 24-bit CRC,
 * source and destination ids, and a length byte, followed by the payload and a 1-byte checksum.
 * ReadPacket looks for the mirrored header, in which the ids are swapped, checks its CRC, then
 * reads the payload. _outBuffer and _inBuffer keep the last frame sent and the bytes received, so
 * GetDebugMsg and RetryRequest can use them after a SendPacket/ReadPacket pair.
 */
using System;
using System.IO.Ports;
using Quarerio.Public;
using Quarerio.Public.SerialPorts;
using System.Threading;

namespace Quarerio.Energy.PLC.M225
{
    public class TransportLevel
    {
        private ushort _srcUartId;
        private ushort _dstUartId;
        public bool InternalPlcModem { get; set; }
        /// <summary>
        /// This reflects only the byte count from the latest ReadPacket or RetryRequest.
        /// </summary>
        public bool AnyBytesReceived { get { return (_count > 0); } }        
        public int ReceivePacketTimeOutMsec { get; set; }

        /// <summary>
        /// Header layout: bytes 0-2 hold the CRC24 (low byte first), 3-4 the source id, 5-6 the
        /// destination id and 7 the payload length.
        /// </summary>
        private const int HeaderSize = 8;
        private const int IntervalTimeOutMs = 10;
        private const int ReadTimeOutMs = 1000;
        private const int PlcComponentTimeOutMsec = 40000;

        private readonly byte[] _outBuffer = new byte[256];
        private int _outindex=0;
        
        private byte[] _inBuffer = new byte[512];
        private int _count;

        private readonly Stopwatch _timeOutTicker = new Stopwatch();

        /// <summary>
        /// Crc24 starts from this value and uses this polynomial. SearchHeader checks received
        /// headers with the same function, so both ends must agree on these values.
        /// </summary>
        private const int Crc24Init = 11994318, Crc24Poly = 25578747;
        
        
        public TransportLevel(ushort srcUartId, ushort dstUartId, IClient_Serial_Port_Interface port, int receivePacketTimeOutMsec)
        {
            _srcUartId = srcUartId;
            _dstUartId = dstUartId;            
            Port = port;
            ReceivePacketTimeOutMsec = receivePacketTimeOutMsec;
        }
        public void UpdateSettings(ushort srcUartId, ushort dstUartId, int receivePacketTimeOutMsec)
        {
            _srcUartId = srcUartId;
            _dstUartId = dstUartId;            
            ReceivePacketTimeOutMsec = receivePacketTimeOutMsec;
        }
        public IClient_Serial_Port_Interface Port
        {
            get { return _port; }
            set
            {
                _port = value;
                if (_port == null) return;
                _port.SetPortTimeouts(IntervalTimeOutMs, 0, ReadTimeOutMs, 0, 0xFFFFFFFF);
                // Assigning a port applies the timeouts and a fixed 38400-baud, 8-bit,
                // one-stop-bit, no-parity setup. Assigning null skips this.
                _port.SetReadPortSettings(38400, 8, StopBits.One, Parity.None, true, true, true);
            }
        }
        private IClient_Serial_Port_Interface _port;

        
        public void SendPacket(byte[] data, int index, int count)
        {   
            // In internal modem mode the data goes out unchanged, with no header or checksum, and
            // the read buffer is not cleared.
            if(InternalPlcModem)
            {
                _outindex = 0;
                Buffer.BlockCopy(data, index, _outBuffer, _outindex, count);
                _outindex += count;
            }
            else
            {       
                // Writing starts at offset 3 so that bytes 0-2 stay free for the CRC. The length
                // is cast to a byte, and header, payload and checksum must fit in 256 bytes, so
                // count must be at most 247.
                _outindex = HeaderSize - 5;
                _outBuffer[_outindex++] = (byte)(_srcUartId & 0xff);
                _outBuffer[_outindex++] = (byte)(_srcUartId >> 8);
                _outBuffer[_outindex++] = (byte)(_dstUartId & 0xff);
                _outBuffer[_outindex++] = (byte)(_dstUartId >> 8);
                _outBuffer[_outindex++] = (byte)(count);
                
                // The CRC covers the five bytes at offsets 3-7: both ids and the length.
                int crc24 = Crc24(_outBuffer, HeaderSize - 5, _outindex - (HeaderSize - 5));
                _outBuffer[0] = (byte)(crc24 & 0xFF);
                _outBuffer[1] = (byte)((crc24 >> 8) & 0xFF);
                _outBuffer[2] = (byte)((crc24 >> 16) & 0xFF);
                // A zero-length packet is a bare header with no checksum byte. ReadPacket reads
                // nothing more after such a header.
                if (count > 0)
                {
                    Buffer.BlockCopy(data, index, _outBuffer, _outindex, count);
                    _outindex += count;
                    _outBuffer[_outindex++] = Chksum(data, index, count);
                }
                // Clearing the read side before writing stops stale bytes from being taken as part
                // of the reply.
                _port.ClearReadBuffer();
            }                       
            _port.Write(_outBuffer, 0, _outindex);
        }

        public bool ReadPacket(byte[] buffer, int offset, out int incount)
        {  
            if(InternalPlcModem)
            {
                // The reply is taken as complete when two polls in a row, 20 ms apart, return the
                // same nonzero count. A change in count restarts the comparison. After 40 s
                // without that, the read fails.
                _timeOutTicker.Restart();
                incount = 0;
                while(_timeOutTicker.ElapsedMilliseconds<PlcComponentTimeOutMsec)
                {
                    Thread.Sleep(20);
                    _count = _port.Read(ref buffer, offset, buffer.Length);
                    if (_count > 0)
                    {
                        if (incount == 0 || incount != _count)
                            incount = _count;
                        else
                        {
                            incount = _count;
                            Buffer.BlockCopy(buffer, offset, _inBuffer, 0, incount);
                            return true;
                        }
                    }
                }
                return false;
            }
            //обычный режим
            incount = 0;           

            int inindex = 0;
            _count = 0;

            // Normal mode first waits until at least one full header's worth of bytes has arrived.
            if (!ReadBytesCount(inindex, ref _count, HeaderSize)) return false;
            int packetSize;
            // A failed search leaves inindex one past the last possible header start, so _count -
            // inindex + 1 always asks for one more byte. Example: 8 bytes held and no match gives
            // inindex 1; 8 bytes are then wanted from there, 7 are present, so the read waits for
            // one more. The loop ends on a timeout or when the buffer is full.
            do
            {
                packetSize = SearchHeader(ref inindex, _count);
            } while (packetSize < 0 && ReadBytesCount(inindex, ref _count, _count - inindex + 1));

            if (packetSize < 0) return false;
            // inindex now points at the payload, so this waits for the payload plus its trailing
            // checksum byte.
            if (!ReadBytesCount(inindex, ref _count, packetSize > 0 ? packetSize + 1 : 0)) return false;
            if (packetSize == 0 || Chksum(_inBuffer, inindex, packetSize) == _inBuffer[inindex + packetSize])
            {
                Buffer.BlockCopy(_inBuffer, inindex, buffer, offset + 0, packetSize);
                incount = packetSize;
                return true;
            }
            
            return false;
        }

        /// <summary> Прием указанного количества байт.
        /// </summary>
        private bool ReadBytesCount(int inindex, ref int intotalcount, int counttoreceive)
        {
            // Bytes already held from inindex count toward the goal. The stopwatch restarts on
            // every call, so the timeout applies to each wait and not to the whole packet. The
            // loop also stops before a read could overrun _inBuffer.
            int inreceivedcount = intotalcount - inindex;
            _timeOutTicker.Restart();
            while (inreceivedcount < counttoreceive && (intotalcount + (counttoreceive - inreceivedcount)) < _inBuffer.Length && _timeOutTicker.ElapsedMilliseconds < ReceivePacketTimeOutMsec)
            {
                int res = _port.Read(ref _inBuffer, inindex + inreceivedcount, _inBuffer.Length - (inindex + inreceivedcount));
                inreceivedcount += res;
                intotalcount += res;
            }
            return inreceivedcount >= counttoreceive;
        }
        private int SearchHeader(ref int inindex, int intotalcount)
        {
            while (inindex <= intotalcount - HeaderSize)
            {
                // A reply is addressed in reverse: its source is our destination id and its
                // destination is our source id.
                if (_inBuffer[inindex + 3] == (_dstUartId & 0xFF) &&
                    _inBuffer[inindex + 4] == ((_dstUartId >> 8) & 0xFF) &&
                    _inBuffer[inindex + 5] == (_srcUartId & 0xFF) &&
                    _inBuffer[inindex + 6] == ((_srcUartId >> 8) & 0xFF))
                {
                    int crc24 = _inBuffer[inindex] | (_inBuffer[inindex + 1] << 8) | (_inBuffer[inindex + 2] << 16);
                    if (crc24 == Crc24(_inBuffer, inindex + 3, HeaderSize - 3))
                    {
                        // On a match, inindex moves to the payload start and the length byte is
                        // returned. -1 means no valid header in the bytes held so far.
                        inindex += HeaderSize;
                        return _inBuffer[inindex - 1];
                    }
                }
                inindex++;
            }
            return -1;
        }

        public string GetDebugMsg()
        {
            // Gives the last sent frame and the received bytes as hex, each prefixed with its
            // length.
            return $"[{_outindex}]>>{BitConverter.ToString(_outBuffer, 0, _outindex)} [{_count}]<<{BitConverter.ToString(_inBuffer, 0, _count)}";
        }
        
        public void RetryRequest()
        {
            // The last frame is resent as is, without clearing the read buffer. The reply is read
            // and then dropped, although it still updates _inBuffer and _count.
            _port.Write(_outBuffer, 0, _outindex);
            Thread.Sleep(IntervalTimeOutMs);
            byte[] buf = new byte[255];
            int incount;
            ReadPacket(buf,0,out incount);
        }

        private static byte Chksum(byte[] buf, int index, int count)
        {
            byte sum = 0;
            while (--count >= 0) sum += buf[index + count];
            // This is the byte sum modulo 256, minus one. Bytes 01 02 give 3 - 1 = 2, and an empty
            // range gives 0xFF.
            return (byte)(sum - 1);
        }

        private static int Crc24(byte[] octets, int index, int len)
        {
            int crc = Crc24Init;
            while (--len >= 0)
            {
                // Each byte enters at bits 16-23 and is shifted out most significant bit first.
                // The polynomial is XORed in whenever bit 24 becomes set, and only the low 24 bits
                // are returned.
                crc ^= octets[index++] << 16;
                for (int i = 0; i < 8; i++)
                {
                    crc <<= 1;
                    if ((crc & 0x1000000) > 0)
                        crc ^= Crc24Poly;
                }
            }
            return crc & 0xFFFFFF;
        }

    }
}
