using System;
using System.Net;
using System.Net.Sockets;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Клиент SNTP (RFC 4330): один запрос к серверу по UDP, порт 123.
    /// </summary>
    public static class NTPClient
    {
        /// <summary>
        /// The SNTP server port, fixed by the protocol.
        /// </summary>
        private const int _ntpPort = 123;
        private const int _packetLength = 48;
        private const int _receiveTimeout = 5000;
        private static readonly DateTime _epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Запрашивает время сервера. Возвращает false, если сервер не ответил, ответ не от
        /// сервера или сервер не синхронизирован; тогда serverTime = null.
        /// </summary>
        public static bool GetServerUTCTime(string serverName, out DateTime? serverTime)
        {
            // Every false return leaves serverTime null, including when an exception is thrown.
            serverTime = null;
            try
            {
                byte[] data = new byte[_packetLength];
                // LI = 0, VN = 3, Mode = 3 (client).
                data[0] = 0x1B;

                using (UdpClient client = new UdpClient())
                {
                    // When nothing arrives in 5 s, Receive throws a SocketException. The catch
                    // below turns it into a false return.
                    client.Client.ReceiveTimeout = _receiveTimeout;
                    // Connecting a UDP socket makes Receive accept datagrams only from this
                    // server.
                    client.Connect(serverName, _ntpPort);

                    // T1 is taken just before Send, so socket setup and name lookup stay out of
                    // the round trip.
                    DateTime sent = DateTime.UtcNow;
                    TimestampToData(sent, data, 40);
                    client.Send(data, data.Length);

                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] answer = client.Receive(ref remote);
                    // T4 must be read right after Receive returns, or local delay is counted as
                    // network delay.
                    DateTime received = DateTime.UtcNow;

                    if (answer == null || answer.Length < _packetLength)
                        return false;
                    if (GetMode(answer) != _Mode.Server)
                        return false;
                    if (GetLeapIndicator(answer) == _LeapIndicator.Alarm)
                        return false;
                    _Stratum stratum = GetStratum(answer);
                    if (stratum == _Stratum.Unspecified || stratum == _Stratum.Reserved)
                        return false;

                    // offset = ((T2 - T1) + (T3 - T4)) / 2
                    DateTime serverReceive = DataToTimestamp(answer, 32);
                    DateTime serverTransmit = DataToTimestamp(answer, 40);
                    // Example: T2-T1 = 150 ms and T3-T4 = 140 ms give an offset of 145 ms, so the
                    // result is T4 + 145 ms.
                    double offset = ((serverReceive - sent).TotalMilliseconds + (serverTransmit - received).TotalMilliseconds) / 2;
                    serverTime = received.AddMilliseconds(offset);
                    return true;
                }
            }
            catch (Exception ex)
            {
                BelrilixDiagnose.WriteException(string.Format("NTPClient.GetServerUTCTime, Server={0}", serverName), ex);
                return false;
            }
        }

        private static _LeapIndicator GetLeapIndicator(byte[] data)
        {
            // The top two bits carry the leap indicator. The cast relies on _LeapIndicator having
            // the wire values 0-3.
            return (_LeapIndicator)(data[0] >> 6);
        }

        private static _Mode GetMode(byte[] data)
        {
            // The low three bits carry the mode. 0, 6 and 7 fall through to Unknown and are
            // rejected.
            switch (data[0] & 0x07)
            {
                case 1: return _Mode.SymmetricActive;
                case 2: return _Mode.SymmetricPassive;
                case 3: return _Mode.Client;
                case 4: return _Mode.Server;
                case 5: return _Mode.Broadcast;
                default: return _Mode.Unknown;
            }
        }

        private static _Stratum GetStratum(byte[] data)
        {
            byte stratum = data[1];
            if (stratum == 0)
                return _Stratum.Unspecified;
            if (stratum == 1)
                return _Stratum.PrimaryReference;
            if (stratum <= 15)
                return _Stratum.SecondaryReference;
            return _Stratum.Reserved;
        }

        /// <summary>
        /// Seconds since 1900 in the first four bytes and the binary fraction in the next four,
        /// both high byte first.
        /// </summary>
        private static DateTime DataToTimestamp(byte[] data, int offset)
        {
            ulong seconds = 0;
            ulong fraction = 0;
            for (int i = 0; i < 4; i++)
            {
                seconds = (seconds << 8) | data[offset + i];
                fraction = (fraction << 8) | data[offset + 4 + i];
            }
            // The fraction is in units of 2^-32 s. For example, 0x80000000 gives 500 ms.
            double milliseconds = seconds * 1000.0 + fraction * 1000.0 / 0x100000000L;
            return _epoch.AddMilliseconds(milliseconds);
        }

        private static void TimestampToData(DateTime dateTime, byte[] data, int offset)
        {
            double milliseconds = (dateTime - _epoch).TotalMilliseconds;
            ulong seconds = (ulong)(milliseconds / 1000);
            // This is the inverse of DataToTimestamp. For example, 250 ms becomes 0x40000000.
            ulong fraction = (ulong)((milliseconds % 1000) * 0x100000000L / 1000);
            for (int i = 3; i >= 0; i--)
            {
                data[offset + i] = (byte)(seconds & 0xFF);
                data[offset + 4 + i] = (byte)(fraction & 0xFF);
                seconds >>= 8;
                fraction >>= 8;
            }
        }
    }
}
