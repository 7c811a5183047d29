/*
 * Keeps shared mutable state in public static fields that start with fixed defaults, so any code
 * can read or overwrite them.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Freelancer.Static
{
    public static class FreelanceStateKeeper
    {
        public static bool IsFreelance = false;
        public static bool IsAttackerSide = false;
        /// <summary>
        /// Two-slot array whose entries stay null until something assigns them.
        /// </summary>
        public static TacticComponent[] LastTacticUsed = new TacticComponent[2];
        public static IFaction RecruitedFaction = null;
        public static CharacterObject ResponsibleSergeant = null;
        public static FormationClass CurrentFormationClass;
    }
}
