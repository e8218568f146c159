/*
 * Sends a GameFinished analytics event when the game ends, either by completing a wonder or by a
 * game over. A PlayerWon flag tells the two outcomes apart. Both handlers share one event object,
 * created in Load after registering on the event bus.
 */
using Timberborn.Analytics;
using Timberborn.GameOver;
using Timberborn.GameWonderCompletion;
using Timberborn.SingletonSystem;

namespace Timberborn.GameAnalytics
{
    internal class GameFinishedReporter : ILoadableSingleton
    {
        private static readonly string GameFinishedEventKey = "GameFinished";

        private static readonly string PlayerWonKey = "PlayerWon";
        
        private readonly AnalyticsManager _analyticsManager;

        private readonly EventBus _eventBus;

        private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;

        private GameAnalyticsEvent _event;

        public GameFinishedReporter(
            AnalyticsManager analyticsManager,
            EventBus eventBus,
            GameAnalyticsEventFactory gameAnalyticsEventFactory)
        {
            _analyticsManager = analyticsManager;
            _eventBus = eventBus;
            _gameAnalyticsEventFactory = gameAnalyticsEventFactory;
        }

        public void Load()
        {
            _eventBus.Register(this);
            _event = _gameAnalyticsEventFactory.Create(GameFinishedEventKey);
        }

        [OnEvent]
        public void OnWonderCompleted(WonderCompletedEvent wonderCompletedEvent) 
        {
            // Wonder completion counts as a win, so PlayerWon is true here and false in the
            // game-over handler below.
            _event.AddParameter(PlayerWonKey, true);
            _analyticsManager.SendEvent(_event);
        }
        
        [OnEvent]
        public void OnGameOverEvent(GameOverEvent gameOverEvent) 
        {
            // Both outcomes use the same key, so this flag alone distinguishes a loss from a win
            // in the data.
            _event.AddParameter(PlayerWonKey, false);
            _analyticsManager.SendEvent(_event);
        }
    }
}
