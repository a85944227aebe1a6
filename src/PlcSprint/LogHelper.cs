/*
 * Formats PLC protocol structures into one-line text for logging. Composite values call the
 * narrower formatters and wrap each nested result in parentheses, so a packet prints its header,
 * options, flags and units as nested groups. Arrays go through DataUtils.ObjectArrayToStr, which
 * is given a formatter for each element, and the HexToStr overloads print numbers as fixed-width
 * uppercase hex.
 */
using System;
using Quarerio.Common.Shared;

namespace PlcSprint
{
    public static class LogHelper
    {
        public static string VersionParamsToStr(Protocol.VersionParams version)
        {
            return string.Format("Major={0}, Minor={1}, Release={2}, Build={3}", version.Major, version.Minor, version.Release, version.Build);
        }

        /// <summary>
        /// Reads LineInfo directly, so a null transfer throws a NullReferenceException.
        /// </summary>
        public static string TransferToStr(ITransfer transfer)
        {
            return transfer.LineInfo;
        }
        public static string PhaseNodesListToStr(Protocol.PhaseNodes[] phaseNodesList)
        {
            return DataUtils.ObjectArrayToStr(phaseNodesList, PhaseNodesToStr);
        }

        /// <summary>
        /// Serial numbers are printed in hex through HexListToStr, and the phase is printed through
        /// DataUtils.EnumToStr.
        /// </summary>
        public static string PhaseNodesToStr(Protocol.PhaseNodes phaseNodes)
        {
            return string.Format("Phase={0}, SerialNumbers=({1}), TotalCount={2}", 
                DataUtils.EnumToStr(phaseNodes.Phase), HexListToStr(phaseNodes.SerialNumbers), phaseNodes.TotalCount);
        }

        /// <summary>
        /// The RDMS parameters are nested in parentheses through RDMSParamsToStr.
        /// </summary>
        public static string InitParamsInputToStr(Protocol.InitParamsInput initInput)
        {
            return string.Format("ScanPeriod={0}, UseOnlyPhaseA={1}, MaxHops={2}, HiSpeed={3}, RdmsParams=({4})", 
                initInput.ScanPeriod, initInput.UseOnlyPhaseA, initInput.MaxHops, initInput.HighSpeed, RDMSParamsToStr(initInput.RdmsParams));
        }

        public static string RDMSParamsToStr(Protocol.RDMSParams rdmsParams)
        {
            return string.Format("RouteLength={0}, DataLength={1}, Marker={2}, Number={3}, Flag={4}, HighSpeed={5}, Direction={6}", 
                rdmsParams.RouteLength, rdmsParams.DataLength, 
                rdmsParams.Marker, rdmsParams.Number, rdmsParams.Flag, 
                rdmsParams.HighSpeed, rdmsParams.Direction);
        }

        /// <summary>
        /// The version is nested through VersionParamsToStr, and the modem mode is printed as an
        /// enum name.
        /// </summary>
        public static string InitParamsOutputToStr(Protocol.InitParamsOutput initOutput)
        {
            return string.Format("Version=({0}), ModemMode={1}, SizeRx={2}, SizeTx={3}", 
                VersionParamsToStr(initOutput.Version), DataUtils.EnumToStr(initOutput.ModemMode), 
                initOutput.SizeRx, initOutput.SizeTx);
        }

        /// <summary>
        /// Top of the packet chain. It descends through the header, options and flags, and through
        /// the payload's units.
        /// </summary>
        public static string PacketToStr(Protocol.Packet packet)
        {
            return string.Format("Header=({0}), Payload=({1})", PacketHeaderToStr(packet.Header), PacketPayloadToStr(packet.Payload));
        }

        public static string PacketPayloadToStr(Protocol.PacketPayload payload)
        {
            return string.Format("Units=({0})", UnitListToStr(payload.Units));
        }

        public static string UnitListToStr(Protocol.Unit[] unitList)
        {
            return DataUtils.ObjectArrayToStr(unitList, UnitToStr);
        }

        /// <summary>
        /// Frame bytes are rendered by DataUtils.DataToStr and not by the hex helpers here.
        /// </summary>
        public static string UnitToStr(Protocol.Unit unit)
        {
            return string.Format("Header=({0}), Frames=({1})", 
                UnitHeaderToStr(unit.Header), DataUtils.DataToStr(unit.Frames));
        }

        /// <summary>
        /// OpCode and Vid are printed in hex, while UMarker uses its default formatting.
        /// </summary>
        public static string UnitHeaderToStr(Protocol.UnitHeader header)
        {
            return string.Format("UMarker={0}, OpCode={1}, Vid={2}", header.UMarker, HexToStr(header.OpCode), HexToStr(header.Vid));
        }

        public static string PacketHeaderToStr(Protocol.PacketHeader header)
        {
            return string.Format("HMarker={0}, Options=({1}), Addr={2}", 
                header.HMarker, PacketOptionsToStr(header.Options), HexToStr(header.Addr));
        }

        /// <summary>
        /// Key and Destination are printed through DataUtils.EnumToStr, and the flags are nested
        /// through OptionsFlagsToStr.
        /// </summary>
        public static string PacketOptionsToStr(Protocol.PacketOptions options)
        {
            return string.Format("Key={0}, Flags=({1}), Destination={2}", 
                DataUtils.EnumToStr(options.Key), 
                OptionsFlagsToStr(options.Flags), DataUtils.EnumToStr(options.Destination));
        }

        public static string OptionsFlagsToStr(Protocol.OptionsFlags flags)
        {
            return string.Format("Destination={0}, Interface={1}", 
                DataUtils.EnumToStr(flags.Destination), DataUtils.EnumToStr(flags.Interface));
        }

        /// <summary>
        /// Each element of the array is printed through HexToStr.
        /// </summary>
        public static string HexListToStr(uint[] route)
        {
            return DataUtils.ObjectArrayToStr(route, HexToStr);
        }

        /// <summary>
        /// Always eight hex digits, so 255 becomes "0x000000FF".
        /// </summary>
        public static string HexToStr(uint value)
        {
            return string.Format("0x{0:X8}", value);
        }

        /// <summary>
        /// Each value is followed by a semicolon, so {1, 2} gives "0x00000001;0x00000002;". An
        /// empty array gives an empty string, and a null array throws in the foreach.
        /// </summary>
        public static string HexToStr(uint[] valueArr)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (uint value in valueArr)
                sb.AppendFormat("0x{0:X8};", value);
            return sb.ToString();
        }

        /// <summary>
        /// Always two hex digits, so 10 becomes "0x0A".
        /// </summary>
        public static string HexToStr(byte value)
        {
            return string.Format("0x{0:X2}", value);
        }
    }
}
