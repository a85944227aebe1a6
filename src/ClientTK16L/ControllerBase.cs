/*
 * Abstract base for a TK16L controller client. It hands the results of asynchronous protocol
 * operations to delegate fields that callers assign. Derived classes supply the link: the process
 * protocol, the module manager, Connect, Disconnect and the connection state. InitManager builds
 * eight module clients (energy, UK, radio port, TMDA, PIKA16, Modbus, PLC, discovery) around the
 * shared _clientManager and passes this object as their receiver, so module results come back
 * through the interface methods here, each of which invokes its matching handler field when that
 * field is non-null. Either connect callback records the protocol version and info, clears the
 * metrology and program strings, stores the exception and signals _waitConnect for a waiting
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.DM.ModbusUniversal;
using Quarerio.DM.ModbusUniversal.TkClientModule;
using Quarerio.DM.PIKA16;
using Quarerio.DM.PIKA16.Protocol;
using Quarerio.DM.PIKA16.TkClientModule;
using Quarerio.DM.RadioPort;
using Quarerio.DM.RadioPort.Protocol;
using Quarerio.DM.RadioPort.TkClientModule;
using Quarerio.DM.TMDA;
using Quarerio.DM.TMDA.Protocol;
using Quarerio.DM.TMDA.TkClientModule;
using Quarerio.DM.UK;
using Quarerio.DM.UK.TkClientModule;
using Quarerio.Energy.IO;
using Quarerio.Energy.PLC;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.DM.TkClientModule;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.TK_16L.Kernel;
using Quarerio.TK16L.ProtocolModule;
using RemoteAdmin.Client;
using Quarerio.DM.Discovery;
using Quarerio.DM.Discovery.Protocol;
using Quarerio.DM.Discovery.TkClientModule;

namespace ClientTK16L
{
	/// <summary>
	/// Класс обмена двоичными данными по протоколу TK16L
	/// </summary>
	[Quarerio.Common.Shared.ExcludeObfuscation]
	[Serializable]
	public abstract class ControllerBase :
		IDisposable,
		I_ModuleDataReceive
        , IUKReceive
         , IRadioPortReceive
         , ITMDADataReceive
         , IModbusReceive
         , IPLCReceive
        , IPIKA16DataReceive
        , IDiscoveryReceive
    {
		/// <summary>
		/// Receives energy profile results exactly as _OnProfiles gets them: both result codes, the
		/// process error and the exception are passed through unchanged.
		/// </summary>
		public delegate void ProfilesHandler(ProfileLoadData profileData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc);

		public delegate void DrumsHandler(DrumsData drmData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc);

		public delegate void LogBookHandler(EventLogData logData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc);

		public delegate void MeterSessionLogHandler(MeterSessionLogData meterLogData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc);

		/// <summary>
		/// Fed by two callbacks: _OnSyncDesc with a real list, and _OnSyncDescriptionDirectXml with
		/// a null list, so implementations must accept a null tiSyncRes.
		/// </summary>
		public delegate void SyncDescHandler(List<TI_SyncResult> tiSyncRes, ErrorCode processErr, TMy_Exception exc);

		public delegate void ModuleDescHandler(ENERGY_STRUCTURE moduleDesc, ErrorCode processErr, TMy_Exception exc);

		public delegate void SetTimeHandler(long timeDelay, UInt16 channelDelay, ErrorCode processErr, TMy_Exception exc);

		/// <summary>
		/// nullModuleResCode uses the ResultCode enum from TK16L.ProtocolModule, not the
		/// TK16LEnergy ResultCode used by the meter data handlers above.
		/// </summary>
		public delegate void UspdLogBookHandler(List<EventJournal> events, bool isNotFull, Quarerio.TK16L.ProtocolModule.ResultCode nullModuleResCode, ErrorCode processErr, TMy_Exception exc);

		/// <summary>
		/// Parameters arrive in the same order as _OnTimeSourceState receives them; the two
		/// DateTime? values may be null and are forwarded without checks.
		/// </summary>
		public delegate void TimeSourceStateHandler(
			TimeSyncType clockSrcType,
			DateTime? lastSetDtUtc,
			TimeSyncLinkState srcLinkState,
			double lastClockOffset,
			DateTime? tkTimeDataUtc,
			string tkTimeZone,
			Quarerio.TK16L.ProtocolModule.ResultCode nullModuleResCode,
			ErrorCode processErr,
			TMy_Exception exc);

		public delegate void SessionIdUpdateHandler(ErrorCode processErr, TMy_Exception exc);

		public delegate void AddPowerCommandsHandler(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);

		public delegate void AddMeterDirectCommandsHandler(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);

		/// <summary>
		/// The overflow flag and the array come straight from the energy module callback, and the
		/// PLC variant below has the same shape but is fed separately.
		/// </summary>
		public delegate void ReadConsumerPowerHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList);

		public delegate void ReadMeterDirectCommandsStoreHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList);

		public delegate void ReadTariffStoreHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList);

		public delegate void OnPollStateUKHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateUK stateUK);

		public delegate void OnReadConfigUKHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.UK.DeviceParams deviceParams);

		public delegate void OnWriteConfigUKHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.UK.InitResultCode initResultCode);

		public delegate void OnUpdateSessionIDUKHandler(TMy_Exception exc, ErrorCode errorCode);

		/// <summary>
		/// Carries the five byte fields from the UK resource poll unchanged; their meaning is
		/// defined by the UK module.
		/// </summary>
		public delegate void OnPollResourceTKUKHandler(TMy_Exception exc, ErrorCode errorCode, byte version, byte modification, byte countTS, byte countTIT, byte countTU);

		public delegate void OnSetTuMaskHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? utcDt, CompleteCodeControlTU completeCodeTU);

		public delegate void OnControlTUHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? utcDt, CompleteCodeControlTU completeCodeTU);

		public delegate void OnPollStateRPHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateRP stateRP);

		public delegate void OnReadConfigRPHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.RadioPort.DeviceParams[] devicesParams);

		public delegate void OnWriteConfigRPHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.RadioPort.InitResult[] initResult);

		public delegate void OnUpdateSessionIDRPHandler(TMy_Exception exc, ErrorCode errorCode);

		public delegate void OnPollStateTMDAHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateTMDA stateTMDA);

		public delegate void OnReadConfigTMDAHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.TMDA.DeviceParams[] devicesParams);

		public delegate void OnWriteConfigTMDAHandler(TMy_Exception exc, ErrorCode errorCode, int countTMDA);

		public delegate void OnUpdateSessionIDTMDAHandler(TMy_Exception exc, ErrorCode errorCode);

		public delegate void OnPollStateModbusHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateModbus[] stateModbus);

		public delegate void OnReadConfigModbusHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams);

		public delegate void OnWriteConfigModbusHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.ModbusUniversal.InitResultCode[] initResult);

		public delegate void OnAddCommandModbusHandler(TMy_Exception exc, ErrorCode errorCode);

		public delegate void OnUpdateSessionIDModbusHandler(TMy_Exception exc, ErrorCode errorCode);

		public delegate void OnReadConfigPLCHandler(TMy_Exception exc, ErrorCode errorCode, PLC_DESC config);

		public delegate void OnWriteConfigPLCHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.Energy.PLC.DM.Protocol.InitResult[] initResult);

		public delegate void OnUpdateSessionIDPLCHandler(TMy_Exception exc, ErrorCode errorCode);

		public delegate void OnReadMeterStatePLCHandler(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterCurrentState[] meterStateList);

		public delegate void OnReadConsumerPowerPLCHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList);

		/// <summary>
		/// This signature is shared by OnAddCommandsPLCHnd and OnPollMeterNowHnd, and the two are
		/// fed by different interfaces.
		/// </summary>
		public delegate void OnAddCommandsPLCHandler(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);

		public delegate void OnReadDrumsPLCHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDrumsContainer[] meterDrumsList);

		public delegate void OnReadTariffStorePLCHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList);

		public delegate void OnCheckConfigHashPLCHandler(TMy_Exception exc, ErrorCode errorCode, bool hashEqual);

		public delegate void OnReadWorkStorePLCHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, M225JournalWork workStore);

		public delegate void OnReadTopologyPLCHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateRead, List<PlcTreeM225> nodeList);

		public delegate void OnReadProfileStorePLCHandler(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterProfile[] meterProfileList);

		public delegate void OnReadConsumerEventPLCHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterEventBook[] meterEventList);

		public delegate void OnReadCommandStorePLCHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList);

		public delegate void OnAddMeterCommandsPLCHandler(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);

		public delegate void OnPollStatePIKA16Handler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StatePIKA16 statePIKA16);

		public delegate void OnReadConfigPIKA16Handler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.PIKA16.DeviceParams[] devicesParams);

		public delegate void OnWriteConfigPIKA16Handler(TMy_Exception exc, ErrorCode errorCode, int countPIKA16);

		public delegate void OnUpdateSessionIDPIKA16Handler(TMy_Exception exc, ErrorCode errorCode);

		public delegate void OnReadConfigDiscoveryHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.Discovery.DeviceParams deviceParams);

		public delegate void OnWriteConfigDiscoveryHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.Discovery.Protocol.InitResult initResult);

		public delegate void OnStateDiscoveryServerHandler(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, LinkState linkState);

		public delegate void OnStateDiscoveryClientHandler(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, LinkState linkState);

		public delegate void OnReadTKListDiscoveryHandler(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, TKState[] tkList);

		/// <summary>
		/// OnStateTKDiscoveryHandle and OnDataTKDiscoveryHandle end in "Handle" rather than
		/// "Handler"; the names are used as they stand below.
		/// </summary>
		public delegate void OnStateTKDiscoveryHandle(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, string ipAddress, string serialNumber, LinkState linkState);

		public delegate void OnDataTKDiscoveryHandle(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, string serialNumber, LinkState linkState, byte[] data);

		public delegate void OnUpdateSessionIDHandler(TMy_Exception exc, ErrorCode errorCode);

		/// <summary>
		/// Supplied by the derived class; Dispose disposes the backing _processProtocol field, not
		/// whatever this getter returns.
		/// </summary>
		[XmlIgnore]
		public abstract RemoteAdmin.Client.ProcessProtocol ProcessProtocol { get; }

		/// <summary>
		/// Supplied by the derived class; the module clients are built around the _clientManager
		/// field, so that field is what they actually use.
		/// </summary>
		[XmlIgnore]
		public abstract TK16ClientModuleManager ClientManager { get; }

		/// <summary>
		/// Handler fields are public, null by default and excluded from XML serialization. A
		/// receive method invokes one only when it is non-null, so a result that arrives while its
		/// field is null is dropped without notice.
		/// </summary>
		[XmlIgnore]
		public ProfilesHandler OnProfileEnergyHnd = null;

		[XmlIgnore]
		public DrumsHandler OnDrumsHnd = null;

		[XmlIgnore]
		public LogBookHandler OnJournalMeterHnd = null;

		[XmlIgnore]
		public MeterSessionLogHandler OnJournalWorkHnd = null;

		/// <summary>
		/// Assigned once, it receives both the ordinary synchronisation result and the direct-XML
		/// result; see _OnSyncDescriptionDirectXml for how its exception argument is chosen.
		/// </summary>
		[XmlIgnore]
		public SyncDescHandler OnWriteInitHnd = null;

		[XmlIgnore]
		public ModuleDescHandler OnReadInitHnd = null;

		/// <summary>
		/// Only the energy path (_OnSetTime) invokes this; the UK OnSetTime callback does not route
		/// here.
		/// </summary>
		[XmlIgnore]
		public SetTimeHandler OnSetTimeHnd = null;

		[XmlIgnore]
		public UspdLogBookHandler OnJournalUspdHnd = null;

		[XmlIgnore]
		public TimeSourceStateHandler OnTimeSourceStateHnd = null;

		/// <summary>
		/// Invoked from _OnSessionIdUpdateComplete of the energy interface; each other module has
		/// its own session-id field below.
		/// </summary>
		[XmlIgnore]
		public SessionIdUpdateHandler OnSessionIdUpdateHnd = null;

		[XmlIgnore]
		public AddPowerCommandsHandler OnAddPowerCommandsHnd = null;

		[XmlIgnore]
		public AddMeterDirectCommandsHandler OnAddMeterDirectCommandsHnd = null;

		/// <summary>
		/// Fed by the energy interface's _OnReadConsumerPower; the PLC interface's consumer-power
		/// result goes to OnReadConsumerPowerPLCHnd instead.
		/// </summary>
		[XmlIgnore]
		public ReadConsumerPowerHandler OnReadConsumerPowerHnd = null;

		[XmlIgnore]
		public ReadMeterDirectCommandsStoreHandler OnReadMeterDirectCommandsStoreHnd = null;

		[XmlIgnore]
		public ReadTariffStoreHandler OnReadTariffStoreHnd = null;

		[XmlIgnore]
		public OnPollStateUKHandler OnPollStateUKHnd = null;

		[XmlIgnore]
		public OnReadConfigUKHandler OnReadConfigUKHnd = null;

		[XmlIgnore]
		public OnWriteConfigUKHandler OnWriteConfigUKHnd = null;

		[XmlIgnore]
		public OnUpdateSessionIDUKHandler OnUpdateSessionIDUKHnd = null;

		[XmlIgnore]
		public OnPollResourceTKUKHandler OnPollResourceTKUKHnd = null;

		[XmlIgnore]
		public OnSetTuMaskHandler OnSetTuMaskHnd = null;

		[XmlIgnore]
		public OnControlTUHandler OnControlTUHnd = null;

		[XmlIgnore]
		public OnPollStateRPHandler OnPollStateRPHnd = null;

		[XmlIgnore]
		public OnReadConfigRPHandler OnReadConfigRPHnd = null;

		[XmlIgnore]
		public OnWriteConfigRPHandler OnWriteConfigRPHnd = null;

		[XmlIgnore]
		public OnUpdateSessionIDRPHandler OnUpdateSessionIDRPHnd = null;

		[XmlIgnore]
		public OnPollStateTMDAHandler OnPollStateTMDAHnd = null;

		[XmlIgnore]
		public OnReadConfigTMDAHandler OnReadConfigTMDAHnd = null;

		[XmlIgnore]
		public OnWriteConfigTMDAHandler OnWriteConfigTMDAHnd = null;

		[XmlIgnore]
		public OnUpdateSessionIDTMDAHandler OnUpdateSessionIDTMDAHnd = null;

		[XmlIgnore]
		public OnPollStateModbusHandler OnPollStateModbusHnd = null;

		[XmlIgnore]
		public OnReadConfigModbusHandler OnReadConfigModbusHnd = null;

		[XmlIgnore]
		public OnWriteConfigModbusHandler OnWriteConfigModbusHnd = null;

		[XmlIgnore]
		public OnAddCommandModbusHandler OnAddCommandModbusHnd = null;

		[XmlIgnore]
		public OnUpdateSessionIDModbusHandler OnUpdateSessionIDModbusHnd = null;

		[XmlIgnore]
		public OnReadConfigPLCHandler OnReadConfigPLCHnd = null;

		[XmlIgnore]
		public OnWriteConfigPLCHandler OnWriteConfigPLCHnd = null;

		[XmlIgnore]
		public OnUpdateSessionIDPLCHandler OnUpdateSessionIDPLCHnd = null;

		[XmlIgnore]
		public OnReadMeterStatePLCHandler OnReadMeterStatePLCHnd = null;

		[XmlIgnore]
		public OnReadConsumerPowerPLCHandler OnReadConsumerPowerPLCHnd = null;

		[XmlIgnore]
		public OnAddCommandsPLCHandler OnAddCommandsPLCHnd = null;

		[XmlIgnore]
		public OnReadDrumsPLCHandler OnReadDrumsPLCHnd = null;

		[XmlIgnore]
		public OnReadTariffStorePLCHandler OnReadTariffStorePLCHnd = null;

		[XmlIgnore]
		public OnCheckConfigHashPLCHandler OnCheckConfigHashPLCHnd = null;

		[XmlIgnore]
		public OnReadWorkStorePLCHandler OnReadWorkStorePLCHnd = null;

		[XmlIgnore]
		public OnReadTopologyPLCHandler OnReadTopologyPLCHnd = null;

		[XmlIgnore]
		public OnReadProfileStorePLCHandler OnReadProfileStorePLCHnd = null;

		[XmlIgnore]
		public OnReadConsumerEventPLCHandler OnReadConsumerEventPLCHnd = null;

		[XmlIgnore]
		public OnReadCommandStorePLCHandler OnReadCommandStorePLCHnd = null;

		[XmlIgnore]
		public OnAddMeterCommandsPLCHandler OnAddMeterCommandsPLCHnd = null;

		/// <summary>
		/// Despite its handler type, this field is fed by I_ModuleDataReceive._OnPollMeterCommand,
		/// not by any PLC callback.
		/// </summary>
		[XmlIgnore]
		public OnAddCommandsPLCHandler OnPollMeterNowHnd = null;

		[XmlIgnore]
		public OnPollStatePIKA16Handler OnPollStatePIKA16Hnd = null;

		[XmlIgnore]
		public OnReadConfigPIKA16Handler OnReadConfigPIKA16Hnd = null;

		[XmlIgnore]
		public OnWriteConfigPIKA16Handler OnWriteConfigPIKA16Hnd = null;

		[XmlIgnore]
		public OnUpdateSessionIDPIKA16Handler OnUpdateSessionIDPIKA16Hnd = null;

		[XmlIgnore]
		public OnReadConfigDiscoveryHandler OnReadConfigDiscoveryHnd = null;

		[XmlIgnore]
		public OnWriteConfigDiscoveryHandler OnWriteConfigDiscoveryHnd = null;

		[XmlIgnore]
		public OnStateDiscoveryServerHandler OnStateDiscoveryServerHnd = null;

		[XmlIgnore]
		public OnStateDiscoveryClientHandler OnStateDiscoveryClientHnd = null;

		[XmlIgnore]
		public OnReadTKListDiscoveryHandler OnReadTKListDiscoveryHnd = null;

		[XmlIgnore]
		public OnStateTKDiscoveryHandle OnStateTKDiscoveryHnd = null;

		[XmlIgnore]
		public OnDataTKDiscoveryHandle OnDataTKDiscoveryHnd = null;

		/// <summary>
		/// Fed by the public OnUpdateSessionID in the discovery region, which is distinct from the
		/// explicit PLC OnUpdateSessionID feeding OnUpdateSessionIDPLCHnd.
		/// </summary>
		[XmlIgnore]
		public OnUpdateSessionIDHandler OnUpdateSessionIDHnd = null;

        public abstract string LineInfoTK16L { get; }

        public abstract string LineInfoRemoteAdmin { get; }

        /// <summary>
        /// Public fields without XmlIgnore, such as AnswerTimeout, Header and Comment, are written
        /// by XmlSerializer, while handler fields and the Client properties are excluded.
        /// </summary>
        public int AnswerTimeout = 30000;

        public string Header = string.Empty;
        public string Comment = string.Empty;

        /// <summary>
        /// Set by derived classes; Dispose disposes it after the radio port client and before the
        /// energy client, then clears it.
        /// </summary>
        protected RemoteAdmin.Client.ProcessProtocol _processProtocol = null;

		/// <summary>
		/// InitManager passes the current value of this field to every module client constructor,
		/// so it should hold the live manager before any Client property is read. Dispose disposes
		/// it last.
		/// </summary>
		protected TK16ClientModuleManager _clientManager = null;
		/// <summary>
		/// Module client fields stay null until InitManager runs; Dispose checks each for null, so
		/// disposing before first use is harmless.
		/// </summary>
		protected TK16ClientEnergy _clientEnergy = null;
        protected TKClientUK _clientUK = null;
        protected TKClientRP _clientRP = null;
        protected TKClientTMDA _clientTMDA = null;
        protected TKClientPIKA16 _clientPIKA16 = null;
        protected TKClientModbus _clientModbus = null;
        protected TKClientPLC _clientPLC = null;
        protected TKClientDiscovery _clientDiscovery = null;

		/// <summary>
		/// Written by both connect callbacks, including when the exception passed is null, so after
		/// _waitConnect fires it reflects only the latest connection attempt.
		/// </summary>
		protected TMy_Exception _lastException = null;

		/// <summary>
		/// High byte is the major part and low byte the minor part, as GetProtocolVersion formats
		/// it.
		/// </summary>
		protected UInt16 _protocolVersion;
        protected string _protocolInfo = string.Empty;

        /// <summary>
        /// These three strings are reset to empty on every connect callback and are not filled in
        /// this class.
        /// </summary>
        protected string _metrologyVersion = string.Empty;
        protected string _metrologyMD5 = string.Empty;
        protected string _programVersion = string.Empty;

		/// <summary>
		/// Starts non-signalled and is set by the connect callbacks. Nothing here resets it, so
		/// once set it stays signalled until a derived class calls Reset.
		/// </summary>
		protected ManualResetEvent _waitConnect = new ManualResetEvent(false);

		protected string _password = string.Empty;

		protected string _versionBSP = string.Empty;

		/// <summary>
		/// Only SetSerialNumber writes this in this class; it is not cleared on connect.
		/// </summary>
		protected string _serialNumber = string.Empty;

		/// <summary>
		/// Creates no module clients; they appear only when InitManager runs.
		/// </summary>
		protected ControllerBase()
		{

		}

		/// <summary>
		/// Default implementation does nothing, leaves errMsg empty and reports success; derived
		/// classes can override it.
		/// </summary>
		public virtual bool GoToDialUp(out string errMsg)
		{
			errMsg = string.Empty;
			return true;
		}

		public abstract bool Connect(bool showMessage);

		public abstract void Disconnect();

		public abstract bool Connected { get; }

		/// <summary>
		/// Disconnect runs first, while every module client still exists. Then each client is
		/// disposed and its field cleared, and the manager goes last because every module client
		/// was constructed around it. Clearing the fields makes a second Dispose skip the client
		/// disposals, though it still calls Disconnect again.
		/// </summary>
		public virtual void Dispose()
		{
			Disconnect();

			if (_clientPLC != null) { _clientPLC.Dispose(); }
			_clientPLC = null;
			if (_clientModbus != null) { _clientModbus.Dispose(); }
			_clientModbus = null;
			if (_clientPIKA16 != null) { _clientPIKA16.Dispose(); }
			_clientPIKA16 = null;
			if (_clientTMDA != null) { _clientTMDA.Dispose(); }
			_clientTMDA = null;
			if (_clientRP != null) { _clientRP.Dispose(); }
			_clientRP = null;
			if (_processProtocol != null) { _processProtocol.Dispose(); }
			_processProtocol = null;
			if (_clientEnergy != null) { _clientEnergy.Dispose(); }
			_clientEnergy = null;
			if (_clientUK != null) { _clientUK.Dispose(); }
			_clientUK = null;
            if (_clientDiscovery != null) { _clientDiscovery.Dispose(); }
            _clientDiscovery = null;
            if (_clientManager != null) { _clientManager.Dispose(); }
			_clientManager = null;
		}

		/// <summary>
		/// Each read runs InitManager, which disposes all eight existing module clients and builds
		/// new ones. A reference obtained from any Client property is therefore disposed by any
		/// later Client property read, so keep the returned instance instead of reading the
		/// property again.
		/// </summary>
		[XmlIgnore]
		public TK16ClientEnergy ClientEnergy
		{
			get
			{
				InitManager();
				return _clientEnergy;
			}
		}

        /// <summary>
        /// Same rebuild-on-read rule as ClientEnergy: reading this also replaces the energy, radio
        /// port, TMDA, PIKA16, Modbus, PLC and discovery clients.
        /// </summary>
        [XmlIgnore]
        public TKClientUK ClientUK
        {
            get
            {
                InitManager();
                return _clientUK;
            }
        }

        [XmlIgnore]
        public TKClientRP ClientRP
        {
            get
            {
                InitManager();
                return _clientRP;
            }
        }

        [XmlIgnore]
        public TKClientTMDA ClientTMDA
        {
            get
            {
                InitManager();
                return _clientTMDA;
            }
        }

        [XmlIgnore]
        public TKClientPIKA16 ClientPIKA16
        {
            get
            {
                InitManager();
                return _clientPIKA16;
            }
        }

        [XmlIgnore]
        public TKClientModbus ClientModbus
        {
            get
            {
                InitManager();
                return _clientModbus;
            }
        }

        /// <summary>
        /// Reading this recreates all module clients, not just the PLC one.
        /// </summary>
        [XmlIgnore]
        public TKClientPLC ClientPLC
        {
            get
            {
                InitManager();
                return _clientPLC;
            }
        }

        /// <summary>
        /// Reading this recreates all module clients, not just the discovery one.
        /// </summary>
        [XmlIgnore]
        public TKClientDiscovery ClientDiscovery
        {
            get
            {
                InitManager();
                return _clientDiscovery;
            }
        }

		/// <summary>
		/// Formatted from the raw value of the last connect callback; for example 0x0203 gives
		/// "2.3", and 0 gives an empty string.
		/// </summary>
		public string ProtocolVersion
		{
			get
			{
				return GetProtocolVersion(_protocolVersion);
			}
		}

		/// <summary>
		/// Raw value exactly as the last connect callback delivered it; 0 until a connect callback
		/// arrives.
		/// </summary>
		public UInt16 ProtocolBinVersion
		{
			get
			{
				return _protocolVersion;
			}
		}

		public string ProtocolInfo { get { return _protocolInfo; } }

		public string MetrologyVersion { get { return _metrologyVersion; } }

		public string MetrologyMD5 { get { return _metrologyMD5; } }

		public string ProgramVersion { get { return _programVersion; } }

		public string VersionBSP { get { return _versionBSP; } }

		public string SerialNumber { get { return _serialNumber; } }

		/// <summary>
		/// Stores the value as given, with no validation; null is accepted and SerialNumber will
		/// then return null.
		/// </summary>
		public void SetSerialNumber(string serialNumber)
		{
			_serialNumber = serialNumber;
		}

		#region I_ModuleDataReceive Members

		/// <summary>
		/// Fields are written before _waitConnect.Set, so a thread released by the event reads this
		/// connection's version and exception rather than stale ones. The exception is stored even
		/// when null, which clears any earlier one.
		/// </summary>
		void I_ModuleDataReceive._OnConnected(TMy_Exception exc, UInt16 protocolVersion, string protocolInfo)
		{
			_protocolVersion = protocolVersion;
			_protocolInfo = protocolInfo;
			_metrologyVersion = string.Empty;
			_metrologyMD5 = string.Empty;
			_programVersion = string.Empty;
            _lastException = exc;
			_waitConnect.Set();
		}

		/// <summary>
		/// Ignored: version, info and _lastException keep their values from the last connect, and
		/// _waitConnect is not reset.
		/// </summary>
		void I_ModuleDataReceive._OnDisconnected(TMy_Exception exc)
		{
		}

		/// <summary>
		/// Forwarded unchanged; with no OnProfileEnergyHnd assigned the profile data is discarded.
		/// </summary>
		void I_ModuleDataReceive._OnProfiles(ProfileLoadData profileData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnProfileEnergyHnd != null) { OnProfileEnergyHnd(profileData, resCode, cmdCode, processErr, exc); }
		}

		void I_ModuleDataReceive._OnDrums(DrumsData drmData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnDrumsHnd != null) { OnDrumsHnd(drmData, resCode, cmdCode, processErr, exc); }
		}

		void I_ModuleDataReceive._OnLogBook(EventLogData logData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnJournalMeterHnd != null) { OnJournalMeterHnd(logData, resCode, cmdCode, processErr, exc); }
		}

		void I_ModuleDataReceive._OnMeterSessionLog(MeterSessionLogData meterLogData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnJournalWorkHnd != null) { OnJournalWorkHnd(meterLogData, resCode, cmdCode, processErr, exc); }
		}

		/// <summary>
		/// Forwards the synchronisation result list to OnWriteInitHnd, the same field fed by
		/// _OnSyncDescriptionDirectXml.
		/// </summary>
		void I_ModuleDataReceive._OnSyncDesc(List<TI_SyncResult> tiSyncRes, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnWriteInitHnd != null) { OnWriteInitHnd(tiSyncRes, processErr, exc); }
		}

		/// <summary>
		/// The module description read result is forwarded to OnReadInitHnd together with the
		/// process error and exception.
		/// </summary>
		void I_ModuleDataReceive._OnModuleDesc(ENERGY_STRUCTURE moduleDesc, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnReadInitHnd != null) { OnReadInitHnd(moduleDesc, processErr, exc); }
		}

		/// <summary>
		/// The only route into OnSetTimeHnd; timeDelay and channelDelay are passed through without
		/// conversion.
		/// </summary>
		void I_ModuleDataReceive._OnSetTime(long timeDelay, UInt16 channelDelay, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnSetTimeHnd != null) { OnSetTimeHnd(timeDelay, channelDelay, processErr, exc); }
		}

		void I_ModuleDataReceive._OnUspdLogBook(List<EventJournal> events, bool isNotFull, Quarerio.TK16L.ProtocolModule.ResultCode nullModuleResCode, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnJournalUspdHnd != null) { OnJournalUspdHnd(events, isNotFull, nullModuleResCode, processErr, exc); }
		}

		void I_ModuleDataReceive._OnTimeSourceState(
			TimeSyncType clockSrcType,
			DateTime? lastSetDtUtc,
			TimeSyncLinkState srcLinkState,
			double lastClockOffset,
			DateTime? tkTimeDataUtc,
			string tkTimeZone,
			Quarerio.TK16L.ProtocolModule.ResultCode nullModuleResCode,
			ErrorCode processErr,
			TMy_Exception exc)
		{
			if (OnTimeSourceStateHnd != null)
			{
				OnTimeSourceStateHnd(
					clockSrcType,
					lastSetDtUtc,
					srcLinkState,
					lastClockOffset,
					tkTimeDataUtc,
					tkTimeZone,
					nullModuleResCode,
					processErr,
					exc);
			}
		}

		/// <summary>
		/// Quality start and stop, quality data, file-write completion and TI profiles have no
		/// handler fields, so these callbacks discard their results.
		/// </summary>
		void I_ModuleDataReceive._OnStartReadQuality(Quarerio.Protocols.TK16LEnergy.ResultCode cmndCode, Quarerio.Protocols.TK16LEnergy.ResultCode resultCode, ErrorCode processErr, TMy_Exception exc)
		{

		}

		void I_ModuleDataReceive._OnStopReadQuality(Quarerio.Protocols.TK16LEnergy.ResultCode cmndCode, Quarerio.Protocols.TK16LEnergy.ResultCode resultCode, ErrorCode processErr, TMy_Exception exc)
		{

		}

		void I_ModuleDataReceive._OnQualityDataReceived(QualityData[] qualityData)
		{

		}

		void I_ModuleDataReceive._OnWriteFileComplete(ErrorCode processErr, TMy_Exception exc)
		{
			
		}

		void I_ModuleDataReceive._OnTiProfiles(TiProfileLoadData profileData, Quarerio.Protocols.TK16LEnergy.ResultCode resCode, Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr, TMy_Exception exc)
		{
			
		}

		/// <summary>
		/// Energy-module session id completion; module-specific session id results go to their own
		/// fields.
		/// </summary>
		void I_ModuleDataReceive._OnSessionIdUpdateComplete(ErrorCode processErr, TMy_Exception exc)
		{
			if (OnSessionIdUpdateHnd != null)
			{
				OnSessionIdUpdateHnd(processErr, exc);
			}
		}

		/// <summary>
		/// The description hash result is discarded because no handler field exists for it.
		/// </summary>
		void I_ModuleDataReceive._OnGetModuleDescriptionHash(string hash, Quarerio.Protocols.TK16LEnergy.ResultCode cmndCode, Quarerio.Protocols.TK16LEnergy.ResultCode resultCode, ErrorCode processErr, TMy_Exception exc)
		{
		}

		/// <summary>
		/// Reuses OnWriteInitHnd with a null list. A non-zero cmndCode replaces the incoming
		/// exception with a new one whose message ends in the numeric code (cmndCode 5 gives a
		/// message ending ":5"). When cmndCode is 0, exc is passed as received. resultCode is not
		/// forwarded in either case.
		/// </summary>
		void I_ModuleDataReceive._OnSyncDescriptionDirectXml(Quarerio.Protocols.TK16LEnergy.ResultCode cmndCode, Quarerio.Protocols.TK16LEnergy.ResultCode resultCode, ErrorCode processErr, TMy_Exception exc)
		{
			if (OnWriteInitHnd != null)
			{
				OnWriteInitHnd(null, processErr,
					cmndCode != 0 ?
						new TMy_Exception("Ошибка команды:" + (int)cmndCode) : 
						exc);
			}
		}

		/// <summary>
		/// This explicit implementation is what calls through I_ModuleDataReceive reach; the public
		/// _OnAddPowerCommands further down is a separate, empty method.
		/// </summary>
		void I_ModuleDataReceive._OnAddPowerCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
		{
			if (OnAddPowerCommandsHnd != null)
			{
				OnAddPowerCommandsHnd(exc, errorCode, commandResult);
			}
		}

		void I_ModuleDataReceive._OnAddMeterDirectCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
		{
			if (OnAddMeterDirectCommandsHnd != null)
			{
				OnAddMeterDirectCommandsHnd(exc, errorCode, commandResult);
			}
		}

		/// <summary>
		/// Energy-interface consumer power result; the PLC interface's result of the same shape
		/// goes to OnReadConsumerPowerPLCHnd.
		/// </summary>
		void I_ModuleDataReceive._OnReadConsumerPower(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList)
		{
			if (OnReadConsumerPowerHnd != null)
			{
				OnReadConsumerPowerHnd(exc, errorCode, overflow, meterPowerList);
			}
		}

		void I_ModuleDataReceive._OnReadMeterDirectCommandsStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList)
		{
			if (OnReadMeterDirectCommandsStoreHnd != null)
			{
				OnReadMeterDirectCommandsStoreHnd(exc, errorCode, overflow, meterCommandList);
			}
		}

		void I_ModuleDataReceive._OnReadTariffStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList)
		{
			if (OnReadTariffStoreHnd != null)
			{
				OnReadTariffStoreHnd(exc, errorCode, overflow, meterTariffList);
			}
		}

		/// <summary>
		/// Poll-meter results go to OnPollMeterNowHnd, whose type is shared with the PLC
		/// add-commands handler.
		/// </summary>
		void I_ModuleDataReceive._OnPollMeterCommand(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
		{
			if (OnPollMeterNowHnd != null)
			{
				OnPollMeterNowHnd(exc, errorCode, commandResult);
			}
		}
		#endregion

		#region IUKReceive

		/// <summary>
		/// Performs the same bookkeeping and signal as I_ModuleDataReceive._OnConnected, so either
		/// connect path leaves identical state and releases the same waiters.
		/// </summary>
		public void OnConnected(TMy_Exception except, UInt16 protocolVersion, string protocolInfo)
		{
			_protocolVersion = protocolVersion;
			_protocolInfo = protocolInfo;
			_metrologyVersion = string.Empty;
			_metrologyMD5 = string.Empty;
			_programVersion = string.Empty;
			_lastException = except;
			_waitConnect.Set();
		}

		/// <summary>
		/// Ignored, like the energy interface's disconnect callback; nothing is reset.
		/// </summary>
		public void OnDisconnected(TMy_Exception except)
		{
			
		}

		/// <summary>
		/// UK poll state is forwarded; dateTime may be null and is passed on as is.
		/// </summary>
		void IUKReceive.OnPollStateUK(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateUK stateUK)
		{
			if (OnPollStateUKHnd != null)
			{
				OnPollStateUKHnd(exc, errorCode, dateTime, stateUK);
			}
		}

		void IUKReceive.OnReadConfigUK(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.UK.DeviceParams deviceParams)
		{
			if (OnReadConfigUKHnd != null)
			{
				OnReadConfigUKHnd(exc, errorCode, deviceParams);
			}
		}

		void IUKReceive.OnWriteConfigUK(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.UK.InitResultCode initResultCode)
		{
			if (OnWriteConfigUKHnd != null)
			{
				OnWriteConfigUKHnd(exc, errorCode, initResultCode);
			}
		}

		void IUKReceive.OnUpdateSessionIDUK(TMy_Exception exc, ErrorCode errorCode)
		{
			if (OnUpdateSessionIDUKHnd != null)
			{
				OnUpdateSessionIDUKHnd(exc, errorCode);
			}
		}

		/// <summary>
		/// The five byte values from the resource poll are forwarded in the order received.
		/// </summary>
		void IUKReceive.OnPollResourceTKUK(TMy_Exception exc, ErrorCode errorCode, byte version, byte modification, byte countTS, byte countTIT, byte countTU)
		{
			if (OnPollResourceTKUKHnd != null)
			{
				OnPollResourceTKUKHnd(exc, errorCode, version, modification, countTS, countTIT, countTU);
			}
		}

		void IUKReceive.OnSetTuMask(TMy_Exception exc, ErrorCode errorCode, DateTime? utcDt, CompleteCodeControlTU completeCodeTU)
		{
			if (OnSetTuMaskHnd != null)
			{
				OnSetTuMaskHnd(exc, errorCode, utcDt, completeCodeTU);
			}
		}

		/// <summary>
		/// TIT value-mask results are discarded because no handler field exists for them.
		/// </summary>
		void IUKReceive.OnSetTitValueMask(TMy_Exception exc, ErrorCode errorCode, DateTime? utcDt, ESetTitValueErrorCode setTitErrorCode)
		{
		}

		/// <summary>
		/// The UK set-time result is discarded; OnSetTimeHnd receives only the energy module's
		/// set-time result.
		/// </summary>
		void IUKReceive.OnSetTime(TMy_Exception exc, ErrorCode errorCode, long timeDelay, ushort channelDelay)
		{
		}

		void IUKReceive.OnControlTU(TMy_Exception exc, ErrorCode errorCode, DateTime? utcDt, CompleteCodeControlTU completeCodeTU)
		{
			if (OnControlTUHnd != null)
			{
				OnControlTUHnd(exc, errorCode, utcDt, completeCodeTU);
			}
		}

		/// <summary>
		/// CPU id results are discarded; no handler field exists for them.
		/// </summary>
		public void OnReadCpuId(TMy_Exception exc, ErrorCode errorCode, EReadCpuIdErrorCode readCpuIdErrorCode, string cpuId)
		{
		}
		#endregion
		#region IRadioPortReceive
		/// <summary>
		/// Radio port results are forwarded by public methods; each invokes its field only when
		/// non-null.
		/// </summary>
		public void OnPollStateRP(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateRP stateRP)
		{
			if (OnPollStateRPHnd != null)
			{
				OnPollStateRPHnd(exc, errorCode, dateTime, stateRP);
			}
		}

		public void OnReadConfigRP(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.RadioPort.DeviceParams[] devicesParams)
		{
			if (OnReadConfigRPHnd != null)
			{
				OnReadConfigRPHnd(exc, errorCode, devicesParams);
			}
		}

		/// <summary>
		/// The initResult array is forwarded without inspection; per-device outcomes are left to
		/// the handler.
		/// </summary>
		public void OnWriteConfigRP(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.RadioPort.InitResult[] initResult)
		{
			if (OnWriteConfigRPHnd != null)
			{
				OnWriteConfigRPHnd(exc, errorCode, initResult);
			}
		}

		public void OnUpdateSessionIDRP(TMy_Exception exc, ErrorCode errorCode)
		{
			if (OnUpdateSessionIDRPHnd != null)
			{
				OnUpdateSessionIDRPHnd(exc, errorCode);
			}
		}
		#endregion

		#region ITMDADataReceive
		/// <summary>
		/// TMDA results follow the same forward-if-assigned pattern.
		/// </summary>
		public void OnPollStateTMDA(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateTMDA stateTMDA)
		{
			if (OnPollStateTMDAHnd != null)
			{
				OnPollStateTMDAHnd(exc, errorCode, dateTime, stateTMDA);
			}
		}

		public void OnReadConfigTMDA(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.TMDA.DeviceParams[] devicesParams)
		{
			if (OnReadConfigTMDAHnd != null)
			{
				OnReadConfigTMDAHnd(exc, errorCode, devicesParams);
			}
		}

		/// <summary>
		/// countTMDA is passed through unchanged.
		/// </summary>
		public void OnWriteConfigTMDA(TMy_Exception exc, ErrorCode errorCode, int countTMDA)
		{
			if (OnWriteConfigTMDAHnd != null)
			{
				OnWriteConfigTMDAHnd(exc, errorCode, countTMDA);
			}
		}

		public void OnUpdateSessionIDTMDA(TMy_Exception exc, ErrorCode errorCode)
		{
			if (OnUpdateSessionIDTMDAHnd != null)
			{
				OnUpdateSessionIDTMDAHnd(exc, errorCode);
			}
		}
		#endregion
		#region IModbusReceive
		/// <summary>
		/// Modbus callbacks are implemented explicitly, so they are reachable only through
		/// IModbusReceive.
		/// </summary>
		void IModbusReceive.OnPollStateModbus(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateModbus[] stateModbus)
		{
			if (OnPollStateModbusHnd != null)
			{
				OnPollStateModbusHnd(exc, errorCode, dateTime, stateModbus);
			}
		}

		void IModbusReceive.OnReadConfigModbus(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.ModbusUniversal.DeviceParams[] devicesParams)
		{
			if (OnReadConfigModbusHnd != null)
			{
				OnReadConfigModbusHnd(exc, errorCode, devicesParams);
			}
		}

		void IModbusReceive.OnWriteConfigModbus(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.ModbusUniversal.InitResultCode[] initResult)
		{
			if (OnWriteConfigModbusHnd != null)
			{
				OnWriteConfigModbusHnd(exc, errorCode, initResult);
			}
		}

		void IModbusReceive.OnAddCommandModbus(TMy_Exception exc, ErrorCode errorCode)
		{
			if (OnAddCommandModbusHnd != null)
			{
				OnAddCommandModbusHnd(exc, errorCode);
			}
		}

		void IModbusReceive.OnUpdateSessionIDModbus(TMy_Exception exc, ErrorCode errorCode)
		{
			if (OnUpdateSessionIDModbusHnd != null)
			{
				OnUpdateSessionIDModbusHnd(exc, errorCode);
			}
		}
		#endregion
		#region IPLCReceive
		/// <summary>
		/// IDiscoveryReceive also declares OnReadConfig and OnWriteConfig, and explicit
		/// implementation keeps each interface's call on its own handler field.
		/// </summary>
		void IPLCReceive.OnReadConfig(TMy_Exception exc, ErrorCode errorCode, PLC_DESC config)
		{
			if (OnReadConfigPLCHnd != null)
			{
				OnReadConfigPLCHnd(exc, errorCode, config);
			}
		}

		void IPLCReceive.OnWriteConfig(TMy_Exception exc, ErrorCode errorCode, Quarerio.Energy.PLC.DM.Protocol.InitResult[] initResult)
		{
			if (OnWriteConfigPLCHnd != null)
			{
				OnWriteConfigPLCHnd(exc, errorCode, initResult);
			}
		}

		/// <summary>
		/// Calls through IPLCReceive land here and feed OnUpdateSessionIDPLCHnd, not the public
		/// OnUpdateSessionID below, which feeds OnUpdateSessionIDHnd.
		/// </summary>
		void IPLCReceive.OnUpdateSessionID(TMy_Exception exc, ErrorCode errorCode)
		{
			if (OnUpdateSessionIDPLCHnd != null)
			{
				OnUpdateSessionIDPLCHnd(exc, errorCode);
			}
		}

		void IPLCReceive.OnReadMeterState(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterCurrentState[] meterStateList)
		{
			if (OnReadMeterStatePLCHnd != null)
			{
				OnReadMeterStatePLCHnd(exc, errorCode, meterStateList);
			}
		}

		/// <summary>
		/// The PLC consumer-power result goes to its own field, separate from
		/// OnReadConsumerPowerHnd fed by the energy interface.
		/// </summary>
		void IPLCReceive.OnReadConsumerPower(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList)
		{
			if (OnReadConsumerPowerPLCHnd != null)
			{
				OnReadConsumerPowerPLCHnd(exc, errorCode, overflow, meterPowerList);
			}
		}

		void IPLCReceive.OnAddCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
		{
			if (OnAddCommandsPLCHnd != null)
			{
				OnAddCommandsPLCHnd(exc, errorCode, commandResult);
			}
		}

		void IPLCReceive.OnReadDrums(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDrumsContainer[] meterDrumsList)
		{
			if (OnReadDrumsPLCHnd != null)
			{
				OnReadDrumsPLCHnd(exc, errorCode, overflow, meterDrumsList);
			}
		}

		void IPLCReceive.OnReadTariffStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList)
		{
			if (OnReadTariffStorePLCHnd != null)
			{
				OnReadTariffStorePLCHnd(exc, errorCode, overflow, meterTariffList);
			}
		}

		void IPLCReceive.OnCheckConfigHash(TMy_Exception exc, ErrorCode errorCode, bool hashEqual)
		{
			if (OnCheckConfigHashPLCHnd != null)
			{
				OnCheckConfigHashPLCHnd(exc, errorCode, hashEqual);
			}
		}

		void IPLCReceive.OnReadWorkStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, M225JournalWork workStore)
		{
			if (OnReadWorkStorePLCHnd != null)
			{
				OnReadWorkStorePLCHnd(exc, errorCode, overflow, workStore);
			}
		}

		/// <summary>
		/// dateRead may be null and nodeList is forwarded as the same list object.
		/// </summary>
		void IPLCReceive.OnReadTopology(TMy_Exception exc, ErrorCode errorCode, DateTime? dateRead, List<PlcTreeM225> nodeList)
		{
			if (OnReadTopologyPLCHnd != null)
			{
				OnReadTopologyPLCHnd(exc, errorCode, dateRead, nodeList);
			}
		}

		/// <summary>
		/// This callback has no overflow flag, unlike the other PLC store reads.
		/// </summary>
		void IPLCReceive.OnReadProfileStore(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterProfile[] meterProfileList)
		{
			if (OnReadProfileStorePLCHnd != null)
			{
				OnReadProfileStorePLCHnd(exc, errorCode, meterProfileList);
			}
		}

		void IPLCReceive.OnReadConsumerEvent(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterEventBook[] meterEventList)
		{
			if (OnReadConsumerEventPLCHnd != null) { OnReadConsumerEventPLCHnd(exc, errorCode, overflow, meterEventList); }
		}

		void IPLCReceive.OnReadCommandStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList)
		{
			if (OnReadCommandStorePLCHnd != null) { OnReadCommandStorePLCHnd(exc, errorCode, overflow, meterCommandList); }
		}

		void IPLCReceive.OnAddMeterCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
		{
			if (OnAddMeterCommandsPLCHnd != null) { OnAddMeterCommandsPLCHnd(exc, errorCode, commandResult); }
		}

        /// <summary>
        /// These public methods share names with explicit I_ModuleDataReceive members. Calls
        /// through that interface resolve to the explicit versions, which forward, while direct
        /// calls on the class reach these empty bodies.
        /// </summary>
        public void _OnAddPowerCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
        {
        }

        public void _OnAddMeterDirectCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
        {
        }   

        public void _OnReadConsumerPower(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList)
        {
        }

        public void _OnReadMeterDirectCommandsStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList)
        {
        }

        public void _OnReadTariffStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList)
        {
        }

        #endregion
        #region IPIKA16Receive
        /// <summary>
        /// PIKA16 results are forwarded by public methods when the matching field is assigned.
        /// </summary>
        public void OnPollStatePIKA16(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StatePIKA16 statePIKA16)
		{
			if (OnPollStatePIKA16Hnd != null)
			{
				OnPollStatePIKA16Hnd(exc, errorCode, dateTime, statePIKA16);
			}
		}

		public void OnReadConfigPIKA16(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.PIKA16.DeviceParams[] devicesParams)
		{
			if (OnReadConfigPIKA16Hnd != null)
			{
				OnReadConfigPIKA16Hnd(exc, errorCode, devicesParams);
			}
		}

		/// <summary>
		/// countPIKA16 is passed through unchanged.
		/// </summary>
		public void OnWriteConfigPIKA16(TMy_Exception exc, ErrorCode errorCode, int countPIKA16)
		{
			if (OnWriteConfigPIKA16Hnd != null)
			{
				OnWriteConfigPIKA16Hnd(exc, errorCode, countPIKA16);
			}
		}

		public void OnUpdateSessionIDPIKA16(TMy_Exception exc, ErrorCode errorCode)
		{
			if (OnUpdateSessionIDPIKA16Hnd != null)
			{
				OnUpdateSessionIDPIKA16Hnd(exc, errorCode);
			}
		}
		#endregion
        #region IDiscoveryReceive
        /// <summary>
        /// Explicit implementation keeps this apart from IPLCReceive.OnReadConfig, which feeds
        /// OnReadConfigPLCHnd.
        /// </summary>
        void IDiscoveryReceive.OnReadConfig(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.Discovery.DeviceParams deviceParams)
        {
            if (OnReadConfigDiscoveryHnd != null)
            {
                OnReadConfigDiscoveryHnd(exc, errorCode, deviceParams);
            }
        }

        void IDiscoveryReceive.OnWriteConfig(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.Discovery.Protocol.InitResult initResult)
        {
            if (OnWriteConfigDiscoveryHnd != null)
            {
                OnWriteConfigDiscoveryHnd(exc, errorCode, initResult);
            }
        }

        /// <summary>
        /// Server and client state callbacks have identical signatures but feed separate fields.
        /// </summary>
        void IDiscoveryReceive.OnStateDiscoveryServer(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, LinkState linkState)
        {
            if (OnStateDiscoveryServerHnd != null)
            {
                OnStateDiscoveryServerHnd(exc, errorCode, deviceID, dateTime, linkState);
            }
        }

        void IDiscoveryReceive.OnStateDiscoveryClient(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, LinkState linkState)
        {
            if (OnStateDiscoveryClientHnd != null)
            {
                OnStateDiscoveryClientHnd(exc, errorCode, deviceID, dateTime, linkState);
            }
        }

        void IDiscoveryReceive.OnReadTKList(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, TKState[] tkList)
        {
            if (OnReadTKListDiscoveryHnd != null)
            {
                OnReadTKListDiscoveryHnd(exc, errorCode, deviceID, dateTime, tkList);
            }
        }

        /// <summary>
        /// Public implicit implementation; ipAddress and serialNumber are forwarded as received.
        /// </summary>
        public void OnStateTK(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, string ipAddress, string serialNumber, LinkState linkState)
        {
            if (OnStateTKDiscoveryHnd != null)
            {
                OnStateTKDiscoveryHnd(exc, errorCode, deviceID, dateTime, ipAddress, serialNumber, linkState);
            }
        }

        /// <summary>
        /// The data array is passed on as the same object, with no copy made here.
        /// </summary>
        void IDiscoveryReceive.OnDataTK(TMy_Exception exc, ErrorCode errorCode, string deviceID, DateTime dateTime, string serialNumber, LinkState linkState, byte[] data)
        {
            if (OnDataTKDiscoveryHnd != null)
            {
                OnDataTKDiscoveryHnd(exc, errorCode, deviceID, dateTime, serialNumber, linkState, data);
            }
        }

        /// <summary>
        /// Public method feeding OnUpdateSessionIDHnd; the explicit IPLCReceive version above takes
        /// precedence for calls made through that interface.
        /// </summary>
        public void OnUpdateSessionID(TMy_Exception exc, ErrorCode errorCode)
        {
            if (OnUpdateSessionIDHnd != null)
            {
                OnUpdateSessionIDHnd(exc, errorCode);
            }
        }
        #endregion

        /// <summary>
        /// For each module in turn, the previous client is disposed and a new one is constructed
        /// with the current _clientManager and this object as receiver, so module results call back
        /// into this instance's interface methods. The order is energy, UK, radio port, TMDA,
        /// PIKA16, Modbus, PLC, discovery. _clientManager itself is not touched, and the method
        /// returns true whether or not the manager is set.
        /// </summary>
        protected virtual bool InitManager()
		{
			if (_clientEnergy != null) { _clientEnergy.Dispose(); }

			_clientEnergy = new TK16ClientEnergy(_clientManager, this);

            if (_clientUK != null) { _clientUK.Dispose(); }

            _clientUK = new TKClientUK(_clientManager, this);

            if (_clientRP != null) { _clientRP.Dispose(); }

            _clientRP = new TKClientRP(_clientManager, this);

            if (_clientTMDA != null) { _clientTMDA.Dispose(); }

            _clientTMDA = new TKClientTMDA(_clientManager, this);

            if (_clientPIKA16 != null) { _clientPIKA16.Dispose(); }

            _clientPIKA16 = new TKClientPIKA16(_clientManager, this);

            if (_clientModbus != null) { _clientModbus.Dispose(); }

            _clientModbus = new TKClientModbus(_clientManager, this);

            if (_clientPLC != null) { _clientPLC.Dispose(); }

            _clientPLC = new TKClientPLC(_clientManager, this);

            if (_clientDiscovery != null) { _clientDiscovery.Dispose(); }

            _clientDiscovery = new TKClientDiscovery(_clientManager, this);

            return true;
		}

		/// <summary>
		/// Splits the value into high and low bytes joined by a dot; for example 266 (0x010A) gives
		/// "1.10". Zero is treated as no version and yields an empty string.
		/// </summary>
		protected string GetProtocolVersion(UInt16 version)
		{
			if (version == 0) { return string.Empty; }

			return string.Format("{0}.{1}",
				(byte)((version >> 8) & 0xFF),
				(byte)(version & 0xFF));
		}

		/// <summary>
		/// Both values are read from the static Config.Params on every call, so changes there are
		/// picked up immediately; nothing is cached in this class.
		/// </summary>
		protected static void GetPassword(out UserType userType, out string password)
		{
			userType = Config.Params.UserType;
			password = Config.Params.Password;
		}
	}
}
