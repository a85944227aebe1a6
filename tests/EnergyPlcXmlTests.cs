using System;
using System.IO;
using System.Text;
using System.Xml;
using Quarerio.Energy.IO;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.IO;
using Quarerio.Protocols.TK16LEnergy;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// PLC and Energy module configuration XML: PLC_DESC and TARIFF_DESC write and read back.
    /// </summary>
    public class EnergyPlcXmlTests
    {
        /// <summary>
        /// The same tariff as in the protocol tests. AssertTariffs checks every field set here.
        /// </summary>
        static TARIFF_DESC Tariffs()
        {
            TARIFF_DESC tariffs = new TARIFF_DESC();
            TARIFF_DESC.TARIFF tariff = new TARIFF_DESC.TARIFF { TariffID = 3 };
            tariff.TariffZonesList.Add(new TARIFF_DESC.TARIFF_ZONE
            {
                TariffZoneNum = 1,
                TariffZoneIntervals = 0x0000FFFF00000000L,
                TariffZoneMonthsSet = ETariffMonths.January | ETariffMonths.December,
                TariffZoneDowSet = ETariffDaysOfWeek.Saturday | ETariffDaysOfWeek.Holiday
            });
            tariffs.TariffsList.Add(tariff);
            return tariffs;
        }

        #region Configuration XML

        [Fact]
        public void PlcDescRoundTripsThroughXmlWithTheSameHash()
        {
            PLC_DESC config = new PLC_DESC();
            // Fields are set to non-default values so a field lost on write or read shows up as a
            // default. Plc3PhaseAOnly is left unset and is expected back as 0.
            PLC_DESC.M225 device = new PLC_DESC.M225
            {
                Id = 225, Desc = "ТП-1", Password = "pw", DataLive = 31, DoTimeSync = 1, MaxDtDelta = 20,
                RsLinkId = 4, WorkMask = 0xF0F0F0F0F0F0F0F0UL, Type = PLC_DESC.M225.EM225Type.PLC3,
                Plc3HighSpeed = 1, Plc3MaxHops = 5, Plc3ScanPeriod = 60
            };
            device.TkLine = new LineAddress { LineType = LineType.IP485, IP = "127.0.0.1", TcpPort = 4001, IP485LineNumber = 2 };
            // The meter's DoTimeSync is left unset and is expected back as 0. OutDt uses
            // DateTime.MinValue to check that the minimum date round-trips.
            device.MetersList.Add(new PLC_DESC.M225.METER
            {
                Serial = 0x123456, mType = 2, Act = 1, Desc = "кв. 5", Password = "1",
                InDt = new DateTime(2023, 5, 6, 7, 8, 9), OutDt = DateTime.MinValue, TariffID = 3,
                ReadDataMask = PLC_DESC.M225.METER.EDataMask.Drums | PLC_DESC.M225.METER.EDataMask.Events
            });
            config.M225_LIST.Add(device);
            config.TARIFF_LIST = Tariffs();

            MemoryStream stream = new MemoryStream();
            byte[] hash;
            // CollectXml writes to the stream and also returns a hash. The stream is rewound
            // before parsing.
            PLC_DESC.CollectXml(config, stream, out hash);
            stream.Position = 0;
            PLC_DESC read = PLC_DESC.ParseXml(stream);

            PLC_DESC.M225 d = Assert.Single(read.M225_LIST);
            Assert.Equal(new object[] { 225, "ТП-1", "pw", 31, 1, 20, 4, 0xF0F0F0F0F0F0F0F0UL, PLC_DESC.M225.EM225Type.PLC3, 1, 0, 5, 60 },
                new object[] { d.Id, d.Desc, d.Password, d.DataLive, d.DoTimeSync, d.MaxDtDelta, d.RsLinkId, d.WorkMask, d.Type, d.Plc3HighSpeed, d.Plc3PhaseAOnly, d.Plc3MaxHops, d.Plc3ScanPeriod });
            Assert.Equal(LineType.IP485, d.TkLine.LineType);
            Assert.Equal("127.0.0.1", d.TkLine.IP);
            Assert.Equal(2, d.TkLine.IP485LineNumber);
            PLC_DESC.M225.METER m = Assert.Single(d.MetersList);
            Assert.Equal(new object[] { 0x123456, 2, 1, 0, "кв. 5", "1", new DateTime(2023, 5, 6, 7, 8, 9), DateTime.MinValue, 3, PLC_DESC.M225.METER.EDataMask.Drums | PLC_DESC.M225.METER.EDataMask.Events },
                new object[] { m.Serial, m.mType, m.Act, m.DoTimeSync, m.Desc, m.Password, m.InDt, m.OutDt, m.TariffID, m.ReadDataMask });
            AssertTariffs(read.TARIFF_LIST);

            // The hash is what CheckConfigHash compares: the same configuration must give it again,
            // a changed one must not.
            byte[] again;
            // A configuration that was parsed back must give the same hash as the original.
            PLC_DESC.CollectXml(read, new MemoryStream(), out again);
            Assert.Equal(hash, again);
            // Changing a single meter's tariff is enough to change the hash.
            read.M225_LIST[0].MetersList[0].TariffID = 4;
            PLC_DESC.CollectXml(read, new MemoryStream(), out again);
            Assert.NotEqual(hash, again);
        }

        [Fact]
        public void PlcDescWithoutAttributeIsRejected()
        {
            // An M225 element with only an Id must make parsing throw. ThrowsAny accepts any
            // exception type.
            byte[] xml = Encoding.UTF8.GetBytes("<PLC_DESC><M225 Id=\"1\" /></PLC_DESC>");
            Assert.ThrowsAny<Exception>(() => PLC_DESC.ParseXml(new MemoryStream(xml)));
        }

        [Fact]
        public void TariffDescRoundTripsInsideEnergyStructure()
        {
            ENERGY_STRUCTURE energy = new ENERGY_STRUCTURE { SERVER_NAME = "srv" };
            energy.TARIFF_LIST = Tariffs();
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
                energy.CollectToXml(writer);

            ENERGY_STRUCTURE read;
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
                read = new ENERGY_STRUCTURE(reader, default(EnergyParserXml.EParserUsage));

            Assert.Equal("srv", read.SERVER_NAME);
            AssertTariffs(read.TARIFF_LIST);
        }

        [Fact]
        public void EnergyTiRoundTripsWithFractionalCoefficientsTimeZoneAndNoDrums()
        {
            ENERGY_STRUCTURE energy = new ENERGY_STRUCTURE { SERVER_NAME = "srv" };
            var ti = new ENERGY_STRUCTURE.ENERGY_TI { A_N = "1", ACT = 1 };
            // 6.3f and 0.1f are not exact in binary. Equality after reading shows they were
            // written with enough digits to restore the same float.
            ti.PROP_.COEFF = new ENERGY_STRUCTURE.ENERGY_TI.TI_PROP.COEFF_TR(1, 1, 6.3f, 0.1f);
            // A meter with no drums must still be written and read back.
            var meter = new ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER { A_N = "m", ACT = 1, ParentTI = ti, DRUMS = null };
            meter.PROP_.OTHER.TIME_ZONE_3082 = "3";
            ti.LIST_METERS.Add(meter);
            energy.LIST_TI.Add(ti);
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
                energy.CollectToXml(writer);

            ENERGY_STRUCTURE read;
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
                read = new ENERGY_STRUCTURE(reader, EnergyParserXml.EParserUsage.ArmPs);

            ENERGY_STRUCTURE.ENERGY_TI readTi = Assert.Single(read.LIST_TI);
            Assert.Equal(new[] { 6.3f, 0.1f }, new[] { readTi.PROP_.COEFF.U_PRIMARY_3136, readTi.PROP_.COEFF.U_SECONDARY_3136 });
            Assert.Equal("3", Assert.Single(readTi.LIST_METERS).PROP_.OTHER.TIME_ZONE_3082);
        }

        static void AssertTariffs(TARIFF_DESC tariffs)
        {
            TARIFF_DESC.TARIFF t = Assert.Single(tariffs.TariffsList);
            Assert.Equal(3, t.TariffID);
            TARIFF_DESC.TARIFF_ZONE z = Assert.Single(t.TariffZonesList);
            Assert.Equal(1, z.TariffZoneNum);
            Assert.Equal(0x0000FFFF00000000L, z.TariffZoneIntervals);
            Assert.Equal(ETariffMonths.January | ETariffMonths.December, z.TariffZoneMonthsSet);
            Assert.Equal(ETariffDaysOfWeek.Saturday | ETariffDaysOfWeek.Holiday, z.TariffZoneDowSet);
        }

        #endregion

    }
}
