/*
 * Builds and parses the byte frames exchanged over a shared line: RK_Frame_Center writes marker
 * and data frames addressed to a TK and pulls frames sent by a TK out of a receive buffer, while
 * RK_Frame_Terminal does the same for frames written by and read from the terminal side. Both
 * frame kinds carry a network number, a control byte whose low three bits give the path length and
 * whose higher bits hold flags, a path of addresses, then an optional date-time or a big-endian
 * length with a payload, and a CRC. The CRC is built by an RK_CRC16 owned by each instance and is
 * written high byte first. The parsers remove consumed or rejected bytes from the front of the
 * caller's buffer, so they are meant to be called again as more data arrives.
 */
using System;
using System.Collections.Generic;
using Quarerio.Public.Routines;


namespace Quarerio.TK_16L.RK
{
    /// <summary>
    /// Фрейм для TK
    /// </summary>
    public class RK_Frame_Center
    {

        /// <summary>
        /// Начало фрейма
        /// </summary>
        string FrameBegin = "" + ((char)0) + ((char)0) + ((char)0x16) + ((char)2);

        /// <summary>
        /// Конец фрейма
        /// </summary>
        string FrameEnd = "" + ((char)3) + ((char)3);

        /// <summary>
        /// суммаCRC16
        /// </summary>
        RK_CRC16 crc16 = new RK_CRC16();

        /// <summary>
        /// Конструктор
        /// </summary>
        public RK_Frame_Center()
              : base()
        {

        }



        /// <summary>
        /// Для получения маркера с терминалом для связи с терминалом
        /// </summary>
        /// <param name="NumberOfNet">номер сети</param>
        /// <param name="ANumTK">номер ТК</param>
        /// <param name="path_TK">список ТК - ретранслятор(Null - сообщение терминалу)</param>
        /// <param name="Market_DT">Дата-время</param>
        public ByteString GetMarkerForTK(byte NumberOfNet, byte ANumTK, ByteString path_TK, DateTime? Market_DT)
        {
            // The frame opens with the four FrameBegin bytes; the CRC later skips exactly these,
            // so it covers everything from the network number onward.
            ByteString Marker = new ByteString();
            Marker.Add(FrameBegin, 0, FrameBegin.Length);
            byte Control_Code = 0;
            // A zero terminator is appended to path_TK before its length is read, so the control
            // code and both branches below count that terminator.
            path_TK.Add(0);
            // The control byte stores the path length plus one in its low bits and sets 0x08 to
            // mark a marker; 0x60 is used when a date-time follows and 0x20 when it does not. For
            // example, an empty path_TK becomes [0] of length 1, giving 0x62 | 0x08 = 0x6A with a
            // date, or 0x2A without.
            if (Market_DT != null)
                Control_Code = (byte)((0x60 + path_TK.Length + 1) | 0x8);
            else
                Control_Code = (byte)((0x20 + path_TK.Length + 1) | 0x8);
            // Length 1 means path_TK held only the added terminator, so the TK number goes
            // straight after the control byte: net, code, ANumTK, 0.
            if (path_TK.Length == 1)
            {
                Marker.Add(NumberOfNet);
                Marker.Add(Control_Code);
                Marker.Add(ANumTK);
                Marker.Add(path_TK);
            }
            else
            {
                // With a relay path, its first entry goes right after the control byte, and ANumTK
                // moves to the end just before the zero. For path [5,7] the bytes are net, 0x6C,
                // 5, 7, ANumTK, 0, and the four bytes after the control byte match its low bits 4.
                byte NumTK_Indetificator = path_TK[0];
                ByteString path_TK_without_Identification_Field = new ByteString();
                ByteString Path = new ByteString();
                //удаляем первый символ
                path_TK_without_Identification_Field.Add(path_TK);
                // The copy loses both its first entry, written separately as the identifier, and
                // the terminator added above, which is written again after ANumTK.
                path_TK_without_Identification_Field.Remove(0, 1);
                //удаляем последний символ
                path_TK_without_Identification_Field.Remove((int)(path_TK_without_Identification_Field.Length - 1), 1);

                Path.Add(path_TK_without_Identification_Field);
                Path.Add(ANumTK);
                Path.Add(0x00); //последний идентиф - символ
                Marker.Add(NumberOfNet);
                Marker.Add(Control_Code);
                Marker.Add(NumTK_Indetificator);
                Marker.Add(Path);
            }

            // The date-time takes six bytes: day, month, two-digit year, hour, minute, second.
            // RK_Frame_Terminal.GetMessageFrom_Efir reads them in this order and adds 2000 to the
            // year.
            if (Market_DT != null)
            {
                Marker.Add((byte)Market_DT.Value.Day); //день
                Marker.Add((byte)Market_DT.Value.Month); //месяц
                int i;
                // Subtracting 100 until the value drops below 100 keeps the last two digits of a
                // non-negative year, so 2024 is written as 24.
                for (i = Market_DT.Value.Year; i >= 100; i = i - 100) ;
                Marker.Add((byte)i);
                Marker.Add((byte)Market_DT.Value.Hour);
                Marker.Add((byte)Market_DT.Value.Minute); //минуты
                Marker.Add((byte)Market_DT.Value.Second); //секунды
            }
            // The CRC is taken over every byte written so far after FrameBegin, and it is then
            // appended high byte first, before the two FrameEnd bytes.
            ushort crc = crc16.GetCrcString(Marker.SubArray(this.FrameBegin.Length, (int)(Marker.Length - this.FrameBegin.Length)), (int)(Marker.Length - this.FrameBegin.Length));

            Marker.Add((byte)(crc >> 8));
            Marker.Add((byte)(crc & 0xff));

            Marker.Add(FrameEnd, 0, FrameEnd.Length);

            return Marker;
        }


