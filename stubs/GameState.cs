// Stand-in for the game's state services, which the host sets, and the events it raises.
using System;
using System.Collections.Generic;
using System.Linq;
using Timberborn.BlueprintSystem;

namespace Timberborn.Beavers
{
    public class BeaverPopulation
    {
        public int NumberOfBeavers { get; set; }
    }
}

namespace Timberborn.Bots
{
    public class BotPopulation
    {
        public int NumberOfBots { get; set; }
    }
}

namespace Timberborn.GameCycleSystem
{
    public class GameCycleService
    {
        public int Cycle { get; set; }

        public int CycleDay { get; set; }
    }
}

namespace Timberborn.Wellbeing
{
    public class WellbeingService
    {
        public float AverageGlobalWellbeing { get; set; }
    }
}

namespace Timberborn.ScienceSystem
{
    public class ScienceService
    {
        public int SciencePoints { get; set; }
    }
}

namespace Timberborn.Goods
{
    public record GoodAmount(string GoodId, int Amount);

    public interface IGoodService
    {
        IEnumerable<string> GetGoodsForGroup(string groupId);
    }

    public class GoodService : IGoodService
    {
        public Dictionary<string, string[]> GoodGroups { get; } = new Dictionary<string, string[]>();

        public IEnumerable<string> GetGoodsForGroup(string groupId)
        {
            return GoodGroups.GetValueOrDefault(groupId, Array.Empty<string>());
        }
    }
}

namespace Timberborn.ResourceCountingSystem
{
    public record ResourceCount(int TotalStock);

    public class ResourceCountingService
    {
        public Dictionary<string, int> TotalStocks { get; } = new Dictionary<string, int>();

        public ResourceCount GetGlobalResourceCount(string goodId)
        {
            return new ResourceCount(TotalStocks.GetValueOrDefault(goodId));
        }
    }
}

namespace Timberborn.BlueprintSystem
{
    public class ComponentSpec
    {
        private ComponentSpec[] _blueprint = Array.Empty<ComponentSpec>();

        /// <summary>
        /// Puts the specs on one blueprint, where each finds the others through GetSpec.
        /// </summary>
        public static void Attach(params ComponentSpec[] blueprint)
        {
            foreach (ComponentSpec spec in blueprint)
            {
                spec._blueprint = blueprint;
            }
        }

        public T GetSpec<T>() where T : ComponentSpec
        {
            return _blueprint.OfType<T>().FirstOrDefault();
        }
    }
}

namespace Timberborn.FactionSystem
{
    public class FactionSpec : ComponentSpec
    {
        public string Id { get; set; }
    }

    public class UnlockableFactionSpec : ComponentSpec
    {
    }

    public class FactionSpecService
    {
        public List<UnlockableFactionSpec> UnlockableFactions { get; } = new List<UnlockableFactionSpec>();
    }

    public class FactionUnlockingService
    {
        private readonly HashSet<ComponentSpec> _unlocked = new HashSet<ComponentSpec>();

        public void Unlock(ComponentSpec faction)
        {
            _unlocked.Add(faction);
        }

        public bool IsLocked(ComponentSpec faction)
        {
            return !_unlocked.Contains(faction);
        }
    }

    public record FactionUnlockedEvent(FactionSpec Faction);
}

namespace Timberborn.HazardousWeatherSystem
{
    public class HazardousWeatherService
    {
        public int HazardousWeatherDuration { get; set; }
    }

    public record HazardousWeather(string Id);

    public record HazardousWeatherStartedEvent(HazardousWeather HazardousWeather);
}

namespace Timberborn.TutorialSettingsSystem
{
    public class TutorialSettings
    {
        public bool DisableTutorial { get; set; }
    }
}

namespace Timberborn.TutorialSystem
{
    public record TutorialStage(string Id);

    public record TutorialStageStartedEvent(TutorialStage TutorialStage);
}

namespace Timberborn.ScreenSystem
{
    public record struct ScreenResolution(int Width, int Height);

    public class ScreenSettings
    {
        public int GraphicsQuality { get; set; }

        public ScreenResolution ScreenResolution { get; set; }

        public bool FullScreen { get; set; }

        public float ResolutionScale { get; set; }

        public int AntiAliasing { get; set; }

        public int VSyncCount { get; set; }

        public int? FrameRateLimit { get; set; }
    }
}

namespace Timberborn.Modding
{
    public static class ModdedState
    {
        public static bool IsModded { get; set; }

        public static bool HasOfficialMods { get; set; }

        public static bool HasUnofficialMods { get; set; }
    }
}

namespace Timberborn.Debugging
{
    public record DevModeToggledEvent(bool Enabled);
}

namespace Timberborn.GameOver
{
    public record GameOverEvent;
}

namespace Timberborn.GameWonderCompletion
{
    public record WonderCompletedEvent;
}

namespace Timberborn.GameSaveRuntimeSystem
{
    public record GameSavedEvent(float ElapsedTime);
}
