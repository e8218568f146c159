/*
 * Sends a gameplay snapshot to analytics on a timer that runs on real time, not game time. Load
 * creates one reusable event and starts the clock, but only for a new game. UpdateSingleton then
 * checks each update whether more than ten minutes have passed since the last send. If so, it
 * resets the clock and calls SendSnapshot. SendSnapshot fills the shared event with colony figures
 * from the injected population, cycle, science, wellbeing and resource services, adds a filtered
 * building count, and passes the event to the analytics manager.
 */
using System;
using System.Linq;
using Timberborn.Analytics;
using Timberborn.Beavers;
using Timberborn.Bots;
using Timberborn.Buildings;
using Timberborn.EntitySystem;
using Timberborn.Goods;
using Timberborn.PathSystem;
using Timberborn.ResourceCountingSystem;
using Timberborn.ScienceSystem;
using Timberborn.GameCycleSystem;
using Timberborn.GameSceneLoading;
using Timberborn.SceneLoading;
using Timberborn.SingletonSystem;
using Timberborn.Wellbeing;

namespace Timberborn.GameAnalytics
{
  internal class GameSnapshotReporter : ILoadableSingleton, IUpdatableSingleton
  {
    private static readonly string GameSnapshotKey = "GameSnapshot";
    private static readonly string BuildingsCountKey = "BuildingsCount";
    private static readonly string AverageWellbeingKey = "AverageWellbeing";
    private static readonly string BeaversCountKey = "BeaversCount";
    private static readonly string BotsCountKey = "BotsCount";
    private static readonly string CycleKey = "Cycle";
    private static readonly string DayKey = "Day";
    private static readonly string FoodCountKey = "FoodCount";
    private static readonly string GearsCountKey = "GearsCount";
    private static readonly string LogCountKey = "LogCount";
    private static readonly string PlanksCountKey = "PlanksCount";
    private static readonly string SciencePointsKey = "SciencePoints";
    private static readonly string WaterCountKey = "WaterCount";
    /// <summary>
    /// These resource identifiers go to the resource counting service. The food one names a goods
    /// group rather than a single good, and the goods service expands it into its member goods.
    /// </summary>
    private static readonly string ResourcesFoodGroupID = "Food";
    private static readonly string ResourcesGearsID = "Gear";
    private static readonly string ResourcesLogID = "Log";
    private static readonly string ResourcesPlankID = "Plank";
    private static readonly string ResourcesWaterID = "Water";
    /// <summary>
    /// IsTimeToSend compares this with wall-clock minutes from DateTime.Now, so pausing or speeding
    /// up the game does not change how often snapshots are sent.
    /// </summary>
    private static readonly int SendIntervalInMinutes = 10;
    private readonly AnalyticsManager _analyticsManager;
    private readonly BeaverPopulation _beaverPopulation;
    private readonly BotPopulation _botPopulation;
    private readonly IGoodService _goodService;
    private readonly ResourceCountingService _resourceCountingService;
    private readonly ScienceService _scienceService;
    private readonly GameCycleService _gameCycleService;
    private readonly WellbeingService _wellbeingService;
    private readonly SceneLoader _sceneLoader;
    private readonly EntityComponentRegistry _entityComponentRegistry;
    private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;
    /// <summary>
    /// Created once in Load and reused for every snapshot, with all parameters added to it again
    /// before each send.
    /// </summary>
    private GameAnalyticsEvent _event;
    /// <summary>
    /// Only set in Load when the scene is a new game. On a loaded save it keeps its default
    /// DateTime value, so the first update sees far more than ten minutes elapsed and sends a
    /// snapshot at once.
    /// </summary>
    private DateTime _lastSnapshotTime;

    public GameSnapshotReporter(
      AnalyticsManager analyticsManager,
      BeaverPopulation beaverPopulation,
      BotPopulation botPopulation,
      IGoodService goodService,
      ResourceCountingService resourceCountingService,
      ScienceService scienceService,
      GameCycleService gameCycleService,
      WellbeingService wellbeingService,
      SceneLoader sceneLoader,
      EntityComponentRegistry entityComponentRegistry,
      GameAnalyticsEventFactory gameAnalyticsEventFactory)
    {
      this._analyticsManager = analyticsManager;
      this._beaverPopulation = beaverPopulation;
      this._botPopulation = botPopulation;
      this._goodService = goodService;
      this._resourceCountingService = resourceCountingService;
      this._scienceService = scienceService;
      this._gameCycleService = gameCycleService;
      this._wellbeingService = wellbeingService;
      this._sceneLoader = sceneLoader;
      this._entityComponentRegistry = entityComponentRegistry;
      this._gameAnalyticsEventFactory = gameAnalyticsEventFactory;
    }