        /// <summary>
        /// Для фрейма с терминалом для связи с терминалом
        /// </summary>
        /// <param name="NumberOfNet">номер сети</param>
        /// <param name="ANumTK">номер ТК</param>
        /// <param name="path_TK">список ТК - ретранслятор(Null - сообщение терминалу)</param>
        /// <param name="AMessage">Фрейм от терминала</param>
        /// <returns>Фрейм для ТК</returns>
        public ByteString GetMessageForTK(byte NumberOfNet, byte ANumTK, ByteString path_TK, ByteString AMessage, ref UInt16 obvazka_Len)
        {
            // The layout is FrameBegin, network number, control byte, path, two-byte big-endian
            // payload length, payload, CRC, FrameEnd. This frame has no marker flag.
            ByteString Result = new ByteString();

            Result.Add(FrameBegin, 0, FrameBegin.Length); ;
            byte Control_Code = 0;
            // Reset first so the caller sees 0 if anything below throws before the final length is
            // known.
            obvazka_Len = 0;
            ByteString path = new ByteString();
            // The written path is the relay list, then ANumTK, then a zero terminator, so it is
            // two bytes longer than path_TK.
            path.Add(path_TK);
            path.Add(ANumTK);
            path.Add(0x00);

            // 0x20 with the path length in the low bits; +2 counts ANumTK and the terminator. A
            // one-entry relay list gives 0x23.
            Control_Code = (byte)(0x20 + (byte)path_TK.Length + 2);

            Result.Add(NumberOfNet);
            Result.Add(Control_Code);
            Result.Add(path);

            // The payload length is split into high and low bytes; only its low 16 bits fit.
            Result.Add((byte)(AMessage.Length >> 8));
            Result.Add((byte)(AMessage.Length & 0xff));

            Result.Add(AMessage);
            // As in GetMarkerForTK, the CRC starts after the four FrameBegin bytes and ends after
            // the payload.
            ushort crc = crc16.GetCrcString(Result.SubArray(this.FrameBegin.Length, (int)(Result.Length - this.FrameBegin.Length)), (int)(Result.Length - this.FrameBegin.Length));
            Result.Add((byte)(crc >> 8));
            Result.Add((byte)(crc & 0xff));
            Result.Add(FrameEnd, 0, FrameEnd.Length);
            // Returns the number of framing bytes around the payload. With a one-entry relay list
            // this is 4 begin + 1 net + 1 code + 3 path + 2 length + 2 CRC + 2 end = 15.
            obvazka_Len = (ushort)(Result.Length - AMessage.Length);

            return Result;
        }


