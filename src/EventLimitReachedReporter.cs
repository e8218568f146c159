/*
 * Forwards the analytics system's events-limit-reached notice as an analytics event of its own.
 * The event carries no parameters beyond the game id that the factory attaches.
 */
using Timberborn.Analytics;
using Timberborn.SingletonSystem;

namespace Timberborn.GameAnalytics
{
    internal class EventLimitReachedReporter : ILoadableSingleton
    {
        private static readonly string EventsLimitReachedKey = "EventsLimitReached";
        
        private readonly EventBus _eventBus;

        private readonly AnalyticsManager _analyticsManager;

        private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;

        private GameAnalyticsEvent _event;

        public EventLimitReachedReporter(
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
            // The event class prefixes this name, so the event goes out as
            // Timberborn_EventsLimitReached.
            _event = _gameAnalyticsEventFactory.Create(EventsLimitReachedKey);
        }

        [OnEvent]
        public void OnAnalyticsEventsLimitReached(AnalyticsEventsLimitReachedEvent analyticsEventsLimitReachedEvent)
        {
            // The incoming event's contents are not read, and every notice sends the same event
            // object built in Load.
            _analyticsManager.SendEvent(_event);
        }
    }
}
