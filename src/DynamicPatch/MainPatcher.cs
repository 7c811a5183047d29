/*
 * Harmony patches that change campaign menus, battle AI messages, agent spawning and the map
 * nameplate while FreelanceStateKeeper.IsFreelance is set. They share that static state.
 * IsAttackerSide picks which side the player may join, LastTacticUsed remembers the last announced
 * tactic per team, and CurrentFormationClass and ResponsibleSergeant select and voice formation
 * orders. Each Prefix returns true when the flag is off, so the original method runs unchanged.
 * While freelancing, returning false skips the original. Several patches leave the current
 * settlement and clear CurrentSettlement instead of letting settlement-taken, peace or prisoner
 * menus run.
 */
using HarmonyLib;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using Freelancer.Static;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.GauntletUI;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade.GauntletUI.Widgets.Nameplate;

namespace Freelancer.DynamicPatch
{
    /// <summary>
    /// Serves only as a container: Harmony's PatchAll finds each nested class by its HarmonyPatch
    /// attribute, so a new patch needs only the attribute and a static Prefix or Postfix.
    /// </summary>
    internal class MainPatcher
    {
        //Codes to Diable Encouter menu intereactions 
        [HarmonyPatch(typeof(EncounterGameMenuBehavior), "game_menu_encounter_leave_on_condition")]
        internal class Patch_game_menu_encounter_leave_on_condition
        {
            /// <summary>
            /// Returning false skips the game's condition check and uses __result instead, so the
            /// leave option is hidden while freelancing.
            /// </summary>
            public static bool Prefix(ref bool __result)
            {
                if (FreelanceStateKeeper.IsFreelance)
                {
                    __result = false;
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(EncounterGameMenuBehavior), "game_menu_join_encounter_leave_no_army_on_condition")]
        internal class Patch_game_menu_join_encounter_leave_no_army_on_condition
        {
            /// <summary>
            /// Same rule as the leave patch above: while freelancing, the leave option for joining
            /// an encounter without an army is always hidden.
            /// </summary>
            public static bool Prefix(ref bool __result)
            {
                if (FreelanceStateKeeper.IsFreelance)
                {
                    __result = false;
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(EncounterGameMenuBehavior), "game_menu_join_encounter_help_defenders_on_condition")]
        internal class Patch_game_menu_join_encounter_help_defenders_on_condition
        {
            /// <summary>
            /// Only one help option stays visible while freelancing: defenders when IsAttackerSide
            /// is false. The attackers patch below uses the same flag without negation, so exactly
            /// one of the two shows.
            /// </summary>
            public static bool Prefix(ref bool __result)
            {
                if (FreelanceStateKeeper.IsFreelance)
                {
                    __result = !FreelanceStateKeeper.IsAttackerSide;
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(EncounterGameMenuBehavior), "game_menu_join_encounter_help_attackers_on_condition")]
        internal class Patch_game_menu_join_encounter_help_attackers_on_condition
        {
            public static bool Prefix(ref bool __result)
            {
                if (FreelanceStateKeeper.IsFreelance)
                {
                    __result = FreelanceStateKeeper.IsAttackerSide;
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(SiegeAftermathCampaignBehavior), "menu_settlement_taken_on_init")]
        internal class Patch_menu_settlement_taken_on_init
        {
            /// <summary>
            /// Replaces the whole settlement-taken menu init while freelancing. It leaves the
            /// settlement if the encounter is inside one, then detaches the main party from it.
            /// </summary>
            public static bool Prefix(ref SiegeAftermathCampaignBehavior __instance)
            {
                //This is here to skip menus that calls LeaveSettlement which throws an exception 
                if (FreelanceStateKeeper.IsFreelance)
                {
                    if (PlayerEncounter.InsideSettlement)
                    {
                        PlayerEncounter.LeaveSettlement();
                    }
                    // Cleared whether or not the encounter was inside, so the main party never
                    // stays attached to the taken settlement.
                    MobileParty.MainParty.CurrentSettlement = null;
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(GameMenu), "SwitchToMenu")]
        internal class Patch_SwitchToMenu
        {
            /// <summary>
            /// Cancels a switch to either of these two menus and runs the same leave-and-detach
            /// steps as the settlement-taken patch. Any other menu id switches normally.
            /// </summary>
            public static bool Prefix(string menuId)
            {
                // Check custom state if current menu is one for generic siege battle
                if (FreelanceStateKeeper.IsFreelance)
                {
                    if (menuId == "menu_settlement_taken" || menuId == "hostile_action_end_by_peace")
                    {
                        if (PlayerEncounter.InsideSettlement)
                        {
                            PlayerEncounter.LeaveSettlement();
                        }
                        MobileParty.MainParty.CurrentSettlement = null;
                        return false;
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(GameMenu), "ActivateGameMenu")]
        internal class Patch_ActivateGameMenu
        {
            /// <summary>
            /// Same handling as the SwitchToMenu patch, but the list here also includes
            /// taken_prisoner. Activating the prisoner menu is blocked while switching to it is
            /// not.
            /// </summary>
            public static bool Prefix(string menuId)
            {
                // Check custom state if current menu is one for generic siege battle
                if (FreelanceStateKeeper.IsFreelance)
                {
                    if (menuId == "menu_settlement_taken" || menuId == "hostile_action_end_by_peace" || menuId == "taken_prisoner")
                    {
                        if (PlayerEncounter.InsideSettlement)
                        {
                            PlayerEncounter.LeaveSettlement();
                        }
                        MobileParty.MainParty.CurrentSettlement = null;
                        return false;
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(TeamAIComponent), "MakeDecision")]
        internal class Patch_MakeDecision
        {
            /// <summary>
            /// Runs after the team AI has chosen its tactic. ____currentTactic binds the private
            /// _currentTactic field by Harmony's naming rule, and ___Team binds Team. Any exception
            /// is swallowed, so an announcement failure never interrupts the AI decision.
            /// </summary>
            public static void Postfix(ref TacticComponent ____currentTactic, Team ___Team)
            {
                try
                {
                    if (FreelanceStateKeeper.IsFreelance)
                    {
                        // && binds tighter than ||, so this returns for a team without a general,
                        // which would leave no speaker, or for any team that is neither the
                        // player's nor its ally.
                        if (___Team.GeneralAgent == null || ___Team != Mission.Current.PlayerTeam && ___Team != Mission.Current.PlayerAllyTeam)
                        {
                            return;
                        }
                        // Announces only when the team's tactic changes: LastTacticUsed keeps the
                        // player team's [0] and the allied team's [1] between decisions.
                        int team = ___Team == Mission.Current.PlayerTeam ? 0 : 1;
                        if (FreelanceStateKeeper.LastTacticUsed[team] != ____currentTactic)
                        {
                            FreelanceStateKeeper.LastTacticUsed[team] = ____currentTactic;
                            // The tactic's class name selects the variant of
                            // str_team_ai_tactic_text, and the team's general is shown as the
                            // speaker.
                            InformationManager.AddQuickInformation(GameTexts.FindText("str_team_ai_tactic_text", ____currentTactic.GetType().Name), 4000, ___Team.GeneralAgent.Character, "event:/ui/mission/horns/move");
                        }
                    }
                }
                catch(Exception)
                {

                }
            }
        }
        // Encounter items destroys payer encounter
        [HarmonyPatch(typeof(PlayerEncounter), "DoCaptureHeroes")]
        internal class Patch_DoCaptureHeroes
        {
            /// <summary>
            /// While freelancing, hero capture is skipped entirely. If reading the state throws,
            /// the original runs as usual.
            /// </summary>
            public static bool Prefix(ref PlayerEncounterState ____mapEventState)
            {
                try
                {
                    if (FreelanceStateKeeper.IsFreelance)
                    {
                        // Set mapEventState to somehting not null not one of the three expected to skip rest of that function
                        ____mapEventState = PlayerEncounterState.End;
                        return false;
                    }
                    return true;
                }
                catch(Exception)
                {
                    return true;
                }
            }
        }
        [HarmonyPatch(typeof(BehaviorComponent), "InformSergeantPlayer")]
        internal class Patch_InformSergeantPlayer
        {
            /// <summary>
            /// Runs after a formation behavior informs the sergeant player. The order is relayed
            /// only when the formation's initial or primary class equals the player's
            /// CurrentFormationClass.
            /// </summary>
            public static void Postfix(ref BehaviorComponent __instance, ref Formation ___formation)
            {
                try
                {
                    if (FreelanceStateKeeper.IsFreelance)
                    {
                        //My formation class
                        if (___formation.InitialClass == FreelanceStateKeeper.CurrentFormationClass || ___formation.PrimaryClass == FreelanceStateKeeper.CurrentFormationClass)
                        {
                            TextObject textObject = GameTexts.FindText("str_formation_ai_sergeant_instruction_behavior_text", __instance.GetType().Name);
                            // The behavior's class name selects the text variant. A blank text
                            // skips the message, so only behaviors with a non-blank description
                            // are announced.
                            if (textObject.ToString().Trim() != "")
                            {
                                // The behavior text fills the BEHAVIOR slot, and the message is
                                // voiced by FreelanceStateKeeper.ResponsibleSergeant.
                                InformationManager.AddQuickInformation(new TextObject("{=BLFLPv655X}Listen up! We have an order. We have been asked to: {BEHAVIOR}").SetTextVariable("BEHAVIOR", textObject), 1000, FreelanceStateKeeper.ResponsibleSergeant, "event:/ui/mission/multiplayer/roundstart");
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        [HarmonyPatch(typeof(Campaign), "HandleSettlementEncounter")]
        internal class Patch_HandleSettlementEncounter
        {
            /// <summary>
            /// Skips the encounter only when the main party besieges this exact settlement and it
            /// is already taken. Every other settlement encounter proceeds.
            /// </summary>
            public static bool Prefix(MobileParty attackerParty, Settlement settlement)
            {
                if (FreelanceStateKeeper.IsFreelance)
                {
                    if (MobileParty.MainParty.BesiegedSettlement == settlement && settlement.SettlementTaken == true)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(MapEventSide), "DistributeLootAmongWinners")]
        internal class Patch_DistributeLootAmongWinners
        {
            /// <summary>
            /// While freelancing, loot is never distributed among the winners of any battle.
            /// </summary>
            public static bool Prefix()
            {
                if (FreelanceStateKeeper.IsFreelance)
                {
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(TaleWorlds.CampaignSystem.Actions.BeHostileAction), "ApplyEncounterHostileAction")]
        internal class Patch_ApplyEncounterHostileAction
        {
            /// <summary>
            /// While freelancing, no encounter hostile action is applied at all.
            /// </summary>
            public static bool Prefix()
            {
                if (FreelanceStateKeeper.IsFreelance)
                {
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Mission), "SpawnAgent")]
        internal class Patch_Mission_SpawnAgent
        {
            /// <summary>
            /// Changes the build data by ref before the agent is created. Only the player
            /// character's agent gets the recruited faction's two clothing colors and its banner.
            /// Exceptions are swallowed so spawning continues.
            /// </summary>
            public static void Prefix(ref AgentBuildData agentBuildData, bool spawnFromAgentVisuals, int formationTroopCount)
            {
                try
                {
                    if (FreelanceStateKeeper.IsFreelance && agentBuildData.AgentCharacter != null && agentBuildData.AgentCharacter.IsPlayerCharacter)
                    {
                        agentBuildData.ClothingColor1(FreelanceStateKeeper.RecruitedFaction.Color);
                        agentBuildData.ClothingColor2(FreelanceStateKeeper.RecruitedFaction.Color2);
                        agentBuildData.Banner(FreelanceStateKeeper.RecruitedFaction.Banner);
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        [HarmonyPatch(typeof(PartyNameplateWidget), "UpdateNameplatesVisibility")]
        internal class Patch_UpdateNameplatesVisibility
        {
            /// <summary>
            /// Runs after the widget's own visibility update, so it overrides that update every
            /// time for the main party. Text, arrow, tracker, banner and extra info are hidden, and
            /// the banner and text brushes are also made fully transparent.
            /// </summary>
            public static void Postfix(ref PartyNameplateWidget __instance)
            {
                try
                {

                    if (FreelanceStateKeeper.IsFreelance && __instance.IsMainParty)
                    {
                        __instance.NameplateTextWidget.IsVisible = false;
                        __instance.MainPartyArrowWidget.IsVisible = false;
                        __instance.PartyBannerWidget.Brush.GlobalAlphaFactor = 0f;
                        __instance.NameplateTextWidget.Brush.GlobalAlphaFactor = 0f;
                        __instance.NameplateFullNameTextWidget.IsVisible = false;
                        __instance.TrackerFrame.IsVisible = false;
                        __instance.PartyBannerWidget.IsVisible = false;
                        __instance.NameplateExtraInfoTextWidget.IsVisible = false;
                    }
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
