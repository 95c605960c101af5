/*
 * Checks what replaces the strange feelings hediff when it ends: the crown for a survivor, failed
 * evolution and death otherwise, and nothing for a pawn already dead.
 */
using System.Linq;
using PelleVex;
using Verse;
using Xunit;

namespace Tests
{
    /// <summary>Job 9: what strange feelings leave behind when they pass.</summary>
    public class StrangeFeelingsTests : GameTest
    {
        private const string Strange = "PelleVex_StrangeFeelings";

        [Fact]
        public void StrangeFeelingsPassIntoCrownOrDeath()
        {
            Pawn ann = Colonist("Ann", 3, 3, Strange);
            // By this test, 120001 ticks is long enough for the hediff to run out; either outcome
            // passes.
            Tick(120001);
            Assert.False(Has(ann, Strange));
            Assert.True(ann.Dead ? Has(ann, "PelleVex_FailedEvolution") : Has(ann, "PelleVex_CrownOfEvolution"));
        }

        [Fact]
        public void DeathChancePicksTheOutcomeAndTheDeadGetNothing()
        {
            HediffCompProperties_StrangeFeelingsOutcome props = HediffDef.Named(Strange).comps.OfType<HediffCompProperties_StrangeFeelingsOutcome>().Single();
            float deathChance = props.deathChance;
            // deathChance lives on the shared hediff def, so the finally block restores it for
            // later tests.
            try
            {
                props.deathChance = 1f;
                Pawn ann = Colonist("Ann", 3, 3, Strange);
                // Removing the pawn's only hediff triggers the outcome at once; Single also checks
                // that nothing else was added.
                ann.health.RemoveHediff(ann.health.hediffSet.hediffs.Single());
                Assert.True(ann.Dead && Has(ann, "PelleVex_FailedEvolution"));

                props.deathChance = 0f;
                Pawn bob = Colonist("Bob", 4, 4, Strange);
                bob.health.RemoveHediff(bob.health.hediffSet.hediffs.Single());
                Assert.True(!bob.Dead && Has(bob, "PelleVex_CrownOfEvolution"));

                Pawn cid = Colonist("Cid", 5, 5, Strange);
                cid.Kill(null);
                // Killing with no damage info leaves the hediff list at one entry, as Single
                // requires.
                cid.health.RemoveHediff(cid.health.hediffSet.hediffs.Single());
                Assert.Empty(cid.health.hediffSet.hediffs);
            }
            finally
            {
                props.deathChance = deathChance;
            }
        }
    }
}
