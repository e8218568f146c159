/*
 * Sends a DevModeToggled analytics event whenever dev mode is switched on. It registers on the
 * event bus and reuses one event object that is created in Load.
 */
using Timberborn.Analytics;
using Timberborn.Debugging;
using Timberborn.SingletonSystem;

namespace Timberborn.GameAnalytics
{
    internal class DevModeToggledReporter : ILoadableSingleton
    {
        private static readonly string DevModeToggledKey = "DevModeToggled";

        private static readonly string DevModeStateKey = "DevModeState";
        
        private readonly EventBus _eventBus;

        private readonly AnalyticsManager _analyticsManager;

        private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;

        private GameAnalyticsEvent _event;

        public DevModeToggledReporter(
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
            // The event is created once here and reused for each toggle, and the factory has
            // already added the game id to it.
            _event = _gameAnalyticsEventFactory.Create(DevModeToggledKey);
        }

        [OnEvent]
        public void OnDevModeToggled(DevModeToggledEvent devModeToggledEvent)
        {
            // Turning dev mode off sends nothing, so the state parameter below is only ever true.
            if (devModeToggledEvent.Enabled)
            {
                _event.AddParameter(DevModeStateKey, devModeToggledEvent.Enabled);
                _analyticsManager.SendEvent(_event);
            }
        }
    }
}
