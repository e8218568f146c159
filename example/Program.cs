/*
 * Builds two Game scenes from the assembly that holds GameIdentifier. The first is a new game, and
 * the second is loaded from the save the first one writes. Each scene creates every singleton that
 * the Game configurators bind, then calls Load and PostLoad on them. Events are posted through the
 * EventBus only after PostLoad. The first scene's screen settings and faction unlocks, and the
 * second scene's colony figures, are all set after construction but before Load. Those values are
 * in the shared services when the singletons load and when the loaded scene runs its one Update.
 */
using System.Reflection;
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
using Timberborn.GameAnalytics;
using Timberborn.GameCycleSystem;
using Timberborn.GameOver;
using Timberborn.GameSaveRuntimeSystem;
using Timberborn.GameSceneLoading;
using Timberborn.GameWonderCompletion;
using Timberborn.Goods;
using Timberborn.HazardousWeatherSystem;
using Timberborn.PathSystem;
using Timberborn.PrefabSystem;
using Timberborn.ResourceCountingSystem;
using Timberborn.SceneLoading;
using Timberborn.ScienceSystem;
using Timberborn.ScreenSystem;
using Timberborn.SingletonSystem;
using Timberborn.TutorialSystem;
using Timberborn.Wellbeing;
using Timberborn.WorldPersistence;

namespace Example
{
    /// <summary>
    /// Plays the host's part: a new game that raises every event the reporters listen to, then a
    /// second scene loaded from its save, whose first frame sends the colony snapshot.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The GameScene stub scans this assembly for configurators marked with the Game
            // context, so GameIdentifier serves here only to find the assembly.
            Assembly module = typeof(GameIdentifier).Assembly;
            // NewGameMode fields not set here, such as WaterConsumption or BadtideDuration, keep
            // their default of zero.
            GameSceneParameters newGame = new GameSceneParameters
            {
                NewGame = true,
                NewGameConfiguration = new NewGameConfiguration
                {
                    FactionId = "Lumberers",
                    MapFileReference = new MapFileReference("Riverbend"),
                    NewGameMode = new NewGameMode
                    {
                        StartingAdults = 6,
                        StartingChildren = 2,
                        AdultAgeProgress = new MinMax<float>(0.2f, 0.8f),
                        DroughtDuration = new MinMax<int>(2, 5),
                        FoodConsumption = 1.5f
                    }
                }
            };
            // With no save passed, the stub gives the scene an empty MemorySave to load from, and
            // constructing it already creates every bound singleton.
            GameScene scene = new GameScene(module, newGame, null);
            // ScreenSettings is a host singleton, so this Get returns the same instance the
            // scene's singletons receive, and it must be filled before Load.
            ScreenSettings screenSettings = scene.Get<ScreenSettings>();
            screenSettings.GraphicsQuality = 2;
            screenSettings.ScreenResolution = new ScreenResolution(1920, 1080);
            screenSettings.FullScreen = true;
            screenSettings.FrameRateLimit = 60;
            // Both factions are listed as unlockable, but only Lumberers is unlocked before Load,
            // so Diggers starts locked and is unlocked later during play.
            UnlockableFactionSpec lumberers = UnlockableFaction("Lumberers");
            UnlockableFactionSpec diggers = UnlockableFaction("Diggers");
            scene.Get<FactionSpecService>().UnlockableFactions.AddRange(new[] { lumberers, diggers });
            scene.Get<FactionUnlockingService>().Unlock(lumberers);
            // Load runs on every ILoadableSingleton in creation order before any PostLoad; the
            // tests show that buildings finished between the two are counted but not sent.
            scene.Load();
            scene.PostLoad();

