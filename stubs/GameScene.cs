// Stand-in for the game's scene loading: the Game scene's parameters, and the host's order of calls for that scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bindito.Core;
using Microsoft.Extensions.DependencyInjection;
using Timberborn.Analytics;
using Timberborn.Beavers;
using Timberborn.Bots;
using Timberborn.EntitySystem;
using Timberborn.FactionSystem;
using Timberborn.GameCycleSystem;
using Timberborn.GameSceneLoading;
using Timberborn.Goods;
using Timberborn.HazardousWeatherSystem;
using Timberborn.ResourceCountingSystem;
using Timberborn.ScienceSystem;
using Timberborn.ScreenSystem;
using Timberborn.SingletonSystem;
using Timberborn.TutorialSettingsSystem;
using Timberborn.Wellbeing;
using Timberborn.WorldPersistence;

namespace Timberborn.GameSceneLoading
{
    public record struct MinMax<T>(T Min, T Max);

    public record struct MapFileReference(string Name);

    public class NewGameMode
    {
        public int StartingAdults { get; set; }

        public MinMax<float> AdultAgeProgress { get; set; }

        public int StartingChildren { get; set; }

        public MinMax<float> ChildAgeProgress { get; set; }

        public float FoodConsumption { get; set; }

        public float WaterConsumption { get; set; }

        public int StartingFood { get; set; }

        public int StartingWater { get; set; }

        public MinMax<int> TemperateWeatherDuration { get; set; }

        public MinMax<int> DroughtDuration { get; set; }

        public float DroughtDurationHandicapMultiplier { get; set; }

        public int DroughtDurationHandicapCycles { get; set; }

        public int CyclesBeforeRandomizingBadtide { get; set; }

        public float ChanceForBadtide { get; set; }

        public MinMax<int> BadtideDuration { get; set; }

        public float BadtideDurationHandicapMultiplier { get; set; }

        public int BadtideDurationHandicapCycles { get; set; }

        public float InjuryChance { get; set; }

        public float DemolishableRecoveryRate { get; set; }
    }

    public class NewGameConfiguration
    {
        public string FactionId { get; set; }

        public MapFileReference MapFileReference { get; set; }

        public NewGameMode NewGameMode { get; set; }
    }

    public class GameSceneParameters
    {
        public bool NewGame { get; set; }

        public NewGameConfiguration NewGameConfiguration { get; set; }
    }
}

namespace Timberborn.SceneLoading
{
    public class SceneLoader
    {
        private readonly object _sceneParameters;

        public SceneLoader(object sceneParameters)
        {
            _sceneParameters = sceneParameters;
        }

        public T GetSceneParameters<T>()
        {
            return (T) _sceneParameters;
        }
    }

    public class GameScene
    {
        private static readonly string GameContext = "Game";

        private static readonly Type[] HostServices =
        {
            typeof(EventBus), typeof(AnalyticsManager), typeof(BeaverPopulation), typeof(BotPopulation),
            typeof(GameCycleService), typeof(WellbeingService), typeof(ScienceService), typeof(GoodService),
            typeof(ResourceCountingService), typeof(EntityComponentRegistry), typeof(FactionSpecService),
            typeof(FactionUnlockingService), typeof(HazardousWeatherService), typeof(TutorialSettings),
            typeof(ScreenSettings)
        };

        private readonly List<object> _singletons = new List<object>();

        private readonly ServiceProvider _services;

        /// <summary>
        /// Runs the module's Game configurators and creates every singleton they bind; a new game
        /// has no save to load from.
        /// </summary>
        public GameScene(Assembly module, GameSceneParameters sceneParameters, MemorySave save)
        {
            ServiceCollection services = new ServiceCollection();
            foreach (Type type in module.GetTypes().Where(type => type.GetCustomAttribute<ContextAttribute>()?.Name == GameContext))
            {
                ((Configurator) Activator.CreateInstance(type)).Configure(services, _singletons);
            }
            List<Type> boundTypes = services.Select(service => service.ServiceType).ToList();
            foreach (Type type in HostServices)
            {
                services.AddSingleton(type);
            }
            services.AddSingleton<IGoodService>(provider => provider.GetRequiredService<GoodService>());
            services.AddSingleton(new SceneLoader(sceneParameters));
            services.AddSingleton<ISingletonLoader>(save ?? new MemorySave());
            _services = services.BuildServiceProvider();
            foreach (Type type in boundTypes)
            {
                _services.GetRequiredService(type);
            }
        }

        public T Get<T>()
        {
            return _services.GetRequiredService<T>();
        }

        public void Load()
        {
            foreach (ILoadableSingleton singleton in _singletons.OfType<ILoadableSingleton>())
            {
                singleton.Load();
            }
        }

        public void PostLoad()
        {
            foreach (IPostLoadableSingleton singleton in _singletons.OfType<IPostLoadableSingleton>())
            {
                singleton.PostLoad();
            }
        }

        public void Update()
        {
            foreach (IUpdatableSingleton singleton in _singletons.OfType<IUpdatableSingleton>())
            {
                singleton.UpdateSingleton();
            }
        }

        public MemorySave Save()
        {
            MemorySave save = new MemorySave();
            foreach (ISaveableSingleton singleton in _singletons.OfType<ISaveableSingleton>())
            {
                singleton.Save(save);
            }
            return save;
        }
    }
}