    public void Load()
    {
      // The event is created for every scene, whether or not the clock is started below.
      this._event = this._gameAnalyticsEventFactory.Create(GameSnapshotReporter.GameSnapshotKey);
      if (!this._sceneLoader.GetSceneParameters<GameSceneParameters>().NewGame)
        return;
      this._lastSnapshotTime = DateTime.Now;
    }

    public void UpdateSingleton()
    {
      if (!GameSnapshotReporter.IsTimeToSend(this._lastSnapshotTime))
        return;
      // The timestamp is reset before sending, so the next snapshot comes at least ten minutes
      // after this attempt even if the send itself fails.
      this._lastSnapshotTime = DateTime.Now;
      this.SendSnapshot();
    }

    private static bool IsTimeToSend(DateTime lastTimeSent)
    {
      // The comparison is strictly greater than: at exactly 10.0 minutes nothing is sent, while at
      // 10.02 minutes it is.
      return (DateTime.Now - lastTimeSent).TotalMinutes > GameSnapshotReporter.SendIntervalInMinutes;
    }

    private void SendSnapshot()
    {
      this._event.AddParameter(GameSnapshotReporter.AverageWellbeingKey, this._wellbeingService.AverageGlobalWellbeing);
      this._event.AddParameter(GameSnapshotReporter.BuildingsCountKey, this.GetBuildingsCount());
      this._event.AddParameter(GameSnapshotReporter.BeaversCountKey, this._beaverPopulation.NumberOfBeavers);
      this._event.AddParameter(GameSnapshotReporter.BotsCountKey, this._botPopulation.NumberOfBots);
      this._event.AddParameter(GameSnapshotReporter.CycleKey, this._gameCycleService.Cycle);
      this._event.AddParameter(GameSnapshotReporter.DayKey, this._gameCycleService.CycleDay);
      // Adds up the global total stock of every good in the food group. For example, two food
      // goods holding 30 and 12 report 42.
      this._event.AddParameter(GameSnapshotReporter.FoodCountKey, this._goodService.GetGoodsForGroup(GameSnapshotReporter.ResourcesFoodGroupID).Sum(this.GetTotalStock));
      this._event.AddParameter(GameSnapshotReporter.GearsCountKey, this.GetTotalStock(GameSnapshotReporter.ResourcesGearsID));
      this._event.AddParameter(GameSnapshotReporter.LogCountKey, this.GetTotalStock(GameSnapshotReporter.ResourcesLogID));
      this._event.AddParameter(GameSnapshotReporter.PlanksCountKey, this.GetTotalStock(GameSnapshotReporter.ResourcesPlankID));
      this._event.AddParameter(GameSnapshotReporter.SciencePointsKey, this._scienceService.SciencePoints);
      this._event.AddParameter(GameSnapshotReporter.WaterCountKey, this.GetTotalStock(GameSnapshotReporter.ResourcesWaterID));
      this._analyticsManager.SendEvent(this._event);
    }

    private int GetTotalStock(string resourceID)
    {
      // Takes only TotalStock from the global count for the given id. Gears, logs, planks and
      // water each go through here, and so does every food good.
      return this._resourceCountingService.GetGlobalResourceCount(resourceID).TotalStock;
    }

    private int GetBuildingsCount()
    {
      // Counts enabled building components. A building with no path component is always counted,
      // but a path counts only if its building cost list is non-empty, so cost-free paths are left
      // out. Example: a house, a free path and a path with one cost entry give 2.
      return this._entityComponentRegistry.GetEnabled<BuildingSpec>().Count(building =>
      {
        // This uses the Unity object truth test, which is false when the path component is absent.
        if (!building.GetComponentFast<PathSpec>())
          return true;
        return building.BuildingCost.Count > 0;
      });
    }
  }
}
