/*
 * Loads the mod: applies every Harmony patch in the assembly when the module loads, then adds the
 * freelance and healing behaviors at game start for campaigns only.
 */
using Freelancer.Behavior;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Freelancer
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            var harmony = new Harmony("com.example.freelance");
            harmony.PatchAll();
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            // An exact type comparison, so a starter whose type derives from CampaignGameStarter
            // gets neither behavior.
            if (gameStarterObject.GetType() == typeof(CampaignGameStarter))
            {
                base.OnCampaignStart(game, gameStarterObject); 
                var campaign = (CampaignGameStarter)gameStarterObject;
                campaign.AddBehavior(new FreelanceBehavior());
                campaign.AddBehavior(new CustomHealBehavior());
            }
        }
    }
}
