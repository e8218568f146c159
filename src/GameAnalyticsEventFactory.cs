/*
 * Builds game analytics events stamped with the current game id and initialized, so the id is
 * already a parameter when the event is returned.
 */
namespace Timberborn.GameAnalytics
{
    internal class GameAnalyticsEventFactory
    {
        private readonly GameIdentifier _gameIdentifier;

        public GameAnalyticsEventFactory(GameIdentifier gameIdentifier)
        {
            _gameIdentifier = gameIdentifier;
        }

        public GameAnalyticsEvent Create(string eventId)
        {
            // The id is copied as a string at creation, so later changes to GameIdentifier.Id do
            // not reach this event.
            GameAnalyticsEvent gameAnalyticsEvent = new GameAnalyticsEvent(_gameIdentifier.Id.ToString(), eventId);
            gameAnalyticsEvent.Initialize();
            return gameAnalyticsEvent;
        }
    }
}
