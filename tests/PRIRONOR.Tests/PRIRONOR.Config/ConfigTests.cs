/*
 * Round-trips configuration objects through MTConfigBase.Open and Save, in plain and AES-encrypted
 * form and in XML and JSON. The tests check what survives: fields, keyed list items with their
 * change events, and subclassed window layouts. They also check recovery from missing, damaged or
 * partly unreadable files. Each test gets its own temporary directory, created in the constructor
 * and deleted with its contents in Dispose. HasErrors is static, so the tests that assert it reset
 * it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Config
{
    public class TestRec : MTConfigRecBase, IDisposable
    {
        public string Value;
        public void Dispose() { }
    }

    public class TestConfig : MTConfigBase
    {
        public string Name;
        public MTConfigListLocked<TestRec> Items = new MTConfigListLocked<TestRec>();
        public MTConfigList<MTLayoutBase> CurrentLayout = new MTConfigList<MTLayoutBase>();
        /// <summary>
        /// Ignored by both serializers, so after Open it counts only the PostOpen calls made while
        /// loading that instance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnore] public int PostOpenCount;
        protected override void PostOpen(bool forStoreOnly) { PostOpenCount++; }
    }

    public class TestWindow : IContentWin
    {
        public MTSymbol Symbol { get; set; }
        public int InstanceID { get; set; }
    }

    [Serializable]
    public class TestChartLayout : MTLayoutBase
    {
        public int Bars = 100;
    }

    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so the GUID suffix gives every test a
        /// separate folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t002_" + Guid.NewGuid().ToString("N"));
        private string FileName => Path.Combine(_dir, "test.config");

        public ConfigTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// A null crypto means plain text on disk; the same helper is used for both Save and Open,
        /// so both sides get the same key and salt.
        /// </summary>
        private static ICrypto Crypt(bool encrypted) => encrypted ? new CryptoAES("config-key", "salt") : null;

        [Theory]
        [InlineData(false, MTConfigBase.EncodingFormat.XML)]
        [InlineData(true, MTConfigBase.EncodingFormat.XML)]
        [InlineData(true, MTConfigBase.EncodingFormat.JSON)]
        public void Config_SavedAndOpened_KeepsItemsAndRaisesChangeEvents(bool encrypted, MTConfigBase.EncodingFormat format)
        {
            var events = new List<string>();
            var cfg = MTConfigBase.Open<TestConfig>(FileName, Crypt(encrypted), new ReaderWriterLockSlim());   // no file yet: empty config
            cfg.SaveFormat = format;
            cfg.Name = "alerts";
            cfg.Items.ValueChanged += (s, e) => events.Add($"{e.ChangeType}:{e.ChangedValue}");
            cfg.Items.Add("a").Value = "one";
            cfg.Items.Add("b").Value = "two";
            cfg.Save(Crypt(encrypted));

            // Encryption is checked indirectly: the name must be readable in the raw file text
            // only when the config is unencrypted.
            Assert.Equal(!encrypted, File.ReadAllText(FileName).Contains("alerts"));

            var back = MTConfigBase.Open<TestConfig>(FileName, Crypt(encrypted), new ReaderWriterLockSlim());
            // The same events list is shared with the first config, so the expected sequence spans
            // both instances: two adds before saving, then one removal after reopening.
            back.Items.ValueChanged += (s, e) => events.Add($"{e.ChangeType}:{e.ChangedValue}");
            Assert.Equal("alerts", back.Name);
            Assert.Equal(FileName, back.ConfigFileName);
            Assert.Equal(1, back.PostOpenCount);
            Assert.Equal("two", back.Items["b"].Value);
            Assert.True(back.Items.Remove(back.Items["a"]));
            Assert.Equal(new[] { "Added:a", "Added:b", "Removed:a" }, events);
        }

        [Fact]
        public void Layout_SavedAndRestored_CreatesItsWindowThroughTheDelegate()
        {
            var placement = new WINDOWPLACEMENT { showCmd = (int)SHOWCMD.SW_SHOWMAXIMIZED, normalPosition = new RECT(10, 20, 410, 320) };
            var cfg = MTConfigBase.Open<TestConfig>(FileName, Crypt(true), new ReaderWriterLockSlim());
            // The window class is given here as a FullName string and in the next layout as a
            // Type; both must come back as TestWindow, as the delegate check below shows.
            cfg.CurrentLayout.Add(new TestChartLayout { ClassType = typeof(TestWindow).FullName, Symbol = new MTSymbol("IBM"), InstanceID = 7, WinPlacement = placement, Bars = 250 });
            cfg.CurrentLayout.Add(new MTLayoutBase { Type = typeof(TestWindow), IsLocked = true });
            cfg.Save(Crypt(true));

            var back = MTConfigBase.Open<TestConfig>(FileName, Crypt(true), new ReaderWriterLockSlim());
            Assert.Equal(2, back.CurrentLayout.Count);
            // The subclass type and its own Bars field must survive the round trip, not just the
            // base layout fields.
            var chart = Assert.IsType<TestChartLayout>(back.CurrentLayout[0]);
            Assert.Equal(250, chart.Bars);
            Assert.Equal("IBM", chart.StrSymbol);
            Assert.Equal(7, chart.InstanceID);
            Assert.Equal(placement.normalPosition, chart.WinPlacement.normalPosition);
            Assert.Equal(placement.showCmd, chart.WinPlacement.showCmd);
            Assert.True(back.CurrentLayout[1].IsLocked);

            var created = new List<string>();
            // The delegate stands in for window creation, so no real window is built; it records
            // the type name, instance id and catchEx flag of each call.
            MTLayoutBase.SetCreateInstanceDelegate((Type windowType, MTLayoutBase layout, bool catchEx) =>
            {
                created.Add($"{windowType.Name}:{layout.InstanceID}:{catchEx}");
                return true;
            });
            foreach (var layout in back.CurrentLayout)
                Assert.True(layout.DeepClone().CreateInstance());
            Assert.Equal(new[] { "TestWindow:7:True", "TestWindow:0:True" }, created);
        }

        [Fact]
        public void Config_OneListItemUnreadable_KeepsTheOtherItemsAndTheFile()
        {
            var cfg = MTConfigBase.Open<TestConfig>(FileName, null, new ReaderWriterLockSlim());
            cfg.SaveFormat = MTConfigBase.EncodingFormat.XML;
            cfg.Name = "alerts";
            cfg.Items.Add("a").Value = "one";
            cfg.Items.Add("b").Value = "two";
            cfg.Items.Add("c").Value = "three";
            cfg.Save(null);
            File.WriteAllText(FileName, File.ReadAllText(FileName).Replace("<NodeID>b</NodeID>", "<NodeID>b</NodeID><LastUsed>yesterday</LastUsed>"));   // item b no longer reads
            // HasErrors is static and shared by all tests, so it is cleared before the open under
            // test.
            MTConfigBase.HasErrors = false;

            // IsConfigFile is set as in the damaged-file test, where an unreadable file is
            // deleted; here only one item fails, so the file must stay.
            var back = MTConfigBase.Open<TestConfig>(FileName, null, new ReaderWriterLockSlim(), IsConfigFile: true);

            Assert.Equal("alerts", back.Name);
            Assert.Contains(back.Items, i => i.Value == "one");
            Assert.Contains(back.Items, i => i.Value == "three");
            Assert.True(File.Exists(FileName));
        }

        [Theory]
        [InlineData(null)]                      // missing file
        [InlineData("<TestConfig><Name>x</Na")] // damaged file
        public void Config_MissingOrDamaged_OpensEmptyAndDropsTheDamagedFile(string content)
        {
            if (content != null) File.WriteAllText(FileName, content);
            MTConfigBase.HasErrors = false;

            var cfg = MTConfigBase.Open<TestConfig>(FileName, Crypt(true), new ReaderWriterLockSlim(), IsConfigFile: true);

            Assert.Null(cfg.Name);
            Assert.Empty(cfg.Items);
            Assert.Equal(FileName, cfg.ConfigFileName);
            // Both cases end with no file: the missing one was never created and the damaged one
            // is removed by Open.
            Assert.False(File.Exists(FileName));
            Assert.Equal(content != null, MTConfigBase.HasErrors);
        }
    }
}