        /// <summary>
        /// Контрольный код нормальный
        /// </summary>
        private bool Correct_Control_Code(byte b, ref byte Len_Path, ref bool flMarker, bool Retrans_Frame)
        {

            Retrans_Frame = false;
            // Fewer than two path bytes is rejected before any output is set, so Len_Path and
            // flMarker keep their previous values in that case.
            if ((b & 0x07) < 2) return false;
            Len_Path = (byte)(b & 0x7);
            // Bit 0x08 marks a marker frame. Len_Path and flMarker are set before the flag checks,
            // so a caller still gets them when the byte is rejected for bits 0x80, 0x10, 0x40 or
            // 0x20.
            flMarker = ((b & 0x8) > 0);
            if ((b & 0x80) > 0) return false; //контрольный бит  (0x80), (0x40) - 0
            if ((b & 0x10) > 0) return false;
            if ((b & 0x40) > 0) return false;
            if ((b & 0x20) > 0) { Retrans_Frame = true; return false; }
            // Accepted only when bits 0x80, 0x40, 0x20 and 0x10 are all clear, which is the form a
            // frame sent by a TK takes here.
            return true;

        }

        /// <summary>
        /// Напрпавление сообщения От ТК к Терминалу
        /// </summary>
        /// <param name="NumberOfNet">номер сети</param>
        /// <param name="AMessage">Фрейм от ТК</param>
        /// <param name="ANumTK">Адрес ТК</param>
        /// <param name="path_TK">Адреса ТК через которые проходило сообщение(Null - с терминала)</param>
        /// <param name="Message_Received">Передаваемое сообщение(Null - пришел маркер)</param>
        /// <param name="Marker_Recieved">Пришел маркер?</param>
        /// <param name="leave_byte">На сколько байт всего мало?- 7(или 9-ил с маркером) с начала - 1</param>
        /// <param name="Got_Control_Code">Пришел контрольный код</param>
        /// <param name="CRC_Error">CRC ошибка</param>
        /// <returns>Получил сообщения?</returns>
        public virtual bool GetMessageFromTK(byte NumberOfNet, ByteString AMessage, out byte ANumTK, out ByteString path_TK,
                                              out ByteString Message_Received, out bool Marker_Recieved, out int leave_byte,
                                             out bool Got_Control_Code, out bool CRC_Error, byte Current_TK)
        {
            // i is a one-based position into AMessage: AMessage[i - 1] is the byte being examined.
            // Every continue drops the first buffer byte on the next pass and rescans from the
            // start.
            bool Result = false;
            int i = 1;
            path_TK = null;
            leave_byte = -1;
            Message_Received = null;
            Marker_Recieved = false;
            Got_Control_Code = false;
            CRC_Error = false;
            ANumTK = 0x00;
            while (true)
            {
                // Once a pass has moved past the start byte (i > 1), the byte at the front is
                // discarded so the search for a start byte moves forward by one.
                if (i > 1)
                {
                    AMessage.Remove(0, 1);                //удаляем первый символ
                }
                i = 1;
                // Fewer than eight buffered bytes cannot hold a frame; the method returns false
                // and keeps the data for the next call.
                if (AMessage.Length < 7 + 1) { return Result; }

                uint Len = AMessage.Length;
                // Leading bytes are removed until the buffer starts with 0x02. Because i is 1
                // here, only the first byte is ever tested.
                while ((i <= Len) && (AMessage[i - 1] != 0x2))       //пробегаем все до начала фрейма
                {
                    AMessage.Remove(0, 1); //удаляем фрейм
                    Len = AMessage.Length;
                }
                if (AMessage.Length == 0)
                    return Result;
                // The byte after 0x02 must equal NumberOfNet; any other value is dropped as a
                // false start.
                i = i + 1;
                if (i <= Len)
                {
                    if (AMessage[i - 1] != NumberOfNet) continue;
                }
                if (i >= Len)
                { return Result; }
                // Net_Index stays 2, the one-based position of the network byte. The CRC sections
                // below remove the Net_Index - 1 bytes before it and shift i back by the same
                // amount.
                int Net_Index = i;
                i = i + 1;
                byte Len_Path = 0;
                bool flMarker = false;
                bool retran = false;
                // A rejected control byte still sets Got_Control_Code when its upper nibble is
                // exactly 0x20, the path length is 3 to 7 and it is not a marker. Such a frame is
                // not returned: the loop restarts and drops the first byte.
                if (!this.Correct_Control_Code(AMessage[i - 1], ref Len_Path, ref flMarker, retran))
                {
                    retran = ((AMessage[i - 1] & 0xF0) == 0x20);
                    if ((retran) && (Len_Path >= 3) && (Len_Path <= 7))
                    {
                        if (!flMarker)
                            Got_Control_Code = true;
                    }
                }
                else
                {

                    // An accepted frame has a zero byte after the control byte; anything else is
                    // treated as a false start.
                    if (i >= Len)
                    { return Result; }
                    i = i + 1;
                    if (i <= Len)
                    { if (AMessage[i - 1] != 0x00) continue; }
                    if (i >= Len)
                    { return Result; }
                    i = i + 1;
                    if (i <= Len)
                    {
                        // The byte after the zero is the TK address returned in ANumTK. Matching
                        // Current_TK also raises Got_Control_Code.
                        ANumTK = AMessage[i - 1];
                    }
                    if (ANumTK == Current_TK)
                        Got_Control_Code = true;
                    if (i >= Len)
                    { return Result; }
                    // Two of the Len_Path bytes are the zero and the TK address just read; the
                    // rest are relay addresses collected into path_TK, which stays null when there
                    // are none.
                    Len_Path = Convert.ToByte(Len_Path - 2);
                    for (int j = 1; j <= Len_Path; j++)
                    {
                        i = i + 1;
                        if (i <= Len)
                        {
                            path_TK = path_TK ?? new ByteString();
                            path_TK.Add(AMessage[i - 1]);
                        }
                        if (i >= Len)
                        { return Result; }
                    }
                    UInt16 crc = 0;
                    if (flMarker)
                    {
                        // A marker ends with two CRC bytes right after the path, so i jumps past
                        // them.
                        i = i + 2;
                        if (i > Len)
                        { return Result; }
                        AMessage.Remove(0, Net_Index - 1);
                        Len = AMessage.Length;
                        i = i - (Net_Index - 1);
                        // The CRC is run over the network byte through the received CRC, and the
                        // code accepts the frame only when the result is zero. On a non-zero
                        // result the loop restarts without setting CRC_Error.
                        crc = this.crc16.GetCrcString(AMessage, i);
                        if (crc != 0)
                        {
                            continue;
                        }
                        // The accepted marker, up to and including its CRC, is cut from the
                        // buffer. Bytes after the CRC stay for the next call.
                        AMessage.Remove(0, i);
                        Result = true;
                        Marker_Recieved = true;
                        return Result;
                    }
                    else
                    {
                        i = i + 1;
                        if (i >= Len)
                        { return Result; }
                        // Only a zero high length byte is handled, so payloads longer than 255
                        // bytes are never returned. A non-zero byte makes the loop restart one
                        // byte later.
                        if (AMessage[i - 1] == 0)
                        {
                            i = i + 1;
                            byte ml = 0;
                            if (i <= Len)
                            { ml = AMessage[i - 1]; }
                            if (i >= Len)
                            { return Result; }
                            // leave_byte is how many bytes are still missing: the payload length
                            // plus two CRC bytes, minus the Len - i bytes already buffered after
                            // the length byte. With Len = 20, i = 9 and ml = 10, it is 10 - 9 = 1,
                            // so the call returns false and waits.
                            leave_byte = Convert.ToInt32(ml - (Len - i - 2.0));
                            if (leave_byte > 0)
                                return Result;

                            AMessage.Remove(0, Net_Index - 1);
                            Len = AMessage.Length;
                            i = i - (Net_Index - 1);
                            // The check covers the network byte through the length byte, the ml
                            // payload bytes and the two CRC bytes; a non-zero result sets
                            // CRC_Error and rescans.
                            crc = this.crc16.GetCrcString(AMessage, i + ml + 2);
                            if (crc != 0)
                            {
                                CRC_Error = true;
                                continue;
                            }
                            Message_Received = new ByteString();
                            // After the shift, i is both the one-based position of the length byte
                            // and the zero-based index of the first payload byte.
                            Message_Received.Add(AMessage.SubByteString(i + 1 - 1, ml));
                            // i moves past the payload and CRC so that Remove drops the whole
                            // frame and leaves any later bytes in the buffer.
                            i = i + ml + 2;
                            AMessage.Remove(0, i);
                            Result = true;
                            return Result;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// фрейм с терминалом.
    /// </summary>
    public class RK_Frame_Terminal
    {

        /// <summary>
        /// The network number that incoming frames must carry and that GetMessageFor and
        /// GetMarkerFor write into outgoing frames.
        /// </summary>
        byte NumberOfNet;

        /// <summary>
        /// Начало фрейма
        /// </summary>
        string FrameBegin = "" + ((char)2);

        /// <summary>
        /// Начало фрейма для отдачи пладформы первых данных - нужно было иметь фрейм размером не меньше данного, чтобы перестать принимать данные в TKCollector
        /// </summary>
        string FrameBegin_Part = "" + ((char)2);
        /// <summary>
        /// Конец фрейма
        /// </summary>
        string FrameEnd = "" + ((char)3) + ((char)3);

        /// <summary>
        /// сумма CRC16
        /// </summary>
        RK_CRC16 crc16 = new RK_CRC16();

        /// <summary>
        /// Each instance serves one network number, fixed at construction.
        /// </summary>
        public RK_Frame_Terminal(byte aNumberOfNet)
            : base()
        {
            this.NumberOfNet = aNumberOfNet;

        }


        /// <summary>
        /// Контрольный код нормальный
        /// </summary>
        private bool Correct_Control_Code(byte b, out byte Len_Path, out bool flMarker, out bool Direction_To_Terminal, out bool DT_Present)
        {
            Direction_To_Terminal = false;
            Len_Path = 0;
            flMarker = false;
            DT_Present = false;
            // Unlike the TK-side check, bits 0x20 and 0x40 are allowed here: 0x20 reports the
            // direction and 0x40 says a six-byte date-time follows a marker's path.
            if ((b & 0x7) < 2) return false;
            Len_Path = (byte)(b & 0x7);
            flMarker = ((b & 0x8) > 0);
            if ((b & 0x80) > 0) return false; //контрольный бит  (0x80), (0x40) - 0
            if ((b & 0x10) > 0) return false;
            if ((b & 0x20) > 0) Direction_To_Terminal = true;
            if ((b & 0x40) > 0) DT_Present = true;
            return true;
        }




        /// <summary>
        /// Функция сборки фрейма - от ТК
        /// </summary>
        /// <param name="Incoming_Message">Буффер куда складывается полученная часть сообщения</param>
        /// <returns>false = не собран полностью фрейм true - фрейм собран полностью</returns>

        public bool GetMessageFrom_Efir(ref ByteString Incoming_Message, out ByteString Path, out bool Direction_To_Terminal, out ByteString Incoming_Frame, out ByteString Incoming_Marker, out DateTime? Marker_DateTime, ref bool i_hear_transfer)
        {

            // Incoming_Message is consumed from the front: bad bytes are dropped and the loop
            // retries, an incomplete frame returns false with the bytes kept, and a good frame is
            // cut out before returning true.
            bool Result = false;
            Path = null;
            Direction_To_Terminal = false;
            Incoming_Frame = null;
            Incoming_Marker = null;
            Marker_DateTime = null;

            while (true)
            {
                // An empty buffer, or one holding no 0x02, returns false at once; in the second
                // case the bytes stay buffered.
                if (Incoming_Message.Length == 0)
                    return Result;
                int index = Incoming_Message.IndexOf(FrameBegin_Part); //из обрывка полученного показывает есть ли начало фрейма - получение ответа от терминала
                if (index == -1)
                    return Result;

                index = Incoming_Message.IndexOf(FrameBegin);
                if (index == -1)
                {
                    Incoming_Message.Clear();
                    return Result;
                }
                // Any bytes before the frame start, including the two end bytes left by a previous
                // frame, are discarded here.
                if (index != 0)
                    Incoming_Message.Remove(0, index);

                // Three bytes are needed before the start byte, network number and control byte
                // can be checked.
                if (Incoming_Message.Length < 2 + 1) //начало+номер сети+ контрольный код
                {
                    return Result;
                }
                // A frame for another network loses only its first three bytes; the rest is
                // searched again for the next start byte.
                if (Incoming_Message[1] != NumberOfNet)
                {
                    Incoming_Message.Remove(0, 3);        //удаляем фрейм
                    continue;
                }
                //2- начало - не анализируем но м б!=0x2
                //1- номер сети - анализируем

                byte Len_Path = 0;
                bool flMarker = false;
                bool flDirection = false;

                bool flDT = false;
                DateTime? Date_Time_Marker = null;

                if (!this.Correct_Control_Code(Incoming_Message[2], out Len_Path, out flMarker, out flDirection, out flDT))
                {
                    Incoming_Message.Remove(0, 3);//удаляем фрейм
                    continue;

                }
                else
                {
                    // Set as soon as a well-formed control byte for this network is seen, even if
                    // the frame later turns out incomplete or fails its CRC.
                    i_hear_transfer = true;
                    if (Incoming_Message.Length < (3 + Len_Path)) //домешали начало+номер сети+ контрольный код+путь
                    { return Result; }
                    // The path starts at index 3, after the start byte, network number and control
                    // byte, and is Len_Path bytes long.
                    ByteString path = Incoming_Message.SubByteString(3, Len_Path); //путь
                    if (flMarker)
                    {
                        if (flDT)
                        {
                            if (Incoming_Message.Length < 3 + Len_Path + 6 + 2) //домешали до CRC
                                return Result;
                            try
                            {
                                // Date bytes are day, month, two-digit year, hour, minute, second,
                                // as GetMarkerFor writes them; 2000 is added to the year.
                                Date_Time_Marker = new DateTime(Incoming_Message[3 + Len_Path + 2] + 2000, Incoming_Message[3 + Len_Path + 1], Incoming_Message[3 + Len_Path], Incoming_Message[3 + Len_Path + 3], Incoming_Message[(3 + Len_Path + 4)], Incoming_Message[3 + Len_Path + 5]);
                            }
                            catch (Exception)
                            {
                                // A date that DateTime rejects, such as month 13, discards the
                                // whole marker as sized with its date and CRC.
                                Incoming_Message.Remove(0, 3 + Len_Path + 6 + 2);
                                continue;
                            }

                            // The CRC is computed over the network byte through the last date
                            // byte, 2 + Len_Path + 6 bytes from index 1, and compared with the two
                            // bytes that follow, read high byte first.
                            UInt16 crc = this.crc16.GetCrcString(Incoming_Message.SubArray(1, 2 + Len_Path + 6), 2 + Len_Path + 6);
                            if (crc != ((Incoming_Message[3 + Len_Path + 6] << 8) | (Incoming_Message[3 + Len_Path + 6 + 1])))
                            {
                                Incoming_Message.Remove(0, 3 + Len_Path + 6 + 2);
                                continue;
                            }
                            else //нашли хороший фрейм
                            {
                                Path = path;
                                Direction_To_Terminal = flDirection;
                                Incoming_Frame = null;
                                // The returned marker spans from the start byte through the CRC.
                                // The two end bytes that follow stay in the buffer.
                                Incoming_Marker = Incoming_Message.SubByteString(0, 3 + Len_Path + 6 + 2);
                                Marker_DateTime = Date_Time_Marker;
                                Incoming_Message.Remove(0, 3 + Len_Path + 6 + 2);
                                return true;
                            }
                        }
                        else
                        {
                            if (Incoming_Message.Length < 3 + Len_Path + 2) //домешали до CRC
                                return Result;
                            // Without a date, a marker is just start byte, network, control, path
                            // and CRC, so the CRC covers 2 + Len_Path bytes.
                            UInt16 crc = this.crc16.GetCrcString(Incoming_Message.SubArray(1, 2 + Len_Path), 2 + Len_Path);
                            if (crc != ((Incoming_Message[3 + Len_Path] << 8) | (Incoming_Message[3 + Len_Path + 1])))
                            {
                                Incoming_Message.Remove(0, 3 + Len_Path + 2);
                                continue;
                            }
                            else //нашли хороший фрейм
                            {
                                Path = path;
                                Direction_To_Terminal = flDirection;
                                Incoming_Frame = null;
                                Incoming_Marker = Incoming_Message.SubByteString(0, 3 + Len_Path + 2);
                                Marker_DateTime = null;
                                Incoming_Message.Remove(0, 3 + Len_Path + 2);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (Incoming_Message.Length < 3 + Len_Path + 2) //домешали до длины
                            return Result;
                        // The two bytes after the path are the payload length, high byte first.
                        UInt16 l = (UInt16)((Incoming_Message[3 + Len_Path] << 8) | (Incoming_Message[3 + Len_Path + 1]));
                        // Lengths above 300 are treated as garbage: the bytes up to the length
                        // field are dropped and the search restarts.
                        if (l > 300)
                        {
                            Incoming_Message.Remove(0, 3 + Len_Path);
                            continue;
                        }
                        // Example: Len_Path 3 and l 10 need 3 + 3 + 2 + 10 + 2 = 20 bytes before
                        // the CRC can be checked.
                        if (Incoming_Message.Length < (3 + Len_Path + 2 + l + 2)) //домешали фрейм полностью
                            return Result;

                        // The CRC covers the network byte through the end of the payload: 2 +
                        // Len_Path + 2 + l bytes starting at index 1.
                        UInt16 crc = this.crc16.GetCrcString(Incoming_Message.SubArray(1, 2 + Len_Path + 2 + l), 2 + Len_Path + 2 + l);
                        if (crc != ((Incoming_Message[3 + Len_Path + 2 + l] << 8) | (Incoming_Message[3 + Len_Path + 1 + 2 + l])))
                        {
                            // A CRC mismatch drops only the header and length bytes; the payload
                            // is then searched again for a start byte.
                            Incoming_Message.Remove(0, 3 + Len_Path + 2);
                            continue;
                        }
                        else //нашли хороший фрейм
                        {
                            Path = path;
                            Direction_To_Terminal = flDirection;
                            // Only the payload is returned; its bytes are then removed together
                            // with the header and CRC, and the end bytes stay in the buffer.
                            Incoming_Frame = Incoming_Message.SubByteString(3 + Len_Path + 2, l);
                            Incoming_Marker = null;
                            Marker_DateTime = null;
                            Incoming_Message.Remove(0, 3 + Len_Path + 2 + l + 2);
                            return true;
                        }
                    }
                }
            }

        }    //GetFrame

        /// <summary>
        /// сообщение для терминала
        /// </summary>
        public ByteString GetMessageFor(bool Direction_To_Terminal, ByteString path, ByteString aMessage)
        {
            // The low bits hold the path length, and 0x20 is added for the terminal direction.
            // This frame has no marker flag.
            byte ControlCode = (byte)path.Length;
            if (Direction_To_Terminal) ControlCode = (byte)(ControlCode | 0x20);
            ByteString Result = new ByteString();
            // Outgoing frames begin with 0x16 and then the 0x02 start byte. The CRC skips both,
            // just as GetMessageFrom_Efir starts its CRC right after the 0x02.
            Result.Add(0x16);
            Result.Add(FrameBegin, 0, FrameBegin.Length);
            Result.Add(NumberOfNet);
            Result.Add(ControlCode);

            Result.Add(path);
            Result.Add((byte)(aMessage.Length >> 8));
            Result.Add((byte)(aMessage.Length & 0xff));
            Result.Add(aMessage);

            // Covers the network byte through the end of the payload, matching the CRC range that
            // GetMessageFrom_Efir checks.
            ushort crc = crc16.GetCrcString(Result.SubArray(2, (int)(Result.Length - 2)), (int)(Result.Length - 2));
            Result.Add((byte)(crc >> 8));
            Result.Add((byte)(crc & 0xff));

            Result.Add(FrameEnd, 0, FrameEnd.Length);
            return Result;
        }



        /// <summary>
        /// маркер для терминала
        /// </summary>
        public ByteString GetMarkerFor(bool Direction_To_Terminal, ByteString path, DateTime? Market_DT)
        {
            // 0x08 marks a marker, 0x20 sets the direction and 0x40 says a date-time follows. With
            // a two-byte path, a terminal direction and a date, the byte is 0x6A.
            byte ControlCode = (byte)(path.Length | 0x08);
            if (Direction_To_Terminal) ControlCode = (byte)(ControlCode | 0x20);
            if (Market_DT != null) ControlCode = (byte)(ControlCode | 0x40);

            ByteString Result = new ByteString();
            Result.Add(0x16);
            Result.Add(FrameBegin, 0, FrameBegin.Length);
            Result.Add(NumberOfNet);
            Result.Add(ControlCode);

            Result.Add(path);
            if (Market_DT != null)
            {
                Result.Add((byte)Market_DT.Value.Day); //день
                Result.Add((byte)Market_DT.Value.Month); //месяц
                int i;
                // Keeps the last two digits of a non-negative year; a date of 5 March 2024
                // 14:07:09 is written as 5, 3, 24, 14, 7, 9.
                for (i = Market_DT.Value.Year; i >= 100; i = i - 100) ;
                Result.Add((byte)i);

                Result.Add((byte)Market_DT.Value.Hour);
                Result.Add((byte)Market_DT.Value.Minute); //минуты
                Result.Add((byte)Market_DT.Value.Second); //секунды
            }
            // The CRC is taken over the network byte through the last path or date byte and
            // appended high byte first before FrameEnd.
            ushort crc = crc16.GetCrcString(Result.SubArray(2, (int)(Result.Length - 2)), (int)(Result.Length - 2));
            Result.Add((byte)(crc >> 8));
            Result.Add((byte)(crc & 0xff));

            Result.Add(FrameEnd, 0, FrameEnd.Length);

            return Result;
        }

        /// <summary>
        /// кручу путь для этого фрейма
        /// </summary>
        public void Rotate_Path(ref ByteString path)
        {
            // Reverses the path in place by swapping pairs from both ends; [1,2,3] becomes
            // [3,2,1], and with an odd length the middle entry stays put.
            for (int i = 0; i < path.Length / 2; i++)
            {
                byte b = path[(int)(path.Length - 1 - i)];
                path[(int)(path.Length - 1 - i)] = path[i];
                path[i] = b;
            }
        }

        /// <summary>
        /// кручу путь для этого фрейма - при ретрансляции - переносим первый элемент в конец
        /// </summary>
        public void Rotate_Path_Retrans(ref ByteString path)
        {
            // The first address moves to the end; [1,2,3] becomes [2,3,1].
            byte b = path[0];
            path.Remove(0, 1);
            path.Add(b);
        }

        /// <summary>
        /// кручу путь для этого фрейма - при регенерации
        /// </summary>
        public void Ratate_Path_Regeneration(ref ByteString path)
        {
            // A snapshot of the path is taken first so that writes into path do not disturb the
            // values still to be read; the result is the reversed order, [1,2,3] becoming [3,2,1].
            byte[] a = path.SubArray(0, (int)path.Length);
            for (int i = 0; i < path.Length; i++)
            {
                path[(int)(path.Length - i - 1)] = a[i];
            }
        }
    }
}
