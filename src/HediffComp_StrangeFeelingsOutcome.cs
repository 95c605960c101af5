/*
 * Decides the fate of a pawn when the condition carrying this comp is removed: one random roll
 * picks either failDeathHediff or successHediff.
 */
using Verse;

namespace PelleVex
{
    public class HediffCompProperties_StrangeFeelingsOutcome : HediffCompProperties
    {
        public HediffDef successHediff;
        public HediffDef failDeathHediff;
        public float deathChance = 0.3f;    // 30% смерть

        public HediffCompProperties_StrangeFeelingsOutcome()
        {
            compClass = typeof(HediffComp_StrangeFeelingsOutcome);
        }
    }

    public class HediffComp_StrangeFeelingsOutcome : HediffComp
    {
        public new HediffCompProperties_StrangeFeelingsOutcome Props => (HediffCompProperties_StrangeFeelingsOutcome)props;

        public override void CompPostPostRemoved()
        {
            base.CompPostPostRemoved();
            // A dead pawn gets nothing, so removal as part of death triggers no roll.
            if (Pawn.Dead) return;

            // Rand.Value lies in [0, 1), so with the default 0.3 about 3 rolls in 10 fall below it
            // and pick the failure condition.
            if (Rand.Value < Props.deathChance)
            {
                if (Props.failDeathHediff != null)
                    Pawn.health.AddHediff(Props.failDeathHediff);
            }
            else
            {
                if (Props.successHediff != null)
                    Pawn.health.AddHediff(Props.successHediff);
            }
        }
    }
}
