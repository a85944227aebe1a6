/*
 * Holds the state shared by consumer meter commands: issue, expiry and completion times,
 * processing status, a server id and a tag. Subclasses copy these fields into their clones through
 * CloneTo.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.ConsumerData
{
    [ExcludeObfuscation]
    public class ConsumerMeterCommand
    {
        public DateTime CmdDt = DateTime.MinValue;

        //Время жизни команды
        public DateTime LifeTimeDt = DateTime.MaxValue;

        //Статус обработки
        public EConsumerMeterCommandStatus Status = EConsumerMeterCommandStatus.InQuery;
        public DateTime DoneDt = DateTime.MinValue;
        public int ServerId;
        public int Tag;
        public virtual string GetInfo()
        {
            return string.Empty;
        }

        /// <summary>
        /// Copies only the base fields, so a subclass must copy its own fields after calling this.
        /// </summary>
        protected void CloneTo(ConsumerMeterCommand clone)
        {
            clone.CmdDt = CmdDt;
            clone.DoneDt = DoneDt;
            clone.LifeTimeDt = LifeTimeDt;
            clone.ServerId = ServerId;
            clone.Status = Status;
            clone.Tag = Tag;
        }
    }
}
