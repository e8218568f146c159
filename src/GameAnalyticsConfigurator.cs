/*
 * Binds the analytics reporters, the game identifier and the event factory as singletons in the
 * Game context. Each gets a single instance there, which can be injected into the others.
 */
using Bindito.Core;

namespace Timberborn.GameAnalytics
{
    [Context("Game")]
    internal class GameAnalyticsConfigurator : Configurator
    {
        protected override void Configure()
        {
            Bind<HazardousWeatherStartedReporter>().AsSingleton();
            Bind<BuildingBuiltReporter>().AsSingleton();
            Bind<GameFinishedReporter>().AsSingleton();
            Bind<GameSnapshotReporter>().AsSingleton();
            Bind<NewGameStartedReporter>().AsSingleton();
            Bind<TutorialStageStartedReporter>().AsSingleton();
            // The factory takes this identifier in its constructor, and every reporter here takes
            // the factory.
            Bind<GameIdentifier>().AsSingleton();
            Bind<GameAnalyticsEventFactory>().AsSingleton();
            Bind<GameSavedReporter>().AsSingleton();
            Bind<DevModeToggledReporter>().AsSingleton();
            Bind<EventLimitReachedReporter>().AsSingleton();
            Bind<GraphicSettingsReporter>().AsSingleton();
            Bind<FactionUnlockedReporter>().AsSingleton();
        }
    }
}
