/*
 * Mod entry class that shows one settings checkbox, keepImplants, writes its value when settings
 * are saved and reads it back when the mod loads.
 */
using System.IO;
using Verse;
using UnityEngine;

namespace PelleVex
{
    public class TrueImmortalityMod : Mod
    {
        /// <summary>
        /// Set by the constructor so other code can read the settings without holding a reference
        /// to the mod.
        /// </summary>
        public static TrueImmortalityMod Instance;
        public bool keepImplants = false;

        public TrueImmortalityMod(ModContentPack content) : base(content)
        {
            Instance = this;
            if (File.Exists(SettingsFile))
            {
                Scribe.loader.InitLoading(SettingsFile);
                Scribe_Values.Look(ref keepImplants, "keepImplants", false, false);
                Scribe.loader.FinalizeLoading();
            }
        }

        private string SettingsFile => Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{Content.PackageId}_{GetType().Name}.xml");

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard list = new Listing_Standard();
            list.Begin(inRect);
            list.Label("True Immortality v2.4");
            list.CheckboxLabeled(
                "Сохранять импланты при воскрешении",
                ref keepImplants);
            list.End();
        }

        public override string SettingsCategory()
        {
            return "True Immortality";
        }

        public override void WriteSettings()
        {
            base.WriteSettings();
            Scribe.saver.InitSaving(SettingsFile, "SettingsBlock");
            // Stored under the key keepImplants, with false as the default.
            Scribe_Values.Look(ref keepImplants,
                "keepImplants", false, false);
            Scribe.saver.FinalizeSaving();
        }
    }
}
