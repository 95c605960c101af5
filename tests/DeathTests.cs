/*
 * Checks the two ways a colonist wearing the crown of evolution comes back from death. The corpse
 * revives in place after a fixed delay, while a pawn whose corpse is gone or butchered leaves a
 * flesh piece that later regrows the pawn. Tests kill pawns, destroy or butcher corpses and tick
 * the game through the GameTest helpers. They then inspect spawned state, hediffs, things of a
 * def, recent messages and other colonists' memories. HeldPawn reads the pawn id saved in the one
 * flesh piece and fails when there is not exactly one.
 */
using System.Linq;
using PelleVex;
using Verse;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 2 to 6: a crowned colonist comes back from a corpse or from a flesh piece.</summary>
    public class DeathTests : GameTest
    {
        private const string Crown = "PelleVex_CrownOfEvolution";
        private const string Piece = "PelleVex_FleshPiece";

        private static int HeldPawn() => Things(Piece).Single().TryGetComp<CompFleshPiece>().SavedPawnID;

        [Fact]
        public void CrownedCorpseIsRevivedWhereItLayOnTimeKeepingImplantsOnlyWhenSet()
        {
            Find.Maps.Add(new Map());
            Pawn bob = Colonist("Bob", 1, 1);
            Pawn ann = Crowned("Ann", 5, 5, "Neurocalculator");
            ann.Kill(null);
            // Ticking 2579 and then 1 pins revival to exactly 2580 ticks after death.
            Tick(2579);
            Assert.True(ann.Dead);
            Tick(1);
            Assert.True(!ann.Dead && ann.Spawned && ann.Position == new IntVec3(5, 0, 5) && Things("Corpse_Human").Count == 0);
            // Without keepImplants, the crown is the only hediff kept through revival; the Cid
            // case turns the setting on and expects the implant to stay.
            Assert.Equal(Crown, Assert.Single(ann.health.hediffSet.hediffs).def.defName);
            Assert.Contains("Ann воскрес(ла) благодаря 'венцу эволюции'!", Messages.Recent);

            TrueImmortalityMod.Instance.keepImplants = true;
            Pawn cid = Crowned("Cid", 6, 6, "Neurocalculator");
            cid.Kill(null);
            Tick(2580);
            Assert.True(!cid.Dead && Has(cid, "Neurocalculator") && Has(cid, Crown));
            // Bob gets one resurrection memory for each of the two revivals, Ann's and Cid's.
            Assert.Equal(2, bob.needs.mood.thoughts.memories.Memories.Count(m => m.defName == "PelleVex_CrownResurrection"));
        }

        [Fact]
        public void CrownedPawnWithoutCorpseLeavesFleshPieceAtFirstCheck120TicksAfterDeathAndNotForCorpses()
        {
            Pawn ann = Crowned("Ann", 4, 4);
            // Bob dies 10 ticks before Ann and keeps his corpse, so no piece may ever be made for
            // him.
            Crowned("Bob", 6, 6).Kill(null);
            Tick(10);
            ann.Kill(null);
            ann.Corpse.Destroy(DestroyMode.KillFinalize);
            // The piece must appear on exactly the 140th tick after Ann's death, and the next 300
            // ticks must add nothing, neither for Bob's corpse nor a second piece for Ann.
            Tick(139);
            Assert.Empty(Things(Piece));
            Tick(1);
            Assert.Equal(ann.thingIDNumber, HeldPawn());
            Assert.Equal(new IntVec3(4, 0, 4), Things(Piece)[0].Position);
            Tick(300);
            Assert.Single(Things(Piece));
        }

        [Fact]
        public void VanishedCrownedCorpseLeavesFleshPieceAtOnce()
        {
            Pawn ann = Crowned("Ann", 4, 4);
            ann.Kill(null);
            Tick(60);
            // Vanish mode must leave the piece within the Destroy call itself, with no tick in
            // between.
            ann.Corpse.Destroy(DestroyMode.Vanish);
            Assert.Equal(ann.thingIDNumber, HeldPawn());
            Assert.Equal(new IntVec3(4, 0, 4), Things(Piece)[0].Position);
        }

        [Fact]
        public void OtherDestroyModesAndButcheringAddNoSecondPiece()
        {
            Pawn ann = Crowned("Ann", 3, 3);
            Pawn bob = Crowned("Bob", 6, 6);
            ann.Kill(null);
            bob.Kill(null);
            // KillFinalize gives Ann no piece at once. Butchering gives Bob his piece immediately,
            // and after 200 ticks there must be exactly one piece for each of them.
            ann.Corpse.Destroy(DestroyMode.KillFinalize);
            Assert.Empty(Things(Piece));
            bob.Corpse.Butcher(Colonist("Cook", 1, 1));
            Assert.Equal(bob.thingIDNumber, HeldPawn());
            Tick(200);
            Assert.Equal(new[] { ann.thingIDNumber, bob.thingIDNumber }, Things(Piece).Select(t => t.TryGetComp<CompFleshPiece>().SavedPawnID).OrderBy(id => id));
        }

        [Theory]
        [InlineData(true, 8, 4, 1)]
        [InlineData(false, 75, 40, 0)]
        public void ButcheringCutsOnlyCrownedProductsToATenthAndAddsAPiece(bool crowned, int meat, int leather, int pieces)
        {
            Pawn ann = crowned ? Crowned("Ann", 3, 3) : Colonist("Ann", 3, 3);
            ann.Kill(null);
            ann.Corpse.Butcher(Colonist("Cook", 1, 1));
            Assert.Equal(meat, Assert.Single(Things("Meat_Human")).stackCount);
            Assert.Equal(leather, Assert.Single(Things("Leather_Human")).stackCount);
            Assert.Equal(pieces, Things(Piece).Count);
        }

        [Fact]
        public void ButcheredCrownedColonistRegrowsFromPieceAfter5000Ticks()
        {
            Pawn bob = Colonist("Bob", 1, 1);
            Pawn ann = Crowned("Ann", 3, 3, "Neurocalculator");
            ann.Kill(null);
            ann.Corpse.Butcher(bob);
            Thing piece = Things(Piece).Single();
            // Ticking 4999 and then 1 pins regrowth to exactly 5000 ticks after butchering.
            Tick(4999);
            Assert.True(ann.Dead);
            Tick(1);
            // The regrown pawn takes the piece's place: the piece is no longer spawned and the
            // pawn stands on its cell.
            Assert.True(!ann.Dead && ann.Spawned && !piece.Spawned);
            Assert.Equal(piece.Position, ann.Position);
            Assert.Equal(Crown, Assert.Single(ann.health.hediffSet.hediffs).def.defName);
            Assert.Contains("Ann возродился(ась) из кусочка плоти!", Messages.Recent);
            Assert.Contains(bob.needs.mood.thoughts.memories.Memories, m => m.defName == "PelleVex_CrownResurrection");
        }
    }
}
