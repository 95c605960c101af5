/*
 * Opens the mod's settings window and clicks its single checkbox. It then checks that the value is
 * written to the config file and read back by a new mod instance.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PelleVex;
using Verse;
using Xunit;

namespace Tests
{
    public class SettingsTests : GameTest
    {
        [Fact]
        public void SettingsWindowCheckboxIsClickedAndWritten()
        {
            TrueImmortalityMod mod = LoadedModManager.ModHandles.OfType<TrueImmortalityMod>().Single();
            Assert.Equal("True Immortality", mod.SettingsCategory());
            string config = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Points config writes to a fresh, empty temp folder, so the file checked below can
            // only come from this test.
            GenFilePaths.ConfigFolderPath = config;

            Dialog_ModSettings window = new Dialog_ModSettings(mod);
            Find.WindowStack.Add(window);
            Assert.Equal("True Immortality v2.4\n[ ] Сохранять импланты при воскрешении", window.Text);
            window.Click("Сохранять импланты при воскрешении");
            Assert.True(mod.keepImplants);
            window.Close();

            XElement saved = XElement.Load(Path.Combine(config, "Mod_PelleVex.TrueImmortality_TrueImmortalityMod.xml"));
            Assert.Equal("True", saved.Element("keepImplants").Value);
            // A new instance built from the same mod content reads the saved True value.
            Assert.True(new TrueImmortalityMod(mod.Content).keepImplants);
        }
    }
}
