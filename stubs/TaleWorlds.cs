// A plain stand-in for the game's TaleWorlds assemblies, not the game: only what the mod and the
// example host call.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    public class Game
    {
    }

    public interface IGameStarter
    {
    }

    public class Banner
    {
    }

    public enum FormationClass
    {
        Infantry,
        Ranged,
        Cavalry
    }

    public class BasicCharacterObject
    {
        public string Name;
        public bool IsPlayerCharacter;
        public FormationClass DefaultFormationClass;
    }

    public static class InformationManager
    {
        /// <summary>
        /// Prints the announcer's name and the message to the console, where the game shows it on
        /// screen; JobTests reads this output.
        /// </summary>
        public static void AddQuickInformation(TextObject message, int extraTimeInMs = 0, BasicCharacterObject announcerCharacter = null, string soundEventPath = "") => Console.WriteLine($"{announcerCharacter?.Name}: {message}");
    }

    public static class GameTexts
    {
        public static readonly Dictionary<(string, string), string> Texts = new Dictionary<(string, string), string>();

        public static TextObject FindText(string id, string variation = null) => new TextObject(Texts.TryGetValue((id, variation), out string text) ? text : "");
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private string _value;

        public TextObject(string value = "")
        {
            _value = Regex.Replace(value, @"^\{=[^}]*\}", "");
        }

        public TextObject SetTextVariable(string tag, TextObject variable)
        {
            _value = _value.Replace("{" + tag + "}", variable.ToString());
            return this;
        }

        public override string ToString() => _value;
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class CampaignGameStarter : IGameStarter
    {
        public readonly List<CampaignBehaviorBase> CampaignBehaviors = new List<CampaignBehaviorBase>();
        public readonly List<(string Id, Func<bool> Condition, Action Consequence)> PlayerLines = new List<(string, Func<bool>, Action)>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior) => CampaignBehaviors.Add(campaignBehavior);

        /// <summary>
        /// The input and output tokens and the text are dropped, and only the id, condition and
        /// consequence are kept, so a line can only be found and run through PlayerLines; the
        /// game's starter builds a conversation sentence from them.
        /// </summary>
        public void AddPlayerLine(string id, string inputToken, string outputToken, string text, Func<bool> conditionDelegate, Action consequenceDelegate) => PlayerLines.Add((id, conditionDelegate, consequenceDelegate));
    }

    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class MbEvent<TDelegate> where TDelegate : Delegate
    {
        private readonly List<TDelegate> _listeners = new List<TDelegate>();

        /// <summary>
        /// The owner is ignored here; in the game it is the key by which an object's listeners can
        /// be removed.
        /// </summary>
        public void AddNonSerializedListener(object owner, TDelegate action) => _listeners.Add(action);

        public void Invoke(params object[] args) => _listeners.ForEach(listener => listener.DynamicInvoke(args));
    }

    public static class CampaignEvents
    {
        public static readonly MbEvent<Action<CampaignGameStarter>> OnSessionLaunchedEvent = new MbEvent<Action<CampaignGameStarter>>();
        public static readonly MbEvent<Action> HourlyTickEvent = new MbEvent<Action>();
        public static readonly MbEvent<Action<MapEvent, PartyBase, PartyBase>> MapEventStarted = new MbEvent<Action<MapEvent, PartyBase, PartyBase>>();
    }

    public class Campaign
    {
        public static Campaign Current;
        public readonly GameModels Models = new GameModels();

        public void HandleSettlementEncounter(MobileParty attackerParty, Settlement settlement) => attackerParty.CurrentSettlement = settlement;
    }

    public class GameModels
    {
        public PartyHealingModel PartyHealingModel = new DefaultPartyHealingModel();
    }

    public interface IFaction
    {
        uint Color { get; }
        uint Color2 { get; }
        Banner Banner { get; }
    }

    public class Kingdom : IFaction
    {
        public uint Color { get; set; }
        public uint Color2 { get; set; }
        public Banner Banner { get; set; }
    }

    public class CharacterObject : BasicCharacterObject
    {
    }

    public class CultureObject
    {
        public CharacterObject BasicTroop;
    }

    public class Hero
    {
        public static Hero MainHero = new Hero { CharacterObject = new CharacterObject { IsPlayerCharacter = true } };
        public static Hero OneToOneConversationHero;
        public CharacterObject CharacterObject;
        public MobileParty PartyBelongedTo;
        public IFaction MapFaction;
        public CultureObject Culture;
        public int HitPoints;
        public int MaxHitPoints;
    }

    public class PartyBase
    {
    }

    public class MobileParty
    {
        public static MobileParty MainParty = new MobileParty();
        public Hero LeaderHero;
        public Settlement CurrentSettlement;
        public Settlement BesiegedSettlement;
        public MobileParty TargetParty;
        public MapEvent MapEvent;
        public MapEventSide MapEventSide;

        public void SetMoveEscortParty(MobileParty mobileParty) => TargetParty = mobileParty;

        public void SetMoveModeHold() => TargetParty = null;
    }

    public class Settlement
    {
        public bool SettlementTaken;
    }

    public class MapEvent
    {
        public readonly MapEventSide AttackerSide = new MapEventSide();
        public readonly MapEventSide DefenderSide = new MapEventSide();
    }

    public class MapEventSide
    {
        public bool LootDistributed;

        public void DistributeLootAmongWinners() => LootDistributed = true;
    }

    public enum PlayerEncounterState
    {
        FreeHeroes,
        End
    }

    public class PlayerEncounter
    {
        public static bool InsideSettlement;
        public bool HeroesCaptured;
        private PlayerEncounterState _mapEventState;

        public PlayerEncounterState EncounterState => _mapEventState;

        public static void LeaveSettlement() => InsideSettlement = false;

        public void DoCaptureHeroes()
        {
            HeroesCaptured = true;
            _mapEventState = PlayerEncounterState.FreeHeroes;
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class BeHostileAction
    {
        public static int AppliedCount;

        public static void ApplyEncounterHostileAction(PartyBase attackerParty, PartyBase defenderParty) => AppliedCount++;
    }
}

namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public abstract class PartyHealingModel
    {
        public abstract int GetDailyHealingHpForHeroes(MobileParty party);
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents
{
    public class DefaultPartyHealingModel : PartyHealingModel
    {
        /// <summary>
        /// A fixed 11 for any party, where the game's default model works the value out from the
        /// party.
        /// </summary>
        public override int GetDailyHealingHpForHeroes(MobileParty party) => 11;
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class MenuCallbackArgs
    {
    }

    public static class GameMenu
    {
        public static string CurrentMenuId;

        public static void SwitchToMenu(string menuId) => CurrentMenuId = menuId;

        public static void ActivateGameMenu(string menuId) => CurrentMenuId = menuId;
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    public static class EncounterGameMenuBehavior
    {
        public static bool game_menu_encounter_leave_on_condition(MenuCallbackArgs args) => true;

        public static bool game_menu_join_encounter_leave_no_army_on_condition(MenuCallbackArgs args) => true;

        public static bool game_menu_join_encounter_help_defenders_on_condition(MenuCallbackArgs args) => true;

        public static bool game_menu_join_encounter_help_attackers_on_condition(MenuCallbackArgs args) => true;
    }

    public class SiegeAftermathCampaignBehavior
    {
        public void menu_settlement_taken_on_init(MenuCallbackArgs args) => GameMenu.SwitchToMenu("menu_settlement_taken");
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected virtual void OnSubModuleLoad()
        {
        }

        protected virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        protected virtual void OnCampaignStart(Game game, object starterObject)
        {
        }
    }

    public class Agent
    {
        public BasicCharacterObject Character;
    }

    public class AgentBuildData
    {
        public BasicCharacterObject AgentCharacter;
        public uint AgentClothingColor1;
        public uint AgentClothingColor2;
        public Banner AgentBanner;

        public AgentBuildData ClothingColor1(uint color)
        {
            AgentClothingColor1 = color;
            return this;
        }

        public AgentBuildData ClothingColor2(uint color)
        {
            AgentClothingColor2 = color;
            return this;
        }

        public AgentBuildData Banner(Banner banner)
        {
            AgentBanner = banner;
            return this;
        }
    }

    public class Team
    {
        public Agent GeneralAgent;
    }

    public class Mission
    {
        public static Mission Current;
        public Team PlayerTeam;
        public Team PlayerAllyTeam;

        public Agent SpawnAgent(AgentBuildData agentBuildData, bool spawnFromAgentVisuals = false, int formationTroopCount = 0) => new Agent { Character = agentBuildData.AgentCharacter };
    }

    public abstract class TacticComponent
    {
    }

    public class TeamAIComponent
    {
        public Team Team;
        /// <summary>
        /// The tactics that the team can take, the first one best.
        /// </summary>
        public readonly List<TacticComponent> TacticOptions = new List<TacticComponent>();
        private TacticComponent _currentTactic;

        public void MakeDecision() => _currentTactic = TacticOptions[0];
    }

    public class Formation
    {
        public FormationClass InitialClass;
        public FormationClass PrimaryClass;
    }

    public abstract class BehaviorComponent
    {
        public Formation formation;

        public void InformSergeantPlayer()
        {
        }
    }
}

namespace TaleWorlds.MountAndBlade.GauntletUI
{
    public class Brush
    {
        public float GlobalAlphaFactor = 1f;
    }

    public class Widget
    {
        public bool IsVisible;
        public Brush Brush = new Brush();
    }
}

namespace TaleWorlds.MountAndBlade.GauntletUI.Widgets.Nameplate
{
    public class PartyNameplateWidget
    {
        public bool IsMainParty;
        public Widget NameplateTextWidget = new Widget();
        public Widget NameplateFullNameTextWidget = new Widget();
        public Widget NameplateExtraInfoTextWidget = new Widget();
        public Widget MainPartyArrowWidget = new Widget();
        public Widget PartyBannerWidget = new Widget();
        public Widget TrackerFrame = new Widget();

        public void UpdateNameplatesVisibility()
        {
            foreach (Widget widget in new[] { NameplateTextWidget, NameplateFullNameTextWidget, NameplateExtraInfoTextWidget, MainPartyArrowWidget, PartyBannerWidget, TrackerFrame })
            {
                widget.IsVisible = true;
            }
        }
    }
}
