using System;
using Freelancer.Static;
using TaleWorlds.CampaignSystem;

namespace Freelancer.Behavior
{
    /// <summary>
    /// Heals the player's hero each hour while serving, at the game's daily healing rate for
    /// heroes.
    /// </summary>
    public class CustomHealBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Healing owed but not yet given, in 24ths of a hit point.
        /// </summary>
        private int _owedHealing;

        public override void RegisterEvents()
        {
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, OnHourlyTick);
        }

        public override void SyncData(IDataStore dataStore)
        {
        }

        private void OnHourlyTick()
        {
            if (!FreelanceStateKeeper.IsFreelance)
            {
                return;
            }
            _owedHealing += Campaign.Current.Models.PartyHealingModel.GetDailyHealingHpForHeroes(MobileParty.MainParty);
            Hero hero = Hero.MainHero;
            hero.HitPoints = Math.Min(hero.HitPoints + _owedHealing / 24, hero.MaxHitPoints);
            _owedHealing %= 24;
        }
    }
}
