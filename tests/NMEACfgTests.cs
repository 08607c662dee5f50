/*
 * Runs NMEACfg against a VnibStandIn on a fixed local port and inspects the last Set packet it
 * accepted, parsed as XML. The tests check four cases. Construction against an empty box stores a
 * configuration, and an unreachable box gives a null Cfg with setters that do not throw. Assigning
 * Cfg lists the enabled sentences under each port element, and BaudRate is sent only when it
 * differs from what was read. Each test that needs a box creates and disposes its own VnibStandIn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Torrimex.Navsuite.Vnib;
using Xunit;

namespace Torrimex.Navsuite.NMEAConfiguration.Tests
{
    // All tests of this class share the stand-in's port, so xunit runs them one after another.
    public class NMEACfgTests
    {
        /// <summary>
        /// Every test binds a new VnibStandIn to this port, so a second bind would fail while one
        /// is still open.
        /// </summary>
        private const int _VnibPort = 5027;

        private static List<string> EnabledSentences(CfgSetting setting)
        {
            // Keys whose value is 1, in the dictionary's enumeration order, which the ordered
            // assertions rely on.
            return setting.SentenceSettings.Where(s => s.Value == 1).Select(s => s.Key).ToList();
        }

        private static void EnableOnly(CfgSetting setting, params string[] sentences)
        {
            foreach (string name in Enum.GetNames(typeof(CfgSetting.NMEASentences)))
            {
                // Sets each known sentence to 1 if listed, else 0; with no names every sentence is
                // cleared.
                setting.SentenceSettings[name] = sentences.Contains(name) ? 1 : 0;
            }
        }

        private static string BeforePorts(string configuration)
        {
            // Text before the first port element, so two packets can be compared apart from their
            // port lists; the packet must contain "<port".
            return configuration.Substring(0, configuration.IndexOf("<port"));
        }

        [Fact]
        public void ReadingFromAnEmptyBoxSendsTheDefaultConfiguration()
        {
            using (VnibStandIn vnib = new VnibStandIn(_VnibPort))
            {
                NMEACfg nmeaCfg = new NMEACfg();

                // VnibStandIn answers Get with false while it holds nothing, so a stored Set
                // packet here means a configuration was written during construction.
                Assert.Contains("Request:Set", vnib.Configuration);
                Assert.Equal(5, nmeaCfg.Cfg.PortNumber);
                Assert.Equal(new[] { "APB_M", "BWC", "GLL", "RMB", "RMC", "VTG", "XTE" }, EnabledSentences(nmeaCfg.Cfg));
            }
        }

        [Fact]
        public void AnUnreachableBoxGivesNoCfgAndUpdatesDoNotThrow()
        {
            NMEACfg nmeaCfg = null;
            // Construction runs on a task bounded by 60 seconds, so a hanging read fails the test
            // instead of blocking the run; nothing listens here.
            Assert.True(Task.Run(() => nmeaCfg = new NMEACfg()).Wait(TimeSpan.FromSeconds(60)));
            Assert.Null(nmeaCfg.Cfg);

            // Both setters are called only to show they return without throwing when nothing was
            // read.
            nmeaCfg.Cfg = new CfgSetting(1);
            nmeaCfg.BaudRate = 9600;
        }

        [Fact]
        public void AssigningCfgSendsTheEnabledSentencesForEachOutputPort()
        {
            using (VnibStandIn vnib = new VnibStandIn(_VnibPort))
            {
                NMEACfg nmeaCfg = new NMEACfg();
                string before = vnib.Configuration;
                CfgSetting setting = nmeaCfg.Cfg;
                EnableOnly(setting, "GGA", "ZDA");

                nmeaCfg.Cfg = setting;

                XElement[] ports = XDocument.Parse(vnib.Configuration).Root.Elements("port").ToArray();
                Assert.Equal(new[] { "2", "7" }, ports.Select(p => (string)p.Attribute("id")));
                foreach (XElement port in ports)
                {
                    Assert.Equal(new[] { "GGA", "ZDA" }, port.Elements("sentence").Select(s => (string)s.Attribute("id")));
                }
                // Everything before the port elements must match the earlier packet, so only the
                // port lists change.
                Assert.Equal(BeforePorts(before), BeforePorts(vnib.Configuration));

                // A new NMEACfg reads back from the box, checking that the sent packet gives
                // PortNumber 2 and the same two sentences.
                CfgSetting readBack = new NMEACfg().Cfg;
                Assert.Equal(2, readBack.PortNumber);
                Assert.Equal(new[] { "GGA", "ZDA" }, EnabledSentences(readBack));
            }
        }

        [Fact]
        public void AssigningCfgWithNoSentenceSendsABarePort()
        {
            using (VnibStandIn vnib = new VnibStandIn(_VnibPort))
            {
                NMEACfg nmeaCfg = new NMEACfg();
                CfgSetting setting = nmeaCfg.Cfg;
                EnableOnly(setting);

                nmeaCfg.Cfg = setting;

                // With every sentence cleared, the packet must end in one empty port element.
                Assert.EndsWith("<port></port></NavBridge>", vnib.Configuration);
                Assert.Empty(EnabledSentences(new NMEACfg().Cfg));
            }
        }

        [Fact]
        public void AssigningBaudRateSendsANewRateOnly()
        {
            using (VnibStandIn vnib = new VnibStandIn(_VnibPort))
            {
                NMEACfg first = new NMEACfg();
                NMEACfg second = new NMEACfg();

                // second read the same stored configuration as first; 9600 differs from it, so a
                // packet is sent.
                second.BaudRate = 9600;

                XElement[] bauds = XDocument.Parse(vnib.Configuration).Root.Elements("baud").ToArray();
                Assert.Equal(new[] { "1", "3" }, bauds.Select(b => (string)b.Attribute("port")));
                Assert.All(bauds, b => Assert.Equal("9600", (string)b.Attribute("rate")));

                // first read 4800, so assigning it sends nothing and the box keeps 9600
                string held = vnib.Configuration;
                first.BaudRate = 4800;
                // Assert.Same checks reference identity: VnibStandIn stores a new string on each
                // accepted Set, so the same string means none was accepted.
                Assert.Same(held, vnib.Configuration);
            }
        }
    }
}
