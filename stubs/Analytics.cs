// Stand-in for the game's analytics service: a sent event is kept in a list and written to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using Timberborn.Modding;

namespace Timberborn.Analytics
{
    public class AnalyticsEvent
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public AnalyticsEvent(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IReadOnlyDictionary<string, object> Parameters => _parameters;

        protected void Add(string key, object value)
        {
            _parameters[key] = value;
        }

        protected virtual void PostReset()
        {
        }
    }

    public class AnalyticsManager
    {
        public List<(string Name, Dictionary<string, object> Parameters)> SentEvents { get; } =
            new List<(string Name, Dictionary<string, object> Parameters)>();

        public void SendEvent(AnalyticsEvent analyticsEvent)
        {
            if (!ModdedState.IsModded)
            {
                SendEventIgnoringModsCheck(analyticsEvent);
            }
        }

        public void SendEventIgnoringModsCheck(AnalyticsEvent analyticsEvent)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>(analyticsEvent.Parameters);
            SentEvents.Add((analyticsEvent.Name, parameters));
            Console.WriteLine(analyticsEvent.Name + " " + string.Join(", ", parameters.Select(parameter => parameter.Key + "=" + parameter.Value)));
        }
    }

    public record AnalyticsEventsLimitReachedEvent;
}
