/*
 * Sends one analytics event describing how a new game was set up. Load always creates the event
 * but only fills and sends it when the scene parameters mark a new game. SendEvent copies the
 * chosen faction id, the map name, three modded-state flags and each difficulty value from the
 * new-game mode into the event. It splits every min-max range into two parameters and adds a
 * single string of unlocked faction ids. The finished event goes out through
 * SendEventIgnoringModsCheck, as the graphics report does.
 */
using System.Linq;
using Timberborn.Analytics;
using Timberborn.BlueprintSystem;
using Timberborn.FactionSystem;
using Timberborn.GameSceneLoading;
using Timberborn.Modding;
using Timberborn.SceneLoading;
using Timberborn.SingletonSystem;

namespace Timberborn.GameAnalytics
{
  internal class NewGameStartedReporter : ILoadableSingleton
  {
    private static readonly string NewGameStartedEventKey = "NewGameStartedEvent";
    private static readonly string FactionKey = "Faction";
    private static readonly string UnlockedFactionsKey = "UnlockedFactions";
    private static readonly string MapKey = "Map";
    private static readonly string WithModsKey = "WithMods";
    private static readonly string HasOfficialModesKey = "HasOfficialModes";
    private static readonly string HasUnofficialModesKey = "HasUnofficialModes";
    private static readonly string StartingAdultsKey = "StartingAdults";
    private static readonly string AdultAgeProgressMinKey = "AdultAgeProgressMin";
    private static readonly string AdultAgeProgressMaxKey = "AdultAgeProgressMax";
    private static readonly string StartingChildrenKey = "StartingChildren";
    private static readonly string ChildAgeProgressMinKey = "ChildAgeProgressMin";
    private static readonly string ChildAgeProgressMaxKey = "ChildAgeProgressMax";
    private static readonly string FoodConsumptionKey = "FoodConsumption";
    private static readonly string WaterConsumptionKey = "WaterConsumption";
    private static readonly string StartingFoodKey = "StartingFood";
    private static readonly string StartingWaterKey = "StartingWater";
    private static readonly string TemperateWeatherDurationMinKey = "TemperateWeatherDurationMin";
    private static readonly string TemperateWeatherDurationMaxKey = "TemperateWeatherDurationMax";
    private static readonly string DroughtDurationMinKey = "DroughtDurationMin";
    private static readonly string DroughtDurationMaxKey = "DroughtDurationMax";
    private static readonly string DroughtDurationHandicapMultiplierKey = "DroughtDurationHandicapMultiplier";
    private static readonly string DroughtDurationHandicapCyclesKey = "DroughtDurationHandicapCycles";
    private static readonly string CyclesBeforeRandomizingBadtideKey = "CyclesBeforeRandomizingBadtide";
    private static readonly string ChanceForBadtideKey = "ChanceForBadtide";
    private static readonly string BadtideDurationMinKey = "BadtideDurationMin";
    private static readonly string BadtideDurationMaxKey = "BadtideDurationMax";
    private static readonly string BadtideDurationHandicapMultiplierKey = "BadtideDurationHandicapMultiplier";
    private static readonly string BadtideDurationHandicapCyclesKey = "BadtideDurationHandicapCycles";
    private static readonly string InjuryChanceKey = "InjuryChance";
    private static readonly string DemolishableRecoveryRateKey = "DemolishableRecoveryRate";
    /// <summary>
    /// UnlockedFactions joins faction ids with this separator, so all unlocked factions travel as
    /// one string parameter.
    /// </summary>
    private static readonly string FactionsSeparator = "-";
    private readonly AnalyticsManager _analyticsManager;
    private readonly SceneLoader _sceneLoader;
    private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;
    private readonly FactionSpecService _factionSpecService;
    private readonly FactionUnlockingService _factionUnlockingService;
    /// <summary>
    /// Created in every scene, including loaded saves, where it is never filled or sent.
    /// </summary>
    private GameAnalyticsEvent _event;

    public NewGameStartedReporter(
      AnalyticsManager analyticsManager,
      SceneLoader sceneLoader,
      GameAnalyticsEventFactory gameAnalyticsEventFactory,
      FactionSpecService factionSpecService,
      FactionUnlockingService factionUnlockingService)
    {
      this._analyticsManager = analyticsManager;
      this._sceneLoader = sceneLoader;
      this._gameAnalyticsEventFactory = gameAnalyticsEventFactory;
      this._factionSpecService = factionSpecService;
      this._factionUnlockingService = factionUnlockingService;
    }

    public void Load()
    {
      this._event = this._gameAnalyticsEventFactory.Create(NewGameStartedReporter.NewGameStartedEventKey);
      // The parameters are read once and handed to SendEvent, so the configuration comes from the
      // same object that passed the new-game check.
      GameSceneParameters sceneParameters = this._sceneLoader.GetSceneParameters<GameSceneParameters>();
      if (!sceneParameters.NewGame)
        return;
      this.SendEvent(sceneParameters);
    }

