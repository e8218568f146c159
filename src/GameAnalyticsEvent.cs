/*
 * Wraps the base analytics event so that the event name and each parameter key gain a Timberborn_
 * prefix. The game id is added as a parameter whenever PostReset runs, including through
 * Initialize.
 */
using Timberborn.Analytics;

namespace Timberborn.GameAnalytics
{
    internal class GameAnalyticsEvent : AnalyticsEvent
    {
        private static readonly string GameIdentifierKey = "GameId";

        private static readonly string ParameterPrefix = "Timberborn_";

        private static readonly string EventPrefix = "Timberborn_";

        private readonly string _gameId;

        public GameAnalyticsEvent(string gameId, string eventId) : base(EventPrefix + eventId)
        {
            _gameId = gameId;
        }

        public void Initialize()
        {
            PostReset();
        }

        public void AddParameter(string key, string value) => AddInternal(key, value);
        
        public void AddParameter(string key, int value) => AddInternal(key, value);
        
        public void AddParameter(string key, bool value) => AddInternal(key, value);
        
        public void AddParameter(string key, float value) => AddInternal(key, value);

        /// <summary>
        /// All the typed overloads go through this method, so the prefix is applied in one place;
        /// for example, the key Cycle is stored as Timberborn_Cycle.
        /// </summary>
        private void AddInternal(string key, object value)
        {
            Add(ParameterPrefix + key, value);
        }

        protected override void PostReset()
        {
            AddInternal(GameIdentifierKey, _gameId);
        }
    }
}
