/*
 * Drives the enter job: the pawn reserves the capsule, walks to its interaction cell, and then, in
 * one instant step, hands itself to the capsule comp's EnterPawn. The job fails if the capsule
 * despawns or becomes forbidden on the way.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;

namespace PelleVex
{
    public class JobDriver_EnterCapsule : JobDriver
    {
        private Building Capsule => (Building)job.targetA.Thing;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // maxPawns is 1, so only one pawn can hold the capsule as a target at a time.
            return pawn.Reserve(job.targetA, job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.InteractionCell);
            yield return new Toil
            {
                initAction = () =>
                {
                    CompCapsuleEnter comp = Capsule.GetComp<CompCapsuleEnter>();
                    // EnterPawn may still refuse, and then the job simply ends.
                    if (comp != null) comp.EnterPawn(pawn);
                },
                defaultCompleteMode = ToilCompleteMode.Instant
            };
        }
    }
}
