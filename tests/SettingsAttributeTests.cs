using System;
using System.IO;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Common;
using Xunit;

namespace ClientTK16L.Tests
{
    public class SettingsAttributeTests
    {
        // Combo boxes show the Settings text of an enum value and turn the chosen text back into the value
        [Fact]
        public void EnumTextRoundTrips()
        {
            // The Settings text, not the member name, is what EnumToStr returns and what StrToEnum
            // expects.
            Assert.Equal("19200", SettingsAttribute.EnumToStr(BelrilixSpeed.sp19200));
            Assert.Equal(BelrilixSpeed.sp19200, (BelrilixSpeed)SettingsAttribute.StrToEnum("19200", typeof(BelrilixSpeed)));
            Assert.Equal(SerialLineType.RS485, (SerialLineType)SettingsAttribute.StrToEnum(
                SettingsAttribute.EnumToStr(SerialLineType.RS485), typeof(SerialLineType)));
        }

        // Device replies are rejected when the decoded value has no text (ConfigPIKA16/ConfigTMDA check Length == 0)
        [Fact]
        public void ValueWithoutTextGivesEmptyString()
        {
            // A member with no Settings text, a number outside the enum and a plain int all give
            // an empty string rather than throwing.
            Assert.Equal(string.Empty, SettingsAttribute.EnumToStr(SerialLineType.IP485));
            Assert.Equal(string.Empty, SettingsAttribute.EnumToStr((SerialLineType)77));
            Assert.Equal(string.Empty, SettingsAttribute.EnumToStr(5));
            // Text that matches no member falls back to SerialLineType.None instead of throwing.
            Assert.Equal(SerialLineType.None, (SerialLineType)SettingsAttribute.StrToEnum("нет такого", typeof(SerialLineType)));
        }

        // Settings.Load(true) copies only the [Settings] members into the live instance
        [Fact]
        public void SetValuesCopiesOnlySettingsMembers()
        {
            var live = new Quarerio.DM.UK.XmlAppParams();
            var liveDevice = live.DeviceParams;
            var loaded = new Quarerio.DM.UK.XmlAppParams { TraceFile = true, TraceCache = false };
            loaded.DeviceParams = new Quarerio.DM.UK.DeviceParams();

            // DeviceParams keeps its live reference, so a member without [Settings] is left alone
            // rather than replaced by the loaded one.
            SettingsAttribute.SetValues(live, loaded);

            Assert.True(live.TraceFile);
            Assert.False(live.TraceCache);
            Assert.Same(liveDevice, live.DeviceParams);
        }

        // Kernel settings (AppParams, ResetModemParams) are read and written by XPath keys in one file
        [Fact]
        public void XPathXmlWritesKeyedValueAndReadsItBack()
        {
            // A fresh subfolder that does not exist yet, so the first read finds no file and the
            // writes must create both folder and file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.xml");
            const string xpath = "configuration/appSettings/param[@key=\"{0}\"]/@value";
            try
            {
                var xml = new XPathXml(file);
                // With no file the default 3000 is returned.
                Assert.Equal(3000, xml.GetValue(string.Format(xpath, "ResetPause"), typeof(int), 3000));
                xml.SetValue(string.Format(xpath, "ResetPause"), 1500);
                xml.SetValue(string.Format(xpath, "TraceLevel"), SettingsAttribute.EnumToStr(TraceLevel.Debug));

                var reread = new XPathXml(file);
                Assert.Equal(1500, reread.GetValue(string.Format(xpath, "ResetPause"), typeof(int), 3000));
                Assert.Equal(TraceLevel.Debug, (TraceLevel)SettingsAttribute.StrToEnum(
                    (string)reread.GetValue(string.Format(xpath, "TraceLevel"), typeof(string), ""), typeof(TraceLevel)));
                // One param node per key written: ResetPause and TraceLevel.
                Assert.Equal(2, reread.GetNodes("configuration/appSettings/param").Count);
            }
            finally
            {
                if (Directory.Exists(Path.GetDirectoryName(file)))
                    Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }
    }
}
