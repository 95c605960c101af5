/*
 * Exercises the capsule building as a player would, through its comps. Each test builds a capsule
 * and colonists with the GameTest helpers, then enters, ticks, cuts power, destroys the capsule or
 * presses its gizmos. Afterwards it checks whether the pawn is spawned, which named entries Has
 * finds on it, and the capsule's fuel, stored energy, graphic and inspect text. The enter and exit
 * buttons are checked through what they leave in Find.WindowStack and Messages.Recent.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 7 and 8 and the capsule's buttons.</summary>
    public class CapsuleTests : GameTest
    {
        private const string Inside = "PelleVex_InsideCapsule";
        private const string Strange = "PelleVex_StrangeFeelings";

        [Fact]
        public void ColonistSpendsTheTimeInsideAndComesOutWithStrangeFeelings()
        {
            ThingWithComps capsule = Capsule();
            Pawn ann = Colonist("Ann", 10, 5);
            Enter(capsule, ann);
            Assert.True(!ann.Spawned && Has(ann, Inside));
            // The stay ends between tick 29901 and tick 30100. Ann is still off the map after
            // 29900 ticks and back 200 ticks later, with the inside entry swapped for strange
            // feelings.
            Tick(29900);
            Assert.False(ann.Spawned);
            Tick(200);
            Assert.True(ann.Spawned && !Has(ann, Inside) && Has(ann, Strange));
            // Fuel 6 and energy near 450 are what one full stay leaves from the amounts Capsule()
            // starts with by default.
            Assert.Equal(6f, capsule.GetComp<CompRefuelable>().Fuel);
            Assert.Equal(450f, capsule.GetComp<CompPowerBattery>().StoredEnergy, 0);
        }

        [Fact]
        public void CapsuleRefusesWithoutFuelOrPowerAndRefusesCrownedOrStrangeColonists()
        {
            // At fuel 2 and no energy nothing is offered. Fuel 3 alone still gives nothing, and
            // only after 10 energy is added does the single enter option appear.
            ThingWithComps capsule = Capsule(fuel: 2f, energy: 0f);
            Pawn ann = Colonist("Ann", 10, 5);
            Assert.Empty(capsule.GetFloatMenuOptions(ann));
            capsule.GetComp<CompRefuelable>().Refuel(1f);
            Assert.Empty(capsule.GetFloatMenuOptions(ann));
            capsule.GetComp<CompPowerBattery>().AddEnergy(10f);
            Assert.Equal("Зайти в капсулу", Assert.Single(capsule.GetFloatMenuOptions(ann)).Label);
            // A crowned colonist, or one who already carries strange feelings, is offered nothing
            // even when fuel and power suffice.
            Assert.Empty(capsule.GetFloatMenuOptions(Crowned("Cid", 11, 5)));
            Assert.Empty(capsule.GetFloatMenuOptions(Colonist("Dan", 12, 5, Strange)));
        }

        [Fact]
        public void PowerLossAndDestructionLetTheColonistOut()
        {
            // With energy 1, the power runs out within 300 ticks and must end Ann's stay early
            // with strange feelings. Bob is then seated on fresh energy, and deconstructing the
            // capsule must put him back with the ejected entry.
            ThingWithComps capsule = Capsule(energy: 1f);
            Pawn ann = Colonist("Ann", 10, 5);
            Pawn bob = Colonist("Bob", 9, 5);
            Enter(capsule, ann);
            Tick(300);
            Assert.True(ann.Spawned && Has(ann, Strange) && !Has(ann, Inside));

            capsule.GetComp<CompPowerBattery>().AddEnergy(100f);
            Enter(capsule, bob);
            capsule.Destroy(DestroyMode.Deconstruct);
            Assert.True(bob.Spawned && Has(bob, "PelleVex_CapsuleEjected") && !Has(bob, Inside));
        }

        [Fact]
        public void OccupiedCapsuleLooksActiveAndShowsOnlyItsOwnInspectLines()
        {
            ThingWithComps capsule = Capsule();
            Assert.Equal("Things/Capsule", capsule.Graphic.path);
            Assert.All(((Graphic_Multi)capsule.Graphic).textures, Assert.NotNull);
            // The exact equality means the empty capsule's comps add no inspect line besides the
            // contents line.
            Assert.Equal("Содержимое: пусто", capsule.GetInspectString());
            Enter(capsule, Colonist("Ann", 10, 5));
            Assert.Equal("Things/CapsuleActive", capsule.Graphic.path);
            Assert.StartsWith("Содержимое: Ann\nОсталось: ", capsule.GetInspectString());
        }

        [Fact]
        public void EnterButtonRejectsOrSeatsAColonistWhoMayEnterAndExitButtonLetsThemOut()
        {
            ThingWithComps capsule = Capsule();
            // Only crowned Cid is on the map, so pressing enter must find nobody able to enter: a
            // message is posted and no window opens.
            Crowned("Cid", 12, 5);
            Command_Action enter = (Command_Action)Assert.Single(capsule.GetGizmos());
            Assert.NotNull(enter.icon);
            enter.ProcessInput();
            Assert.Contains("Нет колонистов, способных войти в капсулу.", Messages.Recent);
            Assert.Empty(Find.WindowStack.Windows);

            Pawn ann = Colonist("Ann", 10, 5);
            enter.ProcessInput();
            FloatMenu menu = Assert.IsType<FloatMenu>(Assert.Single(Find.WindowStack.Windows));
            Assert.Equal("Ann", Assert.Single(menu.options).Label);
            menu.options[0].action();
            // Ann is only checked after 10 ticks, so seating her may pass through the tick loop
            // rather than happen inside the menu action.
            Tick(10);
            Assert.True(Has(ann, Inside));

            // While occupied, the single gizmo is the exit button, and its icon differs from the
            // enter button's.
            Command_Action exit = (Command_Action)Assert.Single(capsule.GetGizmos());
            Assert.NotSame(enter.icon, exit.icon);
            exit.ProcessInput();
            Assert.True(ann.Spawned);
            // Leaving early by the button gives neither entry, yet fuel still ends at 6, the same
            // as after a full stay.
            Assert.False(Has(ann, Strange) || Has(ann, Inside));
            Assert.Equal(6f, capsule.GetComp<CompRefuelable>().Fuel);
        }
    }
}
