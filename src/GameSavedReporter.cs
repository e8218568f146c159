/*
 * Sends a GameSaved analytics event with the save's elapsed time each time a GameSavedEvent is
 * published. It registers on the event bus and reuses one event object created in Load.
 */
using Timberborn.Analytics;
using Timberborn.GameSaveRuntimeSystem;
using Timberborn.SingletonSystem;

namespace Timberborn.GameAnalytics
{
    internal class GameSavedReporter : ILoadableSingleton
    {
        private static readonly string GameSavedEventKey = "GameSaved";

        private static readonly string ElapsedTimeKey = "ElapsedTime";
        
        private readonly EventBus _eventBus;

        private readonly AnalyticsManager _analyticsManager;

        private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;

        private GameAnalyticsEvent _event;

        public GameSavedReporter(
            EventBus eventBus,
            AnalyticsManager analyticsManager,
            GameAnalyticsEventFactory gameAnalyticsEventFactory)
        {
            _eventBus = eventBus;
            _analyticsManager = analyticsManager;
            _gameAnalyticsEventFactory = gameAnalyticsEventFactory;
        }

        public void Load()
        {
            _eventBus.Register(this);
            _event = _gameAnalyticsEventFactory.Create(GameSavedEventKey);
        }

        [OnEvent]
        public void OnGameSaved(GameSavedEvent gameSavedEvent)
        {
            // The value is taken as-is from the save event, with no conversion or rounding here,
            // and it goes out under Timberborn_ElapsedTime.
            _event.AddParameter(ElapsedTimeKey, gameSavedEvent.ElapsedTime);
            _analyticsManager.SendEvent(_event);
        }
    }
}
