/*
 * Keeps a process-wide, in-memory tree of meters for each M225 device and turns it into XML and
 * back. While a topology is read, SetMeterInfoBuffer stages meters per device in a buffer.
 * PurgeBuffer then replaces that device's working set with the staged one, stamps the tree time
 * and bumps the device's topology counter. CollectXml writes the working set as a PLC_TREE
 * document, and ParseXml reads such a document into a new list of PlcTreeM225 records rather than
 * into the static store. All state is static, and each collection is guarded by a lock on itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Quarerio.Energy.PLC.M225;
using System.Xml;
using System.Globalization;

namespace Quarerio.Energy.PLC.DM  {
    /// <summary>
    /// Предоставляет доступ к дереву счетчиков М225
    /// </summary>
    public class M225MetersTree {
        /// <summary>
        /// Local time of the latest PurgeBuffer, written as the root "dt" attribute; null until the
        /// first purge and again after Clear. It is read and written only under the _m225List lock.
        /// </summary>
        private static DateTime? TreeDt = null;
        /// <summary>
        /// Per M225 id, how many purges have completed for it; GetTopologyReadyCount looks only at
        /// how many keys there are, not at the counter values.
        /// </summary>
        private static SortedList<int,int> _m225TopologyFlags = new SortedList<int,int>();
        /// <summary>
        /// Working store, M225 id to meter key to meter, read by CollectXml and refilled per device
        /// by PurgeBuffer.
        /// </summary>
        private static SortedList< int, SortedList<int, PlcTreeM225Meter> > _m225List = new SortedList<int, SortedList<int, PlcTreeM225Meter>>();
        /// <summary>
        /// Staging store of the same shape, filled by SetMeterInfoBuffer and emptied into _m225List
        /// by PurgeBuffer.
        /// </summary>
        private static SortedList<int, SortedList<int, PlcTreeM225Meter>> _m225ListBuffer = new SortedList<int, SortedList<int, PlcTreeM225Meter>>();

        /// <summary>
        /// Shared by writing and parsing both the tree time and each meter's last read time: day,
        /// month, four-digit year, then 24-hour time.
        /// </summary>
        const string FormatDtString = @"dd/MM/yyyy HH:mm:ss";

        /// <summary>
        /// A fixed culture, so the "/" and ":" separators in FormatDtString do not follow the
        /// current thread culture and the text parses back the same way.
        /// </summary>
        private static readonly IFormatProvider Culture = new CultureInfo( "en-US", true );
        
        /// <summary>
        /// Методы прицепления информации о счетчике к топологии.
        /// Применяются при считывании топологии М225
        /// </summary>
        public static void SetMeterInfoBuffer( int m225Id, int mSerial, uint? decSerial, EPLCIIMeterType mType, int mParent, uint? decParent, EPlcMeterStatus mstatus, int readTimeout_ms, DateTime? lastReadDt, params Energy.Common.enum_Energy_Meter_ChannelType[] mChannels ) {
            // An explicit null params array becomes empty, so the channel list can still be built
            // and later serializes as an empty "ch".
            if ( mChannels == null ) {
                mChannels = new Energy.Common.enum_Energy_Meter_ChannelType[ 0 ];
            }

            lock ( _m225ListBuffer ) {
                if ( !_m225ListBuffer.ContainsKey( m225Id ) ) {
                    _m225ListBuffer[ m225Id ] = new SortedList<int, PlcTreeM225Meter>();
                }

                SortedList<int, PlcTreeM225Meter> m = _m225ListBuffer[ m225Id ];

                // The decimal serial wins as the key when given; e.g. decSerial 500 with mSerial
                // 0x1A gives key 500. A later call with the same key for the same device replaces
                // the earlier meter.
                int MetInfoKey = decSerial.HasValue ? ( int )decSerial : mSerial;

                PlcTreeM225Meter meterInfo = new PlcTreeM225Meter() {
                    Channels = new List<Energy.Common.enum_Energy_Meter_ChannelType>( mChannels ),
                    ParentId = mParent,
                    DecParentId = decParent,
                    mType = mType,
                    Serial = mSerial,
                    DecSerial = decSerial,
                    Status = mstatus,
                    ReadTimeout_ms = readTimeout_ms,
                    LastReadMeterDt = lastReadDt
                };

                // The indexer overwrites rather than throws, so re-reading a meter before the
                // purge keeps only the last data.
                m[ MetInfoKey ] = meterInfo;
            }
        }

        /// <summary>
        /// Создание Xml-скелета дерева М225
        /// </summary>
        /// <returns>Массив байт с XML-последовательностью дерева топологии М225</returns>
        public static byte[] CollectXml() {
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement plcTree = xmlDoc.CreateElement( "PLC_TREE" );

            XmlAttribute attr;

            // The whole walk and the read of TreeDt happen under the working-list lock, so
            // PurgeBuffer cannot clear a device's meters midway. With no purge yet, "dt" is empty,
            // which ParseXml reads back as null.
            lock ( _m225List ) {
                attr = xmlDoc.CreateAttribute( "dt" );
                attr.Value = TreeDt.HasValue ? TreeDt.Value.ToString( FormatDtString, Culture ) : string.Empty;
                plcTree.Attributes.Append( attr );

                // SortedList enumeration gives ascending M225 ids and, inside each, ascending
                // meter keys, so the XML order is stable.
                foreach ( var m225 in _m225List ) {
                    XmlElement m225element = xmlDoc.CreateElement( "M225" );

                    attr = xmlDoc.CreateAttribute( "id" );
                    attr.Value = m225.Key.ToString();
                    m225element.Attributes.Append( attr );

                    //Метров
                    foreach ( var meter in m225.Value ) {
                        XmlElement m = xmlDoc.CreateElement( "M" );
                        
                        attr = xmlDoc.CreateAttribute( "t" );
                        // Type and status are written as their integer enum values; ParseXml casts
                        // them back with int.Parse.
                        attr.Value = ( ( int )meter.Value.mType ).ToString();
                        m.Attributes.Append( attr );

                        attr = xmlDoc.CreateAttribute( "p" );
                        // Uppercase hex without a prefix, e.g. 255 becomes "FF" and -1 becomes
                        // "FFFFFFFF".
                        attr.Value = meter.Value.ParentId.ToString( "X" );
                        m.Attributes.Append( attr );

                        if ( meter.Value.DecParentId.HasValue ) {
                            attr = xmlDoc.CreateAttribute( "pn" );
                            attr.Value = meter.Value.DecParentId.Value.ToString();
                            m.Attributes.Append( attr );
                        }

                        // Channels are joined as integers with ';', e.g. channels 1 and 3 give
                        // "1;3". An empty list gives "", and the attribute is still written,
                        // because ParseXml requires it.
                        string channels = string.Empty;
                        foreach ( Energy.Common.enum_Energy_Meter_ChannelType g in meter.Value.Channels ) {
                            channels += ( ( int )g ).ToString() + ";";
                        }
                        // Drops the separator left after the last channel; the length check skips
                        // an empty string.
                        if ( channels.Length > 0 && channels[ channels.Length - 1 ] == ';' ) {
                            channels = channels.Substring( 0, channels.Length - 1 );
                        }
                        attr = xmlDoc.CreateAttribute( "ch" );
                        attr.Value = channels;
                        m.Attributes.Append( attr );

                        attr = xmlDoc.CreateAttribute( "s" );
                        attr.Value = ( ( int )meter.Value.Status ).ToString();
                        m.Attributes.Append( attr );

                        attr = xmlDoc.CreateAttribute( "rt" );
                        attr.Value = meter.Value.ReadTimeout_ms.ToString();
                        m.Attributes.Append( attr );

                        if ( meter.Value.LastReadMeterDt.HasValue ) {
                            attr = xmlDoc.CreateAttribute( "rdt" );
                            attr.Value = meter.Value.LastReadMeterDt.Value.ToString( FormatDtString, Culture );
                            m.Attributes.Append( attr );
                        }

                        // The serial goes into the element text as hex; the optional "sn"
                        // attribute carries the decimal serial beside it.
                        m.InnerText = meter.Value.Serial.ToString( "X" );
                        if ( meter.Value.DecSerial.HasValue ) {
                            attr = xmlDoc.CreateAttribute( "sn" );
                            attr.Value = meter.Value.DecSerial.Value.ToString();
                            m.Attributes.Append( attr );
                        }

                        m225element.AppendChild( m );
                    }

                    //м225 в дерево устройств PLC_TREE
                    plcTree.AppendChild( m225element );
                }
            }

            xmlDoc.AppendChild( plcTree );

            // The document is saved to memory and returned as bytes, which ParseXml can read back
            // from an offset and count.
            using ( MemoryStream stream = new MemoryStream() ) {
                xmlDoc.Save( stream );
                byte[] retBuff = stream.ToArray();
                return retBuff;
            }

        }

        /// <summary>
        /// Парсинг Xml-скелета М225 и перевод его в коллекцю, см <see cref="List{PlcTreeM225Meter}"/>
        /// </summary>
        /// <param name="buf">Буфер с xml-скелетом</param>
        /// <param name="offset">Смещение в буфере</param>
        /// <param name="count">Кол-во байт для парсинга</param>
        /// <param name="m225list">list устройств М225</param>
        /// <param name="treeReadDt">datetime создания дерева</param>
        /// <returns>true - успешный парсинг</returns>
        public static bool ParseXml( byte[] buf, int offset, int count, out List< PlcTreeM225 > m225list, out DateTime? treeReadDt ) {
            // Both out values are set before any return. On failure the list can still hold the
            // devices added before the error.
            m225list = new List<PlcTreeM225>();

            //наборы М225
            treeReadDt = null;
            // A null buffer fails at once. Bad offset or count values throw inside the try and
            // also give false.
            if ( buf == null ) {
                return false;
            }
            try {
                XmlDocument xmlDoc = new XmlDocument();
                using ( MemoryStream stream = new MemoryStream() ) {
                    stream.Write( buf, offset, count );
                    stream.Position = 0;
                    xmlDoc.Load( stream );
                }

                // A missing PLC_TREE root or "dt" attribute throws a NullReferenceException, which
                // is caught and gives false.
                string dtStr = xmlDoc.SelectSingleNode( @"PLC_TREE" ).Attributes[ "dt" ].Value;
                if ( dtStr != string.Empty ) {
                    treeReadDt = DateTime.ParseExact( dtStr, FormatDtString, Culture, DateTimeStyles.NoCurrentDateDefault );
                }

                XmlNodeList m225Items = xmlDoc.SelectNodes( @"PLC_TREE/M225" );
                foreach ( XmlNode m225Item in m225Items ) {
                    //счетчики
                    List<PlcTreeM225Meter> metlist = new List<PlcTreeM225Meter>();

                    // The device is added before its meters are parsed; metlist is filled
                    // afterwards through the same reference.
                    m225list.Add( new PlcTreeM225() {
                        Id = Convert.ToInt32( m225Item.Attributes[ "id" ].Value ),
                        MetersList = metlist
                    } );

                    XmlNodeList meters = m225Item.SelectNodes( "M" );
                    foreach ( XmlNode meter in meters ) {
                        // The element text is read as hex on every path. If it cannot be parsed,
                        // the conversion in the catch throws again and the outer catch returns
                        // false.
                        int serial = 0;
                        try {
                            if ( IsHex( meter.InnerText ) == false ) {
                                serial = Convert.ToInt32( meter.InnerText, 16 );
                            }
                            else {
                                serial = Convert.ToInt32( meter.InnerText, 16 );
                            }
                        }
                        catch {
                            serial = Convert.ToInt32( meter.InnerText, 16 );
                        }

                        // "ch" must exist. An empty value gives no channels, and "1;3" gives
                        // channels 1 and 3. A non-numeric entry fails the whole parse.
                        string channels = meter.Attributes[ "ch" ].Value;
                        string [] chArr = channels.Split( new char[] { ';' } );

                        List< Energy.Common.enum_Energy_Meter_ChannelType > chlist = new List<Energy.Common.enum_Energy_Meter_ChannelType>();
                        if ( !string.IsNullOrEmpty( channels ) ) {
                            foreach ( string ch in chArr ) {
                                chlist.Add( ( Energy.Common.enum_Energy_Meter_ChannelType )int.Parse( ch ) );
                            }
                        }

                        // The hex parent is parsed the same way on both branches; a bad value
                        // throws and fails the parse.
                        string parentStr = meter.Attributes[ "p" ].Value;
                        int parent = 0;
                        if ( IsHex( parentStr ) ) {
                            parent = Convert.ToInt32( parentStr, 16 );
                        }
                        else {
                            parent = Convert.ToInt32( parentStr, 16 );
                        }

                        uint? dserial = null;
                        // The decimal serial and parent are optional; Convert.ToUInt32 throws on
                        // negative or non-numeric text, which fails the parse.
                        XmlAttribute dserialAttr = meter.Attributes[ "sn" ];
                        if ( dserialAttr != null ) {
                            dserial = Convert.ToUInt32( dserialAttr.Value );
                        }

                        uint? dparent = null;
                        XmlAttribute dparentAttr = meter.Attributes[ "pn" ];
                        if ( dparentAttr != null ) {
                            dparent = Convert.ToUInt32( dparentAttr.Value );
                        }

                        metlist.Add( new PlcTreeM225Meter() {
                            Serial = dserial.HasValue ? ( int )dserial.Value : serial,
                            DecSerial = dserial,
                            DecParentId = dparent,
                            ParentId = dparent.HasValue ? ( int )dparent.Value : parent,
                            mType = ( EPLCIIMeterType )int.Parse( meter.Attributes[ "t" ].Value ),
                            Status = ( EPlcMeterStatus )int.Parse( meter.Attributes[ "s" ].Value ),
                            ReadTimeout_ms = int.Parse( meter.Attributes[ "rt" ].Value ),
                            Channels = chlist,
                            LastReadMeterDt = meter.Attributes[ "rdt" ] != null && ( dtStr = meter.Attributes[ "rdt" ].Value ) != string.Empty ? DateTime.ParseExact( dtStr, FormatDtString, Culture ) : ( DateTime? )null
                        } );

                    }

                }
            }
            catch {
                // Every parse or format error ends here, and the exception details are dropped.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Очистка списка
        /// </summary>
        public static void Clear() {
            // The two locks are taken one after the other, not nested. Topology counters are left
            // as they are; ClearTolopogyFlags resets them.
            lock ( _m225ListBuffer ) {
                _m225ListBuffer.Clear();
            }
            lock ( _m225List ) {
                _m225List.Clear();
                TreeDt = null;
            }
        }

        /// <summary>
        /// Очистка буфера скелета М225
        /// </summary>
        /// <param name="m225Id">указаный id М225</param>
        public static void ClearBuffer( int m225Id ) {
            // Drops a device's staged meters but keeps its key; an unknown id is a no-op. The
            // working set is untouched.
            lock ( _m225ListBuffer ) {
                if ( _m225ListBuffer.ContainsKey( m225Id ) ) {
                    _m225ListBuffer[ m225Id ].Clear();
                }
            }
        }

        /// <summary>
        /// Перенос информации о счетчиках из буффера в рабочее хранилище
        /// </summary>
        /// <param name="m225Id">Id М225</param>
        public static void PurgeBuffer( int m225Id ) {
            SortedList<int, PlcTreeM225Meter> tmpBufStorage;
            SortedList<int, PlcTreeM225Meter> tmpStorage;

            // The buffer lock is taken before the list lock. Any code that nests these two locks
            // must use the same order.
            lock ( _m225ListBuffer ) {
                lock ( _m225List ) {
                    // The existing inner list is cleared in place, so the device keeps the same
                    // list object.
                    if ( _m225List.ContainsKey( m225Id ) ) {
                        _m225List[ m225Id ].Clear();
                    }
                    else {
                        _m225List[ m225Id ] = new SortedList<int, PlcTreeM225Meter>();
                    }

                    // Purging a device with nothing staged leaves it with an empty working set,
                    // yet it still counts as topology-ready.
                    if ( !_m225ListBuffer.ContainsKey( m225Id ) ) {
                        _m225ListBuffer[ m225Id ] = new SortedList<int, PlcTreeM225Meter>();
                    }

                    tmpBufStorage = _m225ListBuffer[ m225Id ];
                    tmpStorage = _m225List[ m225Id ];
                    
                    // Add cannot hit a duplicate key, because the target was just cleared and the
                    // buffer's keys are unique.
                    foreach ( var p in tmpBufStorage ) {
                        tmpStorage.Add( p.Key, p.Value );
                    }

                    // Emptying the buffer means the next topology read starts from nothing.
                    tmpBufStorage.Clear();

                    // A single timestamp serves all devices, so a purge of any device moves it.
                    TreeDt = DateTime.Now;
                }
            }

            //Увеличим счетчик топологии на 1 и обновим флаг для M225, т.к. ее топология готова
            lock ( _m225TopologyFlags ) {
                // The counter is updated after the data locks are released, under its own lock.
                if ( !_m225TopologyFlags.ContainsKey( m225Id ) ) {
                    _m225TopologyFlags[ m225Id ] = 0;
                }
                _m225TopologyFlags[ m225Id ]++;
            }
        }

        /// <summary>
        /// Количество М225 с готовой топологией
        /// </summary>
        /// <returns>Кол-во М225 с готовой топологией</returns>
        public static int GetTopologyReadyCount() {
            int res;
            lock ( _m225TopologyFlags ) {
                // Counts distinct ids, not the sum of counters; e.g. device 1 purged three times
                // and device 2 once gives 2.
                res = _m225TopologyFlags.Keys.Count;
            }
            return res;
        }

        /// <summary>
        /// Разрушение информации о топологии М225
        /// </summary>
        public static void ClearTolopogyFlags() {
            lock ( _m225TopologyFlags ) {
                _m225TopologyFlags.Clear();
            }
        }


        /// <summary>
        /// Returns true as soon as a character falls outside '0' to '9'. It returns false for an
        /// all-digit string, including an empty one.
        /// </summary>
        private static bool IsHex( string str ) {
            foreach ( char c in str ) {
                if ( c < '0' || c > '9' ) {
                    return true;
                }
            }
            return false;
        }

    }
}
