/*
 * Lets the player enlist with a lord who leads his own party through one conversation line, then
 * escort that party and record which side of its battles the lord takes, until a second line ends
 * the service. The shared state lives in FreelanceStateKeeper's static fields, which
 * CustomHealBehavior also reads. SyncData stores nothing, so none of this is saved.
 */
using Freelancer.Static;
using TaleWorlds.CampaignSystem;

namespace Freelancer.Behavior
{
    /// <summary>
    /// Enlists the player with a lord through a conversation line, follows the side of that lord's
    /// battles and ends the service through another line.
    /// </summary>
    public class FreelanceBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Set only by Enlist and not cleared by Leave; CanLeave and OnMapEventStarted read it only
        /// after IsFreelance is true.
        /// </summary>
        private MobileParty _lordParty;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.MapEventStarted.AddNonSerializedListener(this, OnMapEventStarted);
        }

        public override void SyncData(IDataStore dataStore)
        {
        }

        private void OnSessionLaunched(CampaignGameStarter starter)
        {
            starter.AddPlayerLine("freelancer_enlist", "hero_main_options", "close_window", "Take me into your service.", CanEnlist, Enlist);
            starter.AddPlayerLine("freelancer_leave", "hero_main_options", "close_window", "Release me from your service.", CanLeave, Leave);
        }

        private bool CanEnlist()
        {
            Hero lord = Hero.OneToOneConversationHero;
            // A hero without a party yields null through ?. and is refused, as is a party member
            // who does not lead it.
            return !FreelanceStateKeeper.IsFreelance && lord != null && lord.PartyBelongedTo?.LeaderHero == lord;
        }

        private void Enlist()
        {
            Hero lord = Hero.OneToOneConversationHero;
            _lordParty = lord.PartyBelongedTo;
            FreelanceStateKeeper.IsFreelance = true;
            FreelanceStateKeeper.RecruitedFaction = lord.MapFaction;
            FreelanceStateKeeper.ResponsibleSergeant = lord.Culture.BasicTroop;
            FreelanceStateKeeper.CurrentFormationClass = Hero.MainHero.CharacterObject.DefaultFormationClass;
            MobileParty.MainParty.SetMoveEscortParty(_lordParty);
        }

        private bool CanLeave()
        {
            return FreelanceStateKeeper.IsFreelance && Hero.OneToOneConversationHero == _lordParty.LeaderHero;
        }

        private void Leave()
        {
            FreelanceStateKeeper.IsFreelance = false;
            MobileParty.MainParty.SetMoveModeHold();
        }

        private void OnMapEventStarted(MapEvent mapEvent, PartyBase attackerParty, PartyBase defenderParty)
        {
            if (FreelanceStateKeeper.IsFreelance && _lordParty.MapEvent == mapEvent)
            {
                // Only battles that the lord's party is in reach this line, so other battles leave
                // the last value in place.
                FreelanceStateKeeper.IsAttackerSide = _lordParty.MapEventSide == mapEvent.AttackerSide;
            }
        }
    }
}
