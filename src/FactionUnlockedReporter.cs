/*
 * Reports each faction unlock published on the event bus as a FactionUnlocked analytics event that
 * carries the faction's id. One event object, created in Load, is reused for every unlock.
 */
using Timberborn.Analytics;
using Timberborn.FactionSystem;
using Timberborn.SingletonSystem;

namespace Timberborn.GameAnalytics
{
    internal class FactionUnlockedReporter : ILoadableSingleton
    {
        private static readonly string FactionUnlockedEventKey = "FactionUnlocked";

        private static readonly string FactionKey = "Faction";
        
        private readonly AnalyticsManager _analyticsManager;

        private readonly EventBus _eventBus;

        private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;

        private GameAnalyticsEvent _event;

        public FactionUnlockedReporter(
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
            // Registering lets the bus find the OnEvent method below, and without it no unlock is
            // reported.
            _eventBus.Register(this);
            _event = _gameAnalyticsEventFactory.Create(FactionUnlockedEventKey);
        }

        [OnEvent]
        public void FactionUnlocked(FactionUnlockedEvent factionUnlockedEvent)
        {
            // Only the faction's Id is sent. With the key prefix, the parameter goes out as
            // Timberborn_Faction next to Timberborn_GameId.
            _event.AddParameter(FactionKey, factionUnlockedEvent.Faction.Id);
            _analyticsManager.SendEvent(_event);
        }
    }
}
