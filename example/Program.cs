using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Freelancer.Example
{
    /// <summary>
    /// Does the game host's part and no more: loads the mod and starts a campaign game.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Reads SubModule.xml beside this program, loads the DLL that it names, creates the
        /// sub-module class that it names and calls its OnSubModuleLoad.
        /// </summary>
        public static MBSubModuleBase LoadMod()
        {
            XElement subModule = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Root.Element("SubModules").Element("SubModule");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, Value(subModule, "DLLName")));
            var mod = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(Value(subModule, "SubModuleClassType")));
            Call(mod, "OnSubModuleLoad");
            return mod;
        }

        /// <summary>
        /// Starts a game; a campaign starter's behaviours register their events and the session
        /// is launched.
        /// </summary>
        public static void StartGame(MBSubModuleBase mod, IGameStarter starter)
        {
            Campaign.Current = new Campaign();
            Call(mod, "OnGameStart", new Game(), starter);
            if (starter is CampaignGameStarter campaignStarter)
            {
                campaignStarter.CampaignBehaviors.ForEach(behavior => behavior.RegisterEvents());
                CampaignEvents.OnSessionLaunchedEvent.Invoke(campaignStarter);
            }
        }

        private static string Value(XElement element, string name) => element.Element(name).Attribute("value").Value;

        private static void Call(object target, string method, params object[] args) => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

        public static void Main()
        {
            MBSubModuleBase mod = LoadMod();
            Console.WriteLine($"Loaded {mod.GetType().FullName}: {Harmony.GetAllPatchedMethods().Count()} methods patched");
            var starter = new CampaignGameStarter();
            StartGame(mod, starter);
            Console.WriteLine("Behaviours added: " + string.Join(", ", starter.CampaignBehaviors.Select(behavior => behavior.GetType().Name)));
        }
    }
}
