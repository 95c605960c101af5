/*
 * Saves the game to a temp file and loads it back, then checks that a pawn held in a capsule or in
 * a flesh piece is released on the same schedule as without the reload.
 */
using System.IO;
using System.Linq;
using PelleVex;
using Verse;
using Xunit;

namespace Tests
{
    /// <summary>The pawns that the capsule and the flesh piece hold, across a save and a load.</summary>
    public class SaveLoadTests : GameTest
    {
        private static void SaveAndLoad()
        {
            string file = Path.GetTempFileName();
            GameDataSaveLoader.SaveGame(file);
            GameDataSaveLoader.LoadGame(file);
        }

        /// <summary>
        /// Looks pawns up by name after each load, since objects held from before may not be the
        /// loaded ones; it returns null while the pawn is held.
        /// </summary>
        private static Pawn Named(string name) => Map.listerThings.AllThings.OfType<Pawn>().SingleOrDefault(p => p.Name == name);

        [Fact]
        public void ColonistInsideCapsuleIsStillInsideAfterLoading()
        {
            Enter(Capsule(), Colonist("Ann", 10, 5));
            Tick(1000);
            SaveAndLoad();
            ThingWithComps capsule = (ThingWithComps)Things("PelleVex_Capsule").Single();
            Assert.StartsWith("Содержимое: Ann\n", capsule.GetInspectString());
            Assert.Equal("Things/CapsuleActive", capsule.Graphic.path);
            // The 10 ticks in Enter plus 1000 plus 28900 leave Ann still inside at tick 29910; she
            // is out by tick 30110.
            Tick(28900);
            Assert.Null(Named("Ann"));
            Tick(200);
            Assert.True(Named("Ann").health.hediffSet.hediffs.Select(h => h.def.defName).SequenceEqual(new[] { "PelleVex_StrangeFeelings" }));
        }

        [Fact]
        public void LoadedFleshPieceRegrowsItsPawnOnTime()
        {
            Pawn ann = Crowned("Ann", 3, 3);
            ann.Kill(null);
            ann.Corpse.Butcher(Colonist("Cook", 1, 1));
            Tick(3000);
            SaveAndLoad();
            Assert.Equal(ann.thingIDNumber, Things("PelleVex_FleshPiece").Single().TryGetComp<CompFleshPiece>().SavedPawnID);
            // At 3000 + 1999 = 4999 ticks after butchering, Ann is still absent; at 5000 she is
            // back alive and the piece is gone.
            Tick(1999);
            Assert.Null(Named("Ann"));
            Tick(1);
            Assert.False(Named("Ann").Dead);
            Assert.Empty(Things("PelleVex_FleshPiece"));
        }
    }
}
