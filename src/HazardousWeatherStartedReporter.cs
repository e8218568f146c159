/*
 * Sends an analytics event each time hazardous weather begins. Load registers this object on the
 * event bus and creates the single reused event. The handler marked OnEvent then adds the weather
 * type id and the current hazardous weather duration, and sends the event.
 */
using Timberborn.Analytics;
using Timberborn.HazardousWeatherSystem;
using Timberborn.SingletonSystem;

namespace Timberborn.GameAnalytics
{
  internal class HazardousWeatherStartedReporter : ILoadableSingleton
  {
    private static readonly string HazardousWeatherStartedEventKey = "HazardousWeatherStarted";
    private static readonly string HazardousWeatherTypeKey = "HazardousWeatherType";
    private static readonly string HazardousWeatherDurationKey = "HazardousWeatherDuration";
    private readonly EventBus _eventBus;
    private readonly AnalyticsManager _analyticsManager;
    private readonly HazardousWeatherService _hazardousWeatherService;
    private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;
    private GameAnalyticsEvent _event;

    public HazardousWeatherStartedReporter(
      EventBus eventBus,
      AnalyticsManager analyticsManager,
      HazardousWeatherService hazardousWeatherService,
      GameAnalyticsEventFactory gameAnalyticsEventFactory)
    {
      this._eventBus = eventBus;
      this._analyticsManager = analyticsManager;
      this._hazardousWeatherService = hazardousWeatherService;
      this._gameAnalyticsEventFactory = gameAnalyticsEventFactory;
    }

    public void Load()
    {
      // Registering here is what lets the event bus call the OnEvent handler below. Without it, no
      // weather event would ever be reported.
      this._eventBus.Register(this);
      this._event = this._gameAnalyticsEventFactory.Create(HazardousWeatherStartedReporter.HazardousWeatherStartedEventKey);
    }

    [OnEvent]
    public void OnHazardousWeatherStartedEvent(HazardousWeatherStartedEvent hazardousWeatherStartedEvent)
    {
      // The null-conditional covers both a missing weather object and a missing id. In either case
      // the method returns and nothing is sent.
      string id = hazardousWeatherStartedEvent.HazardousWeather?.Id;
      if (id == null)
        return;
      this._event.AddParameter(HazardousWeatherStartedReporter.HazardousWeatherTypeKey, id);
      // The duration is read from the weather service when the event arrives, not from the event
      // payload.
      this._event.AddParameter(HazardousWeatherStartedReporter.HazardousWeatherDurationKey, this._hazardousWeatherService.HazardousWeatherDuration);
      this._analyticsManager.SendEvent(this._event);
    }
  }
}
