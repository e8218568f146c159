/*
 * Reports each tutorial stage as it starts. Load registers this object on the event bus and
 * creates one reused event. The handler marked OnEvent adds the stage id and sends the event,
 * unless the tutorial settings have the tutorial disabled.
 */
using Timberborn.Analytics;
using Timberborn.SingletonSystem;
using Timberborn.TutorialSettingsSystem;
using Timberborn.TutorialSystem;

namespace Timberborn.GameAnalytics
{
  internal class TutorialStageStartedReporter : ILoadableSingleton
  {
    private static readonly string TutorialStageStartedEventKey = "TutorialStageStarted";
    private static readonly string TutorialStageIdKey = "TutorialStageId";
    private readonly EventBus _eventBus;
    private readonly AnalyticsManager _analyticsManager;
    private readonly TutorialSettings _tutorialSettings;
    private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;
    private GameAnalyticsEvent _event;

    public TutorialStageStartedReporter(
      EventBus eventBus,
      AnalyticsManager analyticsManager,
      TutorialSettings tutorialSettings,
      GameAnalyticsEventFactory gameAnalyticsEventFactory)
    {
      this._eventBus = eventBus;
      this._analyticsManager = analyticsManager;
      this._tutorialSettings = tutorialSettings;
      this._gameAnalyticsEventFactory = gameAnalyticsEventFactory;
    }

    public void Load()
    {
      // Registering here is what lets the event bus call the OnEvent handler below. Without it, no
      // stage would be reported.
      this._eventBus.Register(this);
      this._event = this._gameAnalyticsEventFactory.Create(TutorialStageStartedReporter.TutorialStageStartedEventKey);
    }

    [OnEvent]
    public void OnTutorialStageStarted(TutorialStageStartedEvent tutorialStageStartedEvent)
    {
      // The setting is read on every event rather than once at load, so its current value decides
      // each send.
      if (this._tutorialSettings.DisableTutorial)
        return;
      // The stage id is the only parameter added before sending.
      this._event.AddParameter(TutorialStageStartedReporter.TutorialStageIdKey, tutorialStageStartedEvent.TutorialStage.Id);
      this._analyticsManager.SendEvent(this._event);
    }
  }
}
