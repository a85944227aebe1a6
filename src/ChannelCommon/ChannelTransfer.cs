/*
 * Adapts a shared ChannelClient to the ITransfer interface for one remote address and TCP port.
 * Incoming bytes arrive through OnRead into a staging buffer guarded by _lockData. Read, under
 * _lock, asks the client for pending async data, moves the staged bytes into the main buffer and
 * cuts out one packet with OnCompleteReceive. Connect is expected before reading and writing: it
 * initialises the address on the client, registers this transfer and clears both buffers.
 * Disconnect unregisters the transfer and raises OnDisconnected.
 */
using System;
using Quarerio.Common.Shared;

namespace ChannelCommon
{
  public class ChannelTransfer : ITransfer
  {
    private readonly string _address;
    private readonly ushort _tcpPort;
    private readonly ChannelClient _channelClient;
    /// <summary>
    /// Endpoint description built once by TransferFactory in the constructor; it is used only in
    /// diagnostic messages.
    /// </summary>
    private readonly string _lineInfo;

    /// <summary>
    /// Main buffer, owned by Read under _lock; it holds received bytes not yet returned as a
    /// packet.
    /// </summary>
    private byte[] _receiveData;
    private int _receivedSize;

    /// <summary>
    /// Staging buffer filled by OnRead under _lockData and drained into the main buffer by
    /// AddReadData, so OnRead never has to take _lock.
    /// </summary>
    private byte[] _receiveData2;
    private int _receivedSize2;

    private bool _connected;

    private readonly object _lock = new object();
    /// <summary>
    /// When both locks are needed, _lock is taken first and _lockData second, as in ResetData and
    /// Read.
    /// </summary>
    private readonly object _lockData = new object();

    public ChannelTransfer(string address, ushort tcpPort, ChannelClient channelClient)
    {
      _address = address;
      _tcpPort = tcpPort;
      _channelClient = channelClient;

      string lineInfo;
      TransferFactory.ChannelParamsToEndPoint(channelClient.ChannelType, _address, _tcpPort, out lineInfo);
      _lineInfo = lineInfo;
    }

    public string Address
    {
      get { return _address; }
    }

    public ushort TcpPort
    {
      get { return _tcpPort; }
    }

    public void OnRead(byte[] data)
    {
      BelrilixDiagnose.WriteLine("ChannelTransfer.OnRead, LineInfo=({0}), Data=({1})", LineInfo, data.DataToStr());

      lock (_lockData)
      {
        // Appends the whole incoming array after the bytes already staged, so _receivedSize2 grows
        // by its length.
        DataUtils.ArrayToData(data, 0, ref _receiveData2, ref _receivedSize2, DataUtils.Length(data));
      }

      BelrilixDiagnose.WriteLine("ChannelTransfer.OnRead - OK");
    }

    public void Connect()
    {
      BelrilixDiagnose.WriteLine("ChannelTransfer.Connect, LineInfo=({0})", LineInfo);

      ProtocolChannel.ErrorCode errorCode;
      lock (_lock)
      {
        if (Connected)
        {
          BelrilixDiagnose.WriteLine("ChannelTransfer.Connect - OK, Already connected");
          return;
        }
        // Если так произошло, что другое соединение разорвано,
        // установим соединение
        if (!_channelClient.Connected)
        {
          _channelClient.Connect();
        }

        // Registers the address and port on the client; a non-OK code throws before this transfer
        // is added or marked connected.
        _channelClient.Init(_address, _tcpPort, false, out errorCode);
        if (errorCode != ProtocolChannel.ErrorCode.OK)
          throw new Exception(string.Format("ChannelTransfer.Connect, Error={0}", errorCode.EnumToStr()));

        _channelClient.AddTransfer(this);

        // Drops anything buffered from an earlier session, so the first Read sees only new data.
        ResetData();
        _connected = true;
      }
      BelrilixDiagnose.WriteLine("ChannelTransfer.Connect - OK");
    }

    public void Disconnect()
    {
      BelrilixDiagnose.WriteLine("ChannelTransfer.Disconnect, LineInfo=({0})", LineInfo);

      lock (_lock)
      {
        _channelClient.DeleteTransfer(this);
        _connected = false;
        // The handler runs while _lock is still held.
        if (OnDisconnected != null)
          OnDisconnected();
      }

      BelrilixDiagnose.WriteLine("ChannelTransfer.Disconnect - OK");
    }