    private void SendEvent(GameSceneParameters gameSceneParameters)
    {
      // The configuration is read only on new games.
      NewGameConfiguration gameConfiguration = gameSceneParameters.NewGameConfiguration;
      // The mode supplies every difficulty value added below, while the faction id and map name
      // come from the configuration itself.
      NewGameMode newGameMode = gameConfiguration.NewGameMode;
      this._event.AddParameter(NewGameStartedReporter.FactionKey, gameConfiguration.FactionId);
      this._event.AddParameter(NewGameStartedReporter.UnlockedFactionsKey, this.UnlockedFactions());
      // Only the name of the map file reference is reported, not the reference.
      this._event.AddParameter(NewGameStartedReporter.MapKey, gameConfiguration.MapFileReference.Name);
      // These three flags are read from the static ModdedState rather than from an injected
      // service, and each is reported on its own.
      this._event.AddParameter(NewGameStartedReporter.WithModsKey, ModdedState.IsModded);
      this._event.AddParameter(NewGameStartedReporter.HasOfficialModesKey, ModdedState.HasOfficialMods);
      this._event.AddParameter(NewGameStartedReporter.HasUnofficialModesKey, ModdedState.HasUnofficialMods);
      this._event.AddParameter(NewGameStartedReporter.StartingAdultsKey, newGameMode.StartingAdults);
      // Each range is split into its Min and Max. Adult age progress becomes two parameters here,
      // and the same pattern repeats for child age progress and for temperate weather, drought and
      // badtide durations.
      this._event.AddParameter(NewGameStartedReporter.AdultAgeProgressMinKey, newGameMode.AdultAgeProgress.Min);
      this._event.AddParameter(NewGameStartedReporter.AdultAgeProgressMaxKey, newGameMode.AdultAgeProgress.Max);
      this._event.AddParameter(NewGameStartedReporter.StartingChildrenKey, newGameMode.StartingChildren);
      this._event.AddParameter(NewGameStartedReporter.ChildAgeProgressMinKey, newGameMode.ChildAgeProgress.Min);
      this._event.AddParameter(NewGameStartedReporter.ChildAgeProgressMaxKey, newGameMode.ChildAgeProgress.Max);
      this._event.AddParameter(NewGameStartedReporter.FoodConsumptionKey, newGameMode.FoodConsumption);
      this._event.AddParameter(NewGameStartedReporter.WaterConsumptionKey, newGameMode.WaterConsumption);
      this._event.AddParameter(NewGameStartedReporter.StartingFoodKey, newGameMode.StartingFood);
      this._event.AddParameter(NewGameStartedReporter.StartingWaterKey, newGameMode.StartingWater);
      this._event.AddParameter(NewGameStartedReporter.TemperateWeatherDurationMinKey, newGameMode.TemperateWeatherDuration.Min);
      this._event.AddParameter(NewGameStartedReporter.TemperateWeatherDurationMaxKey, newGameMode.TemperateWeatherDuration.Max);
      this._event.AddParameter(NewGameStartedReporter.DroughtDurationMinKey, newGameMode.DroughtDuration.Min);
      this._event.AddParameter(NewGameStartedReporter.DroughtDurationMaxKey, newGameMode.DroughtDuration.Max);
      // The drought handicap multiplier and handicap cycle count are reported as plain values
      // after the drought range.
      this._event.AddParameter(NewGameStartedReporter.DroughtDurationHandicapMultiplierKey, newGameMode.DroughtDurationHandicapMultiplier);
      this._event.AddParameter(NewGameStartedReporter.DroughtDurationHandicapCyclesKey, newGameMode.DroughtDurationHandicapCycles);
      // The badtide settings follow the drought layout, with two extra values first: the cycles
      // before randomizing and the chance, then the range, then the handicap pair.
      this._event.AddParameter(NewGameStartedReporter.CyclesBeforeRandomizingBadtideKey, newGameMode.CyclesBeforeRandomizingBadtide);
      this._event.AddParameter(NewGameStartedReporter.ChanceForBadtideKey, newGameMode.ChanceForBadtide);
      this._event.AddParameter(NewGameStartedReporter.BadtideDurationMinKey, newGameMode.BadtideDuration.Min);
      this._event.AddParameter(NewGameStartedReporter.BadtideDurationMaxKey, newGameMode.BadtideDuration.Max);
      this._event.AddParameter(NewGameStartedReporter.BadtideDurationHandicapMultiplierKey, newGameMode.BadtideDurationHandicapMultiplier);
      this._event.AddParameter(NewGameStartedReporter.BadtideDurationHandicapCyclesKey, newGameMode.BadtideDurationHandicapCycles);
      // The last two values are the injury chance and the demolishable recovery rate.
      this._event.AddParameter(NewGameStartedReporter.InjuryChanceKey, newGameMode.InjuryChance);
      this._event.AddParameter(NewGameStartedReporter.DemolishableRecoveryRateKey, newGameMode.DemolishableRecoveryRate);
      // The cast passes the event as its base AnalyticsEvent type. It is sent once per new game,
      // since Load returns earlier for loaded saves.
      this._analyticsManager.SendEventIgnoringModsCheck((AnalyticsEvent) this._event);
    }

    private string UnlockedFactions()
    {
      // Keeps only the unlockable factions that the unlocking service reports as not locked, takes
      // each one's FactionSpec id, and joins the ids with the separator in the order the spec
      // service lists them. For example, unlocked factions with ids A and B give "A-B".
      return string.Join(NewGameStartedReporter.FactionsSeparator, this._factionSpecService.UnlockableFactions.Where(unlockableFaction => !this._factionUnlockingService.IsLocked(unlockableFaction)).Select(unlockableFaction => unlockableFaction.GetSpec<FactionSpec>().Id));
    }
  }
}
