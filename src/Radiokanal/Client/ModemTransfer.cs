/*
 * Adapts a shared modem to the client transport interface. Connect opens the modem if needed and
 * registers a link for this line's parameters, with OnReceiveData as the callback. Write sends
 * through that link, and Read polls a locked buffer that the callback fills. Bytes that arrive
 * between reads are appended, and each successful poll takes and clears everything gathered so
 * far. Several transfers can share one modem, so Disconnect closes the modem only when no link is
 * left. The disconnect handler runs at most once per Connect, whether the cause is Disconnect, a
 * failed Connected check, or an exception in Write or Read.
 */
namespace Radiokanal.Client
{
    /// <summary>
    /// Клиентский транспорт, использующий модем для передачи данных.
    /// </summary>
    public class ModemTransfer : Quarerio.Common.Shared.ITransfer
    {
        private Modem _modem;                                       //< Соответствующий модем.
        private LineParams _lineParams;                             //< Параметры канала.
        /// <summary>
        /// Bytes gathered by OnReceiveData since the last GetReceiveData; null means nothing is
        /// waiting. It is read and written only under lock(this).
        /// </summary>
        private byte[] _receiveData;                                //< Полученные данные.
        private Quarerio.Common.Shared.CompleteReceiveHandler _onCompleteReceive;
        private Quarerio.Common.Shared.DisconnectedHandler _onDisconnected;
        /// <summary>
        /// Set by Connect and cleared by PerformOnDisconnected, so OnDisconnected runs at most once
        /// per connection and never before the first Connect.
        /// </summary>
        private bool _performDisconnected;                          //< Выполнять обработчик отключения.
        /// <summary>
        /// Reused by every Read to measure its wait against the given timeout.
        /// </summary>
        private Quarerio.Public.Stopwatch _timeout = new Quarerio.Public.Stopwatch();
        
        public ModemTransfer(Modem modem, LineParams lineParams)
        {
            _modem = modem;
            _lineParams = lineParams;
        }

        /// <summary>
        /// Освободить ресурсы.
        /// </summary>
        public void Dispose()
        {
            // Dispose is just Disconnect: it removes this line's link, may close the modem and may
            // raise OnDisconnected.
            Disconnect();
        }

        /// <summary>
        /// Соответствующий модем.
        /// </summary>
        public Modem Modem
        {
            get { return _modem; }
        }
            
        /// <summary>
        /// Параметры подключения.
        /// </summary>
        public LineParams LineParams
        {
            get { return _lineParams; }
        }

        /// <summary>
        /// Установить соединение с сервером ТК-16Л.
        /// </summary>
        public void Connect()
        {
            // The modem may already be open for another line's transfer, so it is opened only when
            // it is closed.
            if (!_modem.IsOpen)
                _modem.Open(true);

            // Registers this line with the modem; received data is handed to OnReceiveData.
            _modem.SetLink(_lineParams, new ReceiveDataHandler(OnReceiveData));      
            _performDisconnected = true;
        }

        /// <summary>
        /// Закрыть соединение с сервером ТК-16Л.
        /// </summary>
        public void Disconnect()
        {
            // Only this line's link is removed; the modem stays open while other lines still hold
            // links.
            _modem.ResetLink(_lineParams);
            if (!_modem.ExistLinks())
                _modem.Close();

            PerformOnDisconnected();
        }

        /// <summary>
        /// Соединение установлено.
        /// </summary>
        public bool Connected
        {
            get
            {
                // Reading this property has a side effect: a lost link raises OnDisconnected,
                // still at most once per connection.
                bool result = _modem.ExistLink(_lineParams);
                if (!result)
                {
                    PerformOnDisconnected();
                }
                return result;
            }
        }
 
        /// <summary>
        /// Отправить данные.
        /// </summary>
        /// <param name="data">Переда чивающиеся данные.</param>
        /// <param name="offset">Смещение.</param>
        /// <param name="length">Длинна передаваемых данных.</param>
        public void Write(byte[] data, int offset, int length)
        {
            try
            {
                byte[] sendData = data; 
                // The array is sent as is only when all of it is wanted from offset 0. Data of
                // length 10 with offset 0 and length 10 goes directly; offset 2 and length 8 goes
                // through GetData. Null data also goes through GetData.
                if (offset != 0 || data == null || data.Length != length)
                    sendData = Quarerio.Common.Shared.DataUtils.GetData(data, offset, length);                 

                _modem.Send(_lineParams, sendData, new ReceiveDataHandler(OnReceiveData));
            }
            catch
            {
                // A failed send is treated as a lost link before the exception is rethrown to the
                // caller.
                PerformOnDisconnected();
                throw;
            }
        }

        /// <summary>
        /// Принять данные от модема.
        /// </summary>
        /// <param name="timeout">Таймаут принимаемых данных.</param>
        /// <returns>Принятые данные.</returns>
        public byte[] Read(int timeout)
        {
            try
            {
                byte[] data = null;
                // Polls without sleeping until bytes arrive or timeout ms pass. With a timeout of
                // 0 or less, the do-while still checks once.
                _timeout.Restart();
                do
                {
                    data = GetReceiveData();
                }
                while (data == null && _timeout.ElapsedMilliseconds < timeout);

                // Null means nothing arrived in time; otherwise it holds everything buffered so
                // far, possibly several chunks joined.
                return data;
            }
            catch
            {
                PerformOnDisconnected();
                throw;       
            }
        }

        /// <summary>
        /// Сбросить данные из приемного буфера модема.
        /// </summary>
        public void PurgeBuffer()
        {
        }

        /// <summary>
        /// Событие получения полной команды.
        /// </summary>
        public Quarerio.Common.Shared.CompleteReceiveHandler OnCompleteReceive
        {
            get { return _onCompleteReceive; }
            set { _onCompleteReceive = value; }
        }

        /// <summary>
        /// Событие отключения транспорта.
        /// </summary>
        public Quarerio.Common.Shared.DisconnectedHandler OnDisconnected
        {
            get { return _onDisconnected; }
            set { _onDisconnected = value; }
        }

        /// <summary>
        /// Сведения о транспортном канале.
        /// </summary>
        public string LineInfo
        {
            get { return string.Format("{0}.{1}", _lineParams.NumberTK, Quarerio.Common.Shared.SettingsAttribute.EnumToStr(_lineParams.ProtocolType)); }
        }

        #region Private members

        private void PerformOnDisconnected()
        {
            // The flag is cleared even when no handler is set, so a handler attached later will
            // not see this disconnect.
            if (_performDisconnected && this.OnDisconnected != null)
            {
                this.OnDisconnected();
            }
            _performDisconnected = false;
        }

        // Обработчик получения данных модемом. //
        private void OnReceiveData( byte[] data )
        {
            lock ( this )
            {
                // If AddArrays reports failure, the buffer is replaced by the new chunk alone.
                if (!Quarerio.Common.Shared.DataUtils.AddArrays(_receiveData, data, int.MaxValue, out _receiveData))
                {
                    _receiveData = data;
                }
            }
        }

        // Получить принятые данные. //
        private byte[] GetReceiveData()
        {       
            lock ( this )
            {
                // Take-and-clear happens under the same lock as OnReceiveData, so a chunk cannot
                // be returned twice or slip in between the read and the reset.
                byte[] result = _receiveData;
                if (_receiveData != null)
                {
                    _receiveData = null;
                }   

                return result;
            }
        }
        #endregion
    }
}
