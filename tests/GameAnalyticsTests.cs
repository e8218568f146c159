/*
 * Exercises the Game configurators of the assembly that holds GameIdentifier, the same way the
 * host does. Tests construct scenes as new games or as loads from a MemorySave, call Load and
 * PostLoad, post events, and call Update. They then check what the AnalyticsManager stub recorded.
 * The static ModdedState flags are reset before every test, and some tests set them again before
 * building a scene. Expectations are written against event names and keys with the shared prefix
 * removed by Sent, except in the first test, which checks the full prefixed form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Timberborn.Analytics;
using Timberborn.BaseComponentSystem;
using Timberborn.Beavers;
using Timberborn.BlockSystem;
using Timberborn.BlueprintSystem;
using Timberborn.Bots;
using Timberborn.Buildings;
using Timberborn.Debugging;
using Timberborn.EntitySystem;
using Timberborn.FactionSystem;
using Timberborn.GameCycleSystem;
using Timberborn.GameOver;
using Timberborn.GameSaveRuntimeSystem;
using Timberborn.GameSceneLoading;
using Timberborn.GameWonderCompletion;
using Timberborn.Goods;
using Timberborn.HazardousWeatherSystem;
using Timberborn.Modding;
using Timberborn.PathSystem;
using Timberborn.PrefabSystem;
using Timberborn.ResourceCountingSystem;
using Timberborn.SceneLoading;
using Timberborn.ScienceSystem;
using Timberborn.ScreenSystem;
using Timberborn.SingletonSystem;
using Timberborn.TutorialSettingsSystem;
using Timberborn.TutorialSystem;
using Timberborn.Wellbeing;
using Timberborn.WorldPersistence;
using Xunit;

// ModdedState is static and every send reads it, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Timberborn.GameAnalytics.Tests
{
    public class GameAnalyticsTests
    {
        /// <summary>
        /// Sent matches names with this prefix attached and strips it from keys, e.g.
        /// Timberborn_GameId becomes GameId.
        /// </summary>
        private static readonly string Prefix = "Timberborn_";

        /// <summary>
        /// xUnit makes a new instance for every test, so this runs before each one and clears flags
        /// an earlier test may have set.
        /// </summary>
        public GameAnalyticsTests()
        {
            ModdedState.IsModded = false;
            ModdedState.HasOfficialMods = false;
            ModdedState.HasUnofficialMods = false;
        }

        [Fact]
        public void LoadedGameSendsPostedEventWithPrefixesAndGameId()
        {
            // An empty MemorySave with default parameters makes this the loaded-game path, so no
            // new-game or graphic settings are sent.
            GameScene scene = Loaded(LoadedSave());
            scene.Get<EventBus>().Post(new DevModeToggledEvent(true));

            // A loaded save sends neither the new-game settings nor the graphic settings.
            (string name, Dictionary<string, object> parameters) = Assert.Single(scene.Get<AnalyticsManager>().SentEvents);
            // Raw names and keys are compared here, so the prefix itself is checked.
            Assert.Equal("Timberborn_DevModeToggled", name);
            // GameId is the string form of the Id held by this scene's own GameIdentifier
            // singleton.
            Assert.Equal(new Dictionary<string, object>
            {
                ["Timberborn_GameId"] = scene.Get<GameIdentifier>().Id.ToString(),
                ["Timberborn_DevModeState"] = true
            }, parameters);
        }

        [Fact]
        public void SavedGameKeepsItsIdAndASaveWithoutOneGetsANewId()
        {
            // The first scene starts from an empty save, so its id cannot come from the save.
            GameScene first = Loaded(LoadedSave());
            first.Get<EventBus>().Post(new GameOverEvent());
            // first.Save() writes the id into a new MemorySave, which the second scene loads from.
            GameScene second = Loaded(LoadedSave(first.Save()));
            second.Get<EventBus>().Post(new GameOverEvent());

            object gameId = Assert.Single(Sent(first, "GameFinished"))["GameId"];
            Assert.NotEqual(Guid.Empty.ToString(), gameId);
            // Equal ids in both GameFinished events show the id survives a save and load.
            Assert.Equal(gameId, Assert.Single(Sent(second, "GameFinished"))["GameId"]);
        }

        [Fact]
        public void BuildingIsReportedAtEachThresholdPerPrefab()
        {
            GameScene scene = Loaded(LoadedSave());
            // Cycle is read when each building is reported, so all five reports carry 3.
            scene.Get<GameCycleService>().Cycle = 3;
            // 41 Lodges give reports at the 1st, 5th, 10th and 40th, and the 41st sends nothing.
            // The Farmhouse keeps its own count and is reported at 1.
            for (int i = 0; i < 41; i++)
            {
                Finish(scene, Building("Lodge"));
            }
            Finish(scene, Building("Farmhouse"));

            List<Dictionary<string, object>> sent = Sent(scene, "BuildingBuilt");
            Assert.Equal(new (object, object)[] { ("Lodge", 1), ("Lodge", 5), ("Lodge", 10), ("Lodge", 40), ("Farmhouse", 1) },
                sent.Select(parameters => (parameters["BuildingId"], parameters["BuildingCount"])));
            Assert.All(sent, parameters => Assert.Equal(3, parameters["Cycle"]));
        }

        [Fact]
        public void BuildingsFinishedDuringLoadOrWithoutBuildingSpecAreNotReported()
        {
            // Load and PostLoad are called separately here so buildings can finish between them.
            GameScene scene = LoadedSave();
            scene.Load();
            // These four Lodges finish after Load but before PostLoad; they send nothing, yet they
            // still count, because the next Lodge reports a count of 5.
            for (int i = 0; i < 4; i++)
            {
                Finish(scene, Building("Lodge"));
            }
            scene.PostLoad();
            Finish(scene, Building("Lodge"));
            // The rock's entity has a BlockObject and a PrefabSpec but no BuildingSpec, and the
            // single sent event shows it is skipped.
            BlockObject rock = new BlockObject();
            BaseComponent.Attach(rock, new PrefabSpec { PrefabName = "Rock" });
            Finish(scene, rock);

            // Of six finished objects, only the fifth Lodge sends an event.
            Assert.Equal(5, Assert.Single(Sent(scene, "BuildingBuilt"))["BuildingCount"]);
        }

        [Fact]
        public void DevModeIsReportedOnlyWhenSwitchedOn()
        {
            GameScene scene = Loaded(LoadedSave());
            // Switching dev mode off sends nothing, so only the true post appears.
            scene.Get<EventBus>().Post(new DevModeToggledEvent(false));
            scene.Get<EventBus>().Post(new DevModeToggledEvent(true));

            Assert.Equal(true, Assert.Single(Sent(scene, "DevModeToggled"))["DevModeState"]);
        }

        [Fact]
        public void EventsLimitReachedCarriesTheGameIdAlone()
        {
            GameScene scene = Loaded(LoadedSave());
            scene.Get<EventBus>().Post(new AnalyticsEventsLimitReachedEvent());

            // After the prefix is stripped, GameId is the only key.
            Assert.Equal(new[] { "GameId" }, Assert.Single(Sent(scene, "EventsLimitReached")).Keys);
        }

        [Fact]
        public void EachUnlockedFactionIsReported()
        {
            GameScene scene = Loaded(LoadedSave());
            // The posted FactionSpecs belong to no UnlockableFactionSpec; the id comes straight
            // from each event, in posting order.
            scene.Get<EventBus>().Post(new FactionUnlockedEvent(new FactionSpec { Id = "Lumberers" }));
            scene.Get<EventBus>().Post(new FactionUnlockedEvent(new FactionSpec { Id = "Diggers" }));

            Assert.Equal(new[] { "Lumberers", "Diggers" }, Sent(scene, "FactionUnlocked").Select(parameters => parameters["Faction"]));
        }

        [Fact]
        public void CompletedWonderIsAWinAndGameOverALoss()
        {
            GameScene scene = Loaded(LoadedSave());
            scene.Get<EventBus>().Post(new WonderCompletedEvent());
            scene.Get<EventBus>().Post(new GameOverEvent());

            // WonderCompleted gives PlayerWon true and GameOver gives false, in the order they
            // were posted.
            Assert.Equal(new object[] { true, false }, Sent(scene, "GameFinished").Select(parameters => parameters["PlayerWon"]));
        }

        [Fact]
        public void GameSavedReportsItsElapsedTime()
        {
            GameScene scene = Loaded(LoadedSave());
            scene.Get<EventBus>().Post(new GameSavedEvent(95.5f));

            // 95.5 is exactly representable as a float, so exact equality holds.
            Assert.Equal(95.5f, Assert.Single(Sent(scene, "GameSaved"))["ElapsedTime"]);
        }

        [Fact]
        public void LoadedGameSendsTheColonySnapshotOnItsFirstFrameOnly()
        {
            // Colony state is set before Load so that the first Update sees it.
            GameScene scene = LoadedSave();
            scene.Get<BeaverPopulation>().NumberOfBeavers = 14;
            scene.Get<BotPopulation>().NumberOfBots = 2;
            scene.Get<GameCycleService>().Cycle = 3;
            scene.Get<GameCycleService>().CycleDay = 7;
            scene.Get<WellbeingService>().AverageGlobalWellbeing = 9.5f;
            scene.Get<ScienceService>().SciencePoints = 250;
            scene.Get<GoodService>().GoodGroups["Food"] = new[] { "Berries", "Bread" };
            // FoodCount 35 is Berries 25 plus Bread 10 through the Food group; Log, Plank, Gear
            // and Water are read by id.
            Dictionary<string, int> stocks = scene.Get<ResourceCountingService>().TotalStocks;
            (stocks["Log"], stocks["Plank"], stocks["Gear"], stocks["Water"], stocks["Berries"], stocks["Bread"]) = (40, 12, 3, 80, 25, 10);
            // A Path with a Log cost, next to the free Path below; of the four registered specs,
            // three are counted as buildings.
            BuildingSpec costlyPath = Building("Path", new PathSpec()).GetComponentFast<BuildingSpec>();
            costlyPath.BuildingCost.Add(new GoodAmount("Log", 1));
            scene.Get<EntityComponentRegistry>().Components.AddRange(new[]
            {
                Building("Lodge").GetComponentFast<BuildingSpec>(),
                Building("Farmhouse").GetComponentFast<BuildingSpec>(),
                Building("Path", new PathSpec()).GetComponentFast<BuildingSpec>(),
                costlyPath
            });
            // Loaded returns the same scene, so this runs Load, PostLoad and then the first frame.
            Loaded(scene).Update();
            // The next frame falls within the interval and sends nothing.
            scene.Update();

            Assert.Equal(new Dictionary<string, object>
            {
                ["GameId"] = scene.Get<GameIdentifier>().Id.ToString(),
                ["AverageWellbeing"] = 9.5f,
                ["BuildingsCount"] = 3,
                ["BeaversCount"] = 14,
                ["BotsCount"] = 2,
                ["Cycle"] = 3,
                ["Day"] = 7,
                ["FoodCount"] = 35,
                ["GearsCount"] = 3,
                ["LogCount"] = 40,
                ["PlanksCount"] = 12,
                ["SciencePoints"] = 250,
                ["WaterCount"] = 80
            }, Assert.Single(Sent(scene, "GameSnapshot")));
        }

        [Fact]
        public void NewOrModdedGameSendsNoSnapshotOnItsFirstFrame()
        {
            // A new game's first Update sends no snapshot.
            GameScene newGame = Loaded(NewGame());
            newGame.Update();
            // IsModded is set after the new game has run its Update; while it is true, the stub's
            // SendEvent records nothing.
            ModdedState.IsModded = true;
            GameScene moddedGame = Loaded(LoadedSave());
            moddedGame.Update();

            Assert.Empty(Sent(newGame, "GameSnapshot"));
            Assert.Empty(Sent(moddedGame, "GameSnapshot"));
        }

        [Fact]
        public void NewGameSendsTheScreenSettings()
        {
            // Screen settings go on the scene's ScreenSettings singleton between construction and
            // Load.
            GameScene scene = NewGame();
            ScreenSettings screenSettings = scene.Get<ScreenSettings>();
            screenSettings.GraphicsQuality = 2;
            screenSettings.ScreenResolution = new ScreenResolution(1920, 1080);
            screenSettings.FullScreen = true;
            screenSettings.ResolutionScale = 0.75f;
            screenSettings.AntiAliasing = 4;
            screenSettings.VSyncCount = 1;
            screenSettings.FrameRateLimit = 60;
            // Load and PostLoad alone, with no Update, are enough for GraphicSettings to be sent.
            Loaded(scene);

            Assert.Equal(new Dictionary<string, object>
            {
                ["GameId"] = scene.Get<GameIdentifier>().Id.ToString(),
                ["GraphicsQuality"] = 2,
                ["ResolutionWidth"] = 1920,
                ["ResolutionHeight"] = 1080,
                ["FullScreen"] = true,
                ["ResolutionScale"] = 0.75f,
                ["AntiAliasing"] = 4,
                ["VSyncCount"] = 1,
                ["FrameRateLimit"] = 60
            }, Assert.Single(Sent(scene, "GraphicSettings")));
        }

        [Fact]
        public void NewGameSendsItsConfigurationAndModFlags()
        {
            // Only the unofficial-mods flag is set; IsModded stays false, as WithMods false shows.
            ModdedState.HasUnofficialMods = true;
            GameScene scene = NewGame(new NewGameMode
            {
                StartingAdults = 6,
                AdultAgeProgress = new MinMax<float>(0.2f, 0.8f),
                StartingChildren = 3,
                ChildAgeProgress = new MinMax<float>(0.1f, 0.5f),
                FoodConsumption = 1.5f,
                WaterConsumption = 1.25f,
                StartingFood = 100,
                StartingWater = 120,
                TemperateWeatherDuration = new MinMax<int>(7, 11),
                DroughtDuration = new MinMax<int>(2, 4),
                DroughtDurationHandicapMultiplier = 0.3f,
                DroughtDurationHandicapCycles = 5,
                CyclesBeforeRandomizingBadtide = 8,
                ChanceForBadtide = 0.25f,
                BadtideDuration = new MinMax<int>(1, 9),
                BadtideDurationHandicapMultiplier = 0.75f,
                BadtideDurationHandicapCycles = 10,
                InjuryChance = 0.05f,
                DemolishableRecoveryRate = 0.6f
            });
            // Beta and Gamma are unlocked and Alpha stays locked. The expected Beta-Gamma follows
            // list order joined with '-', even though Gamma was unlocked first.
            UnlockableFactionSpec[] factions = { UnlockableFaction("Beta"), UnlockableFaction("Alpha"), UnlockableFaction("Gamma") };
            scene.Get<FactionSpecService>().UnlockableFactions.AddRange(factions);
            scene.Get<FactionUnlockingService>().Unlock(factions[2]);
            scene.Get<FactionUnlockingService>().Unlock(factions[0]);
            Loaded(scene);

            Assert.Equal(new Dictionary<string, object>
            {
                ["GameId"] = scene.Get<GameIdentifier>().Id.ToString(),
                ["Faction"] = "Lumberers",
                ["UnlockedFactions"] = "Beta-Gamma",
                ["Map"] = "Riverbend",
                ["WithMods"] = false,
                ["HasOfficialModes"] = false,
                ["HasUnofficialModes"] = true,
                ["StartingAdults"] = 6,
                ["AdultAgeProgressMin"] = 0.2f,
                ["AdultAgeProgressMax"] = 0.8f,
                ["StartingChildren"] = 3,
                ["ChildAgeProgressMin"] = 0.1f,
                ["ChildAgeProgressMax"] = 0.5f,
                ["FoodConsumption"] = 1.5f,
                ["WaterConsumption"] = 1.25f,
                ["StartingFood"] = 100,
                ["StartingWater"] = 120,
                ["TemperateWeatherDurationMin"] = 7,
                ["TemperateWeatherDurationMax"] = 11,
                ["DroughtDurationMin"] = 2,
                ["DroughtDurationMax"] = 4,
                ["DroughtDurationHandicapMultiplier"] = 0.3f,
                ["DroughtDurationHandicapCycles"] = 5,
                ["CyclesBeforeRandomizingBadtide"] = 8,
                ["ChanceForBadtide"] = 0.25f,
                ["BadtideDurationMin"] = 1,
                ["BadtideDurationMax"] = 9,
                ["BadtideDurationHandicapMultiplier"] = 0.75f,
                ["BadtideDurationHandicapCycles"] = 10,
                ["InjuryChance"] = 0.05f,
                ["DemolishableRecoveryRate"] = 0.6f
            }, Assert.Single(Sent(scene, "NewGameStartedEvent")));
        }

        [Fact]
        public void ModdedNewGameWithoutOptionsStillSendsItsSettings()
        {
            // With IsModded true the stub's SendEvent drops events, yet both new-game reports are
            // still recorded.
            ModdedState.IsModded = true;
            ModdedState.HasOfficialMods = true;
            GameScene scene = Loaded(NewGame());

            Dictionary<string, object> newGameStarted = Assert.Single(Sent(scene, "NewGameStartedEvent"));
            Assert.Equal((true, true, false, ""), (newGameStarted["WithMods"], newGameStarted["HasOfficialModes"],
                newGameStarted["HasUnofficialModes"], newGameStarted["UnlockedFactions"]));
            // FrameRateLimit is left null here, and its key is then absent from GraphicSettings.
            Assert.DoesNotContain("FrameRateLimit", Assert.Single(Sent(scene, "GraphicSettings")).Keys);
        }

        [Fact]
        public void HazardousWeatherStartIsReportedWithTheServiceDuration()
        {
            GameScene scene = Loaded(LoadedSave());
            // The duration comes from the service; the events carry only the weather.
            scene.Get<HazardousWeatherService>().HazardousWeatherDuration = 4;
            // Neither a null weather nor a weather with a null id is reported; only Drought is.
            scene.Get<EventBus>().Post(new HazardousWeatherStartedEvent(null));
            scene.Get<EventBus>().Post(new HazardousWeatherStartedEvent(new HazardousWeather(null)));
            scene.Get<EventBus>().Post(new HazardousWeatherStartedEvent(new HazardousWeather("Drought")));

            Dictionary<string, object> sent = Assert.Single(Sent(scene, "HazardousWeatherStarted"));
            Assert.Equal(("Drought", 4), (sent["HazardousWeatherType"], sent["HazardousWeatherDuration"]));
        }

        [Fact]
        public void TutorialStageIsReportedUnlessTutorialsAreDisabled()
        {
            GameScene scene = Loaded(LoadedSave());
            scene.Get<EventBus>().Post(new TutorialStageStartedEvent(new TutorialStage("BuildLodge")));
            // Disabling tutorials after the first post shows the setting is read at each event.
            scene.Get<TutorialSettings>().DisableTutorial = true;
            scene.Get<EventBus>().Post(new TutorialStageStartedEvent(new TutorialStage("PlaceFarm")));

            Assert.Equal("BuildLodge", Assert.Single(Sent(scene, "TutorialStageStarted"))["TutorialStageId"]);
        }

        /// <summary>
        /// Default parameters leave NewGame false, so the scene takes the loaded-game path from the
        /// given or an empty save.
        /// </summary>
        private static GameScene LoadedSave(MemorySave save = null)
        {
            return new GameScene(typeof(GameIdentifier).Assembly, new GameSceneParameters(), save ?? new MemorySave());
        }

        /// <summary>
        /// Every new game here uses faction Lumberers on map Riverbend; a null mode becomes a
        /// NewGameMode with all values at their defaults.
        /// </summary>
        private static GameScene NewGame(NewGameMode newGameMode = null)
        {
            return new GameScene(typeof(GameIdentifier).Assembly, new GameSceneParameters
            {
                NewGame = true,
                NewGameConfiguration = new NewGameConfiguration
                {
                    FactionId = "Lumberers",
                    MapFileReference = new MapFileReference("Riverbend"),
                    NewGameMode = newGameMode ?? new NewGameMode()
                }
            }, null);
        }

        /// <summary>
        /// Follows the host's order, Load on every loadable singleton and then PostLoad, and leaves
        /// Update to the test.
        /// </summary>
        private static GameScene Loaded(GameScene scene)
        {
            scene.Load();
            scene.PostLoad();
            return scene;
        }

        private static UnlockableFactionSpec UnlockableFaction(string id)
        {
            UnlockableFactionSpec unlockableFaction = new UnlockableFactionSpec();
            ComponentSpec.Attach(unlockableFaction, new FactionSpec { Id = id });
            return unlockableFaction;
        }

        /// <summary>
        /// Returns the BlockObject, because Finish posts that; the BuildingSpec and PrefabSpec sit
        /// on the same entity.
        /// </summary>
        private static BlockObject Building(string prefabName, params BaseComponent[] components)
        {
            BlockObject blockObject = new BlockObject();
            BaseComponent.Attach([blockObject, new BuildingSpec(), new PrefabSpec { PrefabName = prefabName }, .. components]);
            return blockObject;
        }

        private static void Finish(GameScene scene, BlockObject blockObject)
        {
            scene.Get<EventBus>().Post(new EnteredFinishedStateEvent(blockObject));
        }

        /// <summary>
        /// The parameters of each sent event of that name, with the prefix taken off their keys.
        /// </summary>
        private static List<Dictionary<string, object>> Sent(GameScene scene, string eventId)
        {
            // Only events whose name is the prefix plus eventId are kept, in the order they were
            // sent.
            return scene.Get<AnalyticsManager>().SentEvents
                .Where(sentEvent => sentEvent.Name == Prefix + eventId)
                .Select(sentEvent => sentEvent.Parameters.ToDictionary(parameter => parameter.Key.Substring(Prefix.Length), parameter => parameter.Value))
                .ToList();
        }
    }
}
