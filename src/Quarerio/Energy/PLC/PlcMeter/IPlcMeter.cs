/*
 * Contract for a meter-type-specific encoder. For a parameter read (tariff, phase and parameter
 * type) or for a PlcMeterCommandBase, it checks support, builds the outgoing bytes, parses such
 * bytes back, and decodes an answer buffer that is passed with an explicit length.
 */
using System.Runtime.Serialization.Formatters.Binary;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.PlcMeter.Commands;





namespace Quarerio.Energy.PLC.PlcMeter
{
    public interface IPlcMeter
    {
        bool CheckSupportedParameter(EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype);
        /// <summary>
        /// Building a request can return a second byte array through cmdpart2. The command
        /// overloads of FromOutData and ReadAnswerData take the first part's command and answer,
        /// which carries the first part forward when decoding.
        /// </summary>
        byte[] CreateOutData(EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype, out byte[] cmdpart2  );
        bool FromOutData( byte[] outdata, int outlength, out EPLCIITarif tarif, out EPLCIIPhase phase, out EPLCIIParamType ptype);
        PlcMeterCommandAnswerBase ReadAnswerData(PlcMeterCommandAnswerBase cmd, 
            EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype, byte[] outdata, byte[] answer, int answerlength);
        EPLCIIMeterType MeterType { get; }

        bool CheckSupportedCommand(PlcMeterCommandBase cmd);
        byte[] CreateOutData(PlcMeterCommandBase cmd, out byte[] cmdpart2);
        bool FromOutData(byte[] outdata, int outlength, out PlcMeterCommandBase cmd, out bool lookpart2, PlcMeterCommandBase cmdPart1);
        PlcMeterCommandAnswerBase ReadAnswerData(PlcMeterCommandBase cmd, PlcMeterCommandAnswerBase cmdpart1, byte[] answer, int answerlength);
        byte[] CreateEventBookCmdOutData(int cmdIndex);


    }
}
