/*
 * Drives the mod through the example host against the stub game. The static constructor loads the
 * mod once, wires the lord, faction, sergeant and mission, and starts a single game on Starter.
 * Each instance constructor then enlists again if needed, so every test begins in service. Tests
 * share static state (FreelanceStateKeeper, Hero.MainHero, MobileParty.MainParty, Console output),
 * which is why parallel runs are turned off. The Job tests expect stub methods to act otherwise
 * than their own bodies while serving, and the last test leaves service and expects the bodies'
 * plain results.
 */
using System;
using System.IO;
using System.Linq;
using Freelancer.Behavior;
using Freelancer.Example;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.GauntletUI;
using TaleWorlds.MountAndBlade.GauntletUI.Widgets.Nameplate;
using Xunit;
using static Freelancer.Static.FreelanceStateKeeper;
using static TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors.EncounterGameMenuBehavior;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Freelancer.Tests
{
    /// <summary>
    /// The jobs, through the mod as the example host starts it once.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Reads SubModule.xml beside the test binaries, so the mod's DLL must sit there too.
        /// </summary>
        private static readonly MBSubModuleBase Mod = Host.LoadMod();
        private static readonly CampaignGameStarter Starter = new CampaignGameStarter();
        /// <summary>
        /// Colour 1, colour 2 and this banner are the values Job16 expects on the player's agent.
        /// </summary>
        private static readonly Kingdom Faction = new Kingdom { Color = 1, Color2 = 2, Banner = new Banner() };
        private static readonly CharacterObject Sergeant = new CharacterObject { Name = "Sergeant" };
        private static readonly Agent General = new Agent { Character = new BasicCharacterObject { Name = "General" } };
        private static readonly MobileParty LordParty = new MobileParty();
        /// <summary>
        /// On enlisting, the culture's basic troop becomes ResponsibleSergeant, whose name Job11
        /// expects as the announcer.
        /// </summary>
        private static readonly Hero Lord = new Hero { PartyBelongedTo = LordParty, MapFaction = Faction, Culture = new CultureObject { BasicTroop = Sergeant } };
        private static readonly Settlement Town = new Settlement();

        static JobTests()
        {
            // Set here because Lord and LordParty refer to each other; CanEnlist needs the party's
            // leader to be Lord.
            LordParty.LeaderHero = Lord;
            // Enlist copies this into CurrentFormationClass, and Job11 expects only a Cavalry
            // formation to be announced.
            Hero.MainHero.CharacterObject.DefaultFormationClass = FormationClass.Cavalry;
            // Both teams share General, whose name Job10 expects in the tactic announcement.
            Mission.Current = new Mission { PlayerTeam = new Team { GeneralAgent = General }, PlayerAllyTeam = new Team { GeneralAgent = General } };
            // Adds the behaviours and their player lines to Starter once, for all tests; Job02
            // expects exactly these two behaviours.
            Host.StartGame(Mod, Starter);
        }

        /// <summary>
        /// Each test starts in service, entered through FreelanceBehavior's line.
        /// </summary>
        public JobTests()
        {
            // xUnit makes a new instance for each test, so this runs before every test; it says a
            // line only if an earlier test left service.
            Serve(true);
        }

        private class DerivedStarter : CampaignGameStarter
        {
        }

        private class OtherStarter : IGameStarter
        {
        }

        private class TacticCharge : TacticComponent
        {
        }

        private class BehaviorCharge : BehaviorComponent
        {
        }

        /// <summary>
        /// Acts out choosing a line: it sets the partner, finds the line by id (Single throws if
        /// there is none or more than one), runs the consequence only when the condition holds, and
        /// tells whether the line was offered.
        /// </summary>
        private static bool Say(string lineId, Hero hero)
        {
            Hero.OneToOneConversationHero = hero;
            var line = Starter.PlayerLines.Single(playerLine => playerLine.Id == lineId);
            bool offered = line.Condition();
            if (offered)
            {
                line.Consequence();
            }
            return offered;
        }

        private static void Serve(bool serving)
        {
            // Asserting the line was offered makes a refused enlist or leave fail the calling
            // test.
            if (IsFreelance != serving)
            {
                Assert.True(Say(serving ? "freelancer_enlist" : "freelancer_leave", Lord));
            }
        }

        /// <summary>
        /// Null parties are enough, since FreelanceBehavior only compares the map event and
        /// LordParty's side in it.
        /// </summary>
        private static void Battle(bool lordAttacks)
        {
            var battle = new MapEvent();
            LordParty.MapEvent = battle;
            LordParty.MapEventSide = lordAttacks ? battle.AttackerSide : battle.DefenderSide;
            CampaignEvents.MapEventStarted.Invoke(battle, null, null);
        }

        /// <summary>
        /// Console is not restored, so each call replaces the writer; Trim turns no output into "".
        /// </summary>
        private static string Said(Action action)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            action();
            return output.ToString().Trim();
        }

        /// <summary>
        /// Puts the player in the town menu inside Town, runs the action, and reports the menu, the
        /// inside flag and the main party's settlement, so a test can see whether the menu was
        /// skipped and the player taken out.
        /// </summary>
        private static (string, bool, Settlement) AfterMenu(Action open)
        {
            GameMenu.CurrentMenuId = "town";
            PlayerEncounter.InsideSettlement = true;
            MobileParty.MainParty.CurrentSettlement = Town;
            open();
            return (GameMenu.CurrentMenuId, PlayerEncounter.InsideSettlement, MobileParty.MainParty.CurrentSettlement);
        }

        private static bool[] Nameplate(bool mainParty)
        {
            var plate = new PartyNameplateWidget { IsMainParty = mainParty };
            plate.UpdateNameplatesVisibility();
            // Reads every public Widget field of the plate, six in all, through reflection.
            return typeof(PartyNameplateWidget).GetFields().Select(field => field.GetValue(plate)).OfType<Widget>().Select(widget => widget.IsVisible).ToArray();
        }

        /// <summary>
        /// Each tick lets CustomHealBehavior pay out whole points from healing owed in 24ths.
        /// </summary>
        private static int HealedIn(int hours)
        {
            int before = Hero.MainHero.HitPoints;
            for (int hour = 0; hour < hours; hour++)
            {
                CampaignEvents.HourlyTickEvent.Invoke();
            }
            return Hero.MainHero.HitPoints - before;
        }

        [Fact]
        public void Job01_AllFifteenPatchesApply()
        {
            // Counts every method Harmony has patched in this process, not only the mod's.
            Assert.Equal(15, Harmony.GetAllPatchedMethods().Count());
        }

        [Fact]
        public void Job02_OnlyAnExactCampaignStarterGetsTheBehaviors()
        {
            Assert.Equal(new[] { typeof(FreelanceBehavior), typeof(CustomHealBehavior) }, Starter.CampaignBehaviors.Select(behavior => behavior.GetType()));
            var derived = new DerivedStarter();
            // StartGame also replaces Campaign.Current; the non-campaign starter must simply not
            // throw.
            Host.StartGame(Mod, derived);
            Host.StartGame(Mod, new OtherStarter());
            // A starter of a derived type is expected to get no behaviours.
            Assert.Empty(derived.CampaignBehaviors);
        }

        [Fact]
        public void Job03_EnlistingSetsTheServiceAndEscortsTheLord()
        {
            Serve(false);
            // A fresh hero has no party, so the line is not offered.
            Assert.False(Say("freelancer_enlist", new Hero()));
            Assert.True(Say("freelancer_enlist", Lord));
            Assert.Equal((true, Faction, Sergeant, FormationClass.Cavalry), (IsFreelance, RecruitedFaction, ResponsibleSergeant, CurrentFormationClass));
            Assert.Same(LordParty, MobileParty.MainParty.TargetParty);
            // Already serving, so enlisting is not offered again.
            Assert.False(Say("freelancer_enlist", Lord));
        }

        [Fact]
        public void Job04_OnlyTheLordsBattlesSetTheSide()
        {
            Battle(false);
            Assert.False(IsAttackerSide);
            Battle(true);
            Assert.True(IsAttackerSide);
            // LordParty is not in this new battle, so the side from the previous call stays.
            CampaignEvents.MapEventStarted.Invoke(new MapEvent(), null, null);
            Assert.True(IsAttackerSide);
        }

        [Fact]
        public void Job05_LeavingEndsTheServiceAndTheEscort()
        {
            Assert.True(Say("freelancer_leave", Lord));
            Assert.False(IsFreelance);
            Assert.Null(MobileParty.MainParty.TargetParty);
            // Once out of service, the leave line is no longer offered.
            Assert.False(Say("freelancer_leave", Lord));
        }

        [Fact]
        public void Job06_ServingHealsHourlyUpToTheMaximum()
        {
            Hero.MainHero.MaxHitPoints = 100;
            Hero.MainHero.HitPoints = 50;
            // With 11 points a day from the stub model, each hour adds 11 to the owed 24ths: hour
            // 3 reaches 33 and pays 1, leaving 9, and so on. After 24 hours 264/24 = 11 points
            // have been paid with nothing left over.
            Assert.Equal(11, HealedIn(24));
            Hero.MainHero.HitPoints = 95;
            // From 95 of 100 the sum is capped at the maximum, so only 5 points count, and the
            // rest of the owed healing is dropped by the modulo.
            Assert.Equal(5, HealedIn(24));
        }

        [Fact]
        public void Job07_LeaveOptionsAreHidden()
        {
            // The stub bodies return true, so false here shows both leave options hidden while
            // serving.
            Assert.False(game_menu_encounter_leave_on_condition(null) || game_menu_join_encounter_leave_no_army_on_condition(null));
        }

        [Fact]
        public void Job08_OnlyTheLordsSideCanBeJoined()
        {
            foreach (bool lordAttacks in new[] { true, false })
            {
                Battle(lordAttacks);
                // With the lord attacking, only help-attackers is expected to be offered, and the
                // reverse when he defends.
                Assert.Equal((lordAttacks, !lordAttacks), (game_menu_join_encounter_help_attackers_on_condition(null), game_menu_join_encounter_help_defenders_on_condition(null)));
            }
        }

        [Fact]
        public void Job09_SettlementTakenPeaceAndCaptureMenusAreSkipped()
        {
            // In this result the town menu stays, the player is outside, and the main party has no
            // settlement.
            var left = ("town", false, (Settlement)null);
            Assert.Equal(left, AfterMenu(() => new SiegeAftermathCampaignBehavior().menu_settlement_taken_on_init(null)));
            Assert.Equal(left, AfterMenu(() => GameMenu.SwitchToMenu("hostile_action_end_by_peace")));
            Assert.Equal(left, AfterMenu(() => GameMenu.ActivateGameMenu("taken_prisoner")));
            // Switching to taken_prisoner, unlike activating it, is expected to work as the stub
            // does.
            Assert.Equal(("taken_prisoner", true, Town), AfterMenu(() => GameMenu.SwitchToMenu("taken_prisoner")));
            // A menu other than those expected to be skipped activates as usual.
            Assert.Equal(("keep", true, Town), AfterMenu(() => GameMenu.ActivateGameMenu("keep")));
        }

        [Fact]
        public void Job10_OurGeneralAnnouncesEachNewTactic()
        {
            // FindText looks texts up by id and variation, and the variation here is the tactic's
            // class name.
            GameTexts.Texts[("str_team_ai_tactic_text", nameof(TacticCharge))] = "Charge!";
            var ally = new TeamAIComponent { Team = Mission.Current.PlayerAllyTeam, TacticOptions = { new TacticCharge() } };
            var enemy = new TeamAIComponent { Team = new Team { GeneralAgent = General }, TacticOptions = { new TacticCharge() } };
            Assert.Equal("General: Charge!", Said(ally.MakeDecision));
            // Deciding on the same tactic again announces nothing, and neither does a team other
            // than the player's ally team.
            Assert.Equal("", Said(ally.MakeDecision) + Said(enemy.MakeDecision));
        }

        [Fact]
        public void Job11_TheSergeantRelaysOrdersForThePlayersFormation()
        {
            var key = ("str_formation_ai_sergeant_instruction_behavior_text", nameof(BehaviorCharge));
            GameTexts.Texts[key] = "charge";
            var ours = new BehaviorCharge { formation = new Formation { PrimaryClass = FormationClass.Cavalry } };
            var other = new BehaviorCharge { formation = new Formation { PrimaryClass = FormationClass.Ranged } };
            // Only the formation whose class matches the player's Cavalry is announced, with the
            // sergeant as speaker.
            Assert.Equal("Sergeant: Listen up! We have an order. We have been asked to: charge", Said(ours.InformSergeantPlayer));
            Assert.Equal("", Said(other.InformSergeantPlayer));
            // A blank instruction text is expected to give no announcement.
            GameTexts.Texts[key] = " ";
            Assert.Equal("", Said(ours.InformSergeantPlayer));
        }

        [Fact]
        public void Job12_NoHeroIsCapturedAndTheEncounterEnds()
        {
            var encounter = new PlayerEncounter();
            encounter.DoCaptureHeroes();
            // The stub body would set HeroesCaptured and FreeHeroes; both are expected to be
            // otherwise.
            Assert.Equal((false, PlayerEncounterState.End), (encounter.HeroesCaptured, encounter.EncounterState));
        }

        [Fact]
        public void Job13_NoEncounterAtATakenSiegeTarget()
        {
            var taken = new Settlement { SettlementTaken = true };
            var party = new MobileParty();
            MobileParty.MainParty.BesiegedSettlement = taken;
            Campaign.Current.HandleSettlementEncounter(party, taken);
            // The main party besieges this taken settlement, so the encounter is expected not to
            // happen.
            Assert.Null(party.CurrentSettlement);
            Campaign.Current.HandleSettlementEncounter(party, Town);
            Assert.Same(Town, party.CurrentSettlement);
        }

        [Fact]
        public void Job14_NoLootIsHandedOut()
        {
            var side = new MapEventSide();
            side.DistributeLootAmongWinners();
            // The stub body sets LootDistributed, so false here shows it did not run.
            Assert.False(side.LootDistributed);
        }

        [Fact]
        public void Job15_HostileActionsHaveNoConsequences()
        {
            int applied = BeHostileAction.AppliedCount;
            BeHostileAction.ApplyEncounterHostileAction(null, null);
            // An unchanged count shows the stub body did not run.
            Assert.Equal(applied, BeHostileAction.AppliedCount);
        }

        [Fact]
        public void Job16_ThePlayersAgentWearsTheFactionsColours()
        {
            var player = new AgentBuildData { AgentCharacter = Hero.MainHero.CharacterObject };
            var other = new AgentBuildData { AgentCharacter = Sergeant };
            Mission.Current.SpawnAgent(player);
            Mission.Current.SpawnAgent(other);
            Assert.Equal((1u, 2u, Faction.Banner), (player.AgentClothingColor1, player.AgentClothingColor2, player.AgentBanner));
            // An agent for a character other than the player's keeps its unset banner.
            Assert.Null(other.AgentBanner);
        }

        [Fact]
        public void Job17_TheMainPartyIsHiddenOnTheMap()
        {
            // new bool[6] is six false values: every widget of the main party's plate is expected
            // hidden.
            Assert.Equal(new bool[6], Nameplate(true));
            // Plates of other parties keep every widget visible.
            Assert.DoesNotContain(false, Nameplate(false));
        }

        [Fact]
        public void OriginalsRunAndNothingHealsWhenNotServing()
        {
            // Out of service, every expectation reverses: no healing in 48 hours, and each stub
            // body's own result comes back.
            Serve(false);
            Hero.MainHero.HitPoints = 50;
            Assert.Equal(0, HealedIn(48));
            Assert.True(game_menu_encounter_leave_on_condition(null) && game_menu_join_encounter_leave_no_army_on_condition(null) && game_menu_join_encounter_help_attackers_on_condition(null) && game_menu_join_encounter_help_defenders_on_condition(null));
            Assert.Equal(("menu_settlement_taken", true, Town), AfterMenu(() => new SiegeAftermathCampaignBehavior().menu_settlement_taken_on_init(null)));
            Assert.Equal(("taken_prisoner", true, Town), AfterMenu(() => GameMenu.ActivateGameMenu("taken_prisoner")));
            var encounter = new PlayerEncounter();
            encounter.DoCaptureHeroes();
            var side = new MapEventSide();
            side.DistributeLootAmongWinners();
            int applied = BeHostileAction.AppliedCount;
            BeHostileAction.ApplyEncounterHostileAction(null, null);
            var taken = new Settlement { SettlementTaken = true };
            MobileParty.MainParty.BesiegedSettlement = taken;
            Campaign.Current.HandleSettlementEncounter(LordParty, taken);
            Assert.Equal((true, true, applied + 1, taken), (encounter.HeroesCaptured, side.LootDistributed, BeHostileAction.AppliedCount, LordParty.CurrentSettlement));
        }
    }
}