            EventBus eventBus = scene.Get<EventBus>();
            for (int i = 0; i < 5; i++)
            {
                // Five Lodges from one prefab name: the tests show reports at the 1st and 5th
                // finished Lodge, since counts are kept per prefab name.
                eventBus.Post(new EnteredFinishedStateEvent(Building("Lodge").GetComponentFast<BlockObject>()));
            }
            eventBus.Post(new EnteredFinishedStateEvent(Building("Farmhouse").GetComponentFast<BlockObject>()));
            // The path's entity carries a PathSpec next to the BuildingSpec, BlockObject and
            // PrefabSpec that Building always adds.
            eventBus.Post(new EnteredFinishedStateEvent(Building("Path", new PathSpec()).GetComponentFast<BlockObject>()));
            // The tests show the reported duration is read from this service rather than the
            // event, so it is set before posting.
            scene.Get<HazardousWeatherService>().HazardousWeatherDuration = 4;
            eventBus.Post(new HazardousWeatherStartedEvent(new HazardousWeather("Drought")));
            eventBus.Post(new TutorialStageStartedEvent(new TutorialStage("BuildLodge")));
            eventBus.Post(new DevModeToggledEvent(true));
            // Diggers is unlocked in the service first so the service and the posted event agree.
            scene.Get<FactionUnlockingService>().Unlock(diggers);
            // GetSpec returns the FactionSpec attached to the unlockable spec by
            // UnlockableFaction.
            eventBus.Post(new FactionUnlockedEvent(diggers.GetSpec<FactionSpec>()));
            eventBus.Post(new GameSavedEvent(95.5f));
            eventBus.Post(new AnalyticsEventsLimitReachedEvent());
            eventBus.Post(new WonderCompletedEvent());
            eventBus.Post(new GameOverEvent());
            // Save writes every ISaveableSingleton of this scene into a fresh MemorySave; the
            // tests show the game id travels to the next scene this way.
            MemorySave save = scene.Save();

            // Default parameters leave NewGame false, so this scene takes the loaded-game path
            // with the first scene's save as its ISingletonLoader.
            GameScene loadedScene = new GameScene(module, new GameSceneParameters(), save);
            loadedScene.Get<BeaverPopulation>().NumberOfBeavers = 14;
            loadedScene.Get<BotPopulation>().NumberOfBots = 2;
            loadedScene.Get<GameCycleService>().Cycle = 3;
            loadedScene.Get<GameCycleService>().CycleDay = 7;
            loadedScene.Get<WellbeingService>().AverageGlobalWellbeing = 9.5f;
            loadedScene.Get<ScienceService>().SciencePoints = 250;
            // Goods of the Food group are summed: with the stocks below, Berries 25 plus Bread 10
            // gives the food count of 35 the tests expect.
            loadedScene.Get<GoodService>().GoodGroups["Food"] = new[] { "Berries", "Bread" };
            ResourceCountingService resourceCountingService = loadedScene.Get<ResourceCountingService>();
            foreach ((string goodId, int stock) in new[] { ("Log", 40), ("Plank", 12), ("Gear", 3), ("Water", 80), ("Berries", 25), ("Bread", 10) })
            {
                resourceCountingService.TotalStocks[goodId] = stock;
            }
            EntityComponentRegistry entityComponentRegistry = loadedScene.Get<EntityComponentRegistry>();
            entityComponentRegistry.Components.Add(Building("Lodge"));
            entityComponentRegistry.Components.Add(Building("Farmhouse"));
            entityComponentRegistry.Components.Add(Building("Path", new PathSpec()));
            loadedScene.Load();
            loadedScene.PostLoad();
            // This single Update is the loaded scene's first frame; in the tests a second Update
            // right after it sends nothing more.
            loadedScene.Update();
        }

        /// <summary>
        /// Attaching a FactionSpec lets GetSpec&lt;FactionSpec&gt; on the returned spec find the
        /// id, e.g. for the FactionUnlockedEvent above.
        /// </summary>
        private static UnlockableFactionSpec UnlockableFaction(string id)
        {
            UnlockableFactionSpec unlockableFaction = new UnlockableFactionSpec();
            ComponentSpec.Attach(unlockableFaction, new FactionSpec { Id = id });
            return unlockableFaction;
        }

        /// <summary>
        /// Returns the BuildingSpec of a new entity built from it, a BlockObject, a PrefabSpec and
        /// any extra components. GetComponentFast takes the first match, so an extra BuildingSpec
        /// or PrefabSpec listed last would never be found.
        /// </summary>
        private static BuildingSpec Building(string prefabName, params BaseComponent[] components)
        {
            BuildingSpec building = new BuildingSpec();
            BaseComponent.Attach([building, new BlockObject(), new PrefabSpec { PrefabName = prefabName }, .. components]);
            return building;
        }
    }
}