    public bool Connected
    {
      get
      {
        // True only if the shared client is connected and this transfer has passed Connect without
        // a later Disconnect.
        lock (_lock)
          return _channelClient.Connected && _connected;
      }
    }

    public void Write(byte[] data, int offset, int length)
    {
      BelrilixDiagnose.WriteLine("ChannelTransfer.Write, LineInfo=({0}), Data=({1}), Offset={2}, Length={3}",
        LineInfo, data.DataToStr(), offset, length);

      lock (_lock)
      {
        if (!Connected)
          _channelClient.Connect();

        var writeData = data;
        // Если offset и Length не соответствуют реальной длине массива - 
        // вырезаем массив данных, иначе записываем как есть.
        // Т.е. если необходимо записать несколько массивов, то массивы копируются
        // в новый массив.
        if (offset != 0 || length != DataUtils.Length(data))
          writeData = DataUtils.GetData(data, offset, length);

        ProtocolChannel.ErrorCode errorCode;
        _channelClient.Write(_address, _tcpPort, writeData, out errorCode);
        if (errorCode != ProtocolChannel.ErrorCode.OK)
          throw new Exception(string.Format("ChannelTransfer.Write, Error={0}", errorCode.EnumToStr()));
      }

      BelrilixDiagnose.WriteLine("ChannelTransfer.Write - OK");
    }

    public byte[] Read(int timeout)
    {
      byte[] readData = null;

      lock (_lock)
      {
        if (!Connected)
          _channelClient.Connect();

        // Asks the client to fetch data queued for asynchronous delivery before the staged bytes
        // are collected.
        _channelClient.ReadAsyncCommand(ProtocolChannel.CommandServer.ReadAsync);

        // Добавим данные, полученные асинхронной командой
        // Если пусто - добавлять нечего
        AddReadData();

        // Если пришло данных, разберем их
        int count = 0;
        if (_receivedSize > 0)
        {
          if (OnCompleteReceive == null)
            count = _receivedSize;
          else
          {
            // The handler reports the size of one complete packet in count and gets _receivedSize
            // by ref, so it may change it, for instance when it drops leading bytes.
            bool result = OnCompleteReceive(_receiveData, ref _receivedSize, out count);
            // Если данные не обнаружены
            if (!result)
              count = 0;
          }
        }
        // Если данные обнаружены, сообщим обработчику пакетов о прочитанных данных
        if (count > 0)
        {
          readData = DataUtils.GetData(_receiveData, 0, count);
          // Если при получении было больше данных, чем в результате, 
          // смещаем массив и уменьшаем размер полученных данных на count
          if (_receivedSize > count)
          {
            for (int i = 0; i < _receivedSize - count; i++)
            {
              _receiveData[i] = _receiveData[i + count];
            }
          }
          _receivedSize -= count;
          if (_receivedSize < 0)
            _receivedSize = 0;
        }
      }

      if (DataUtils.Length(readData) > 0)
        BelrilixDiagnose.WriteLine("ChannelTransfer.Read - OK, LineInfo=({0}), Result=({1})",
          LineInfo, readData.DataToStr());
      // Null when no complete packet was available.
      return readData;
    }

    public void PurgeBuffer()
    {
      
    }

    public Quarerio.Common.Shared.CompleteReceiveHandler OnCompleteReceive { get; set; }
    public DisconnectedHandler OnDisconnected { get; set; }

    public string LineInfo
    {
      get { return _lineInfo; }
    }

    #region Private

    private void ResetData()
    {
      lock (_lock)
      {
        _receivedSize = 0;

        lock (_lockData)
        {
          _receivedSize2 = 0;
        }
      }
    }

    /// <summary>
    /// Moves all staged bytes to the end of the main buffer and empties the staging buffer in one
    /// step under _lockData.
    /// </summary>
    private void AddReadData()
    {
      lock (_lockData)
      {
        DataUtils.ArrayToData(_receiveData2, 0, ref _receiveData, ref _receivedSize, _receivedSize2);
        _receivedSize2 = 0;
      }
    }

    #endregion
  }
}
