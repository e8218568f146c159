/*
 * Reports the player's graphics settings once, when a new game scene loads. Load checks the scene
 * parameters and returns early for a loaded save, so nothing is sent then. For a new game it
 * creates the event, fills it from the injected screen settings, and sends it through the
 * analytics manager's SendEventIgnoringModsCheck.
 */
using Timberborn.Analytics;
using Timberborn.GameSceneLoading;
using Timberborn.SceneLoading;
using Timberborn.SingletonSystem;
using Timberborn.ScreenSystem;

namespace Timberborn.GameAnalytics
{
  internal class GraphicSettingsReporter : ILoadableSingleton
  {
    private static readonly string GraphicSettingsKey = "GraphicSettings";
    private static readonly string GraphicsQualityKey = "GraphicsQuality";
    private static readonly string ResolutionWidthKey = "ResolutionWidth";
    private static readonly string ResolutionHeightKey = "ResolutionHeight";
    private static readonly string FullScreenKey = "FullScreen";
    private static readonly string ResolutionScaleKey = "ResolutionScale";
    private static readonly string AntiAliasingKey = "AntiAliasing";
    private static readonly string VSyncCountKey = "VSyncCount";
    private static readonly string FrameRateLimitKey = "FrameRateLimit";
    private readonly AnalyticsManager _analyticsManager;
    private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;
    private readonly ScreenSettings _screenSettings;
    private readonly SceneLoader _sceneLoader;
    /// <summary>
    /// Assigned only when a new game loads. On other loads it stays null, and SendEvent is never
    /// reached.
    /// </summary>
    private GameAnalyticsEvent _event;

    public GraphicSettingsReporter(
      AnalyticsManager analyticsManager,
      GameAnalyticsEventFactory gameAnalyticsEventFactory,
      ScreenSettings screenSettings,
      SceneLoader sceneLoader)
    {
      this._analyticsManager = analyticsManager;
      this._gameAnalyticsEventFactory = gameAnalyticsEventFactory;
      this._screenSettings = screenSettings;
      this._sceneLoader = sceneLoader;
    }

    public void Load()
    {
      if (!this._sceneLoader.GetSceneParameters<GameSceneParameters>().NewGame)
        return;
      this._event = this._gameAnalyticsEventFactory.Create(GraphicSettingsReporter.GraphicSettingsKey);
      this.SendEvent();
    }

    private void SendEvent()
    {
      this._event.AddParameter(GraphicSettingsReporter.GraphicsQualityKey, this._screenSettings.GraphicsQuality);
      // The width and height of the current screen resolution go into two separate parameters.
      this._event.AddParameter(GraphicSettingsReporter.ResolutionWidthKey, this._screenSettings.ScreenResolution.Width);
      this._event.AddParameter(GraphicSettingsReporter.ResolutionHeightKey, this._screenSettings.ScreenResolution.Height);
      this._event.AddParameter(GraphicSettingsReporter.FullScreenKey, this._screenSettings.FullScreen);
      this._event.AddParameter(GraphicSettingsReporter.ResolutionScaleKey, this._screenSettings.ResolutionScale);
      this._event.AddParameter(GraphicSettingsReporter.AntiAliasingKey, this._screenSettings.AntiAliasing);
      this._event.AddParameter(GraphicSettingsReporter.VSyncCountKey, this._screenSettings.VSyncCount);
      // When no limit is set, the frame rate limit key is left out of the event entirely rather
      // than sent with a placeholder value.
      int? frameRateLimit = this._screenSettings.FrameRateLimit;
      if (frameRateLimit.HasValue)
        this._event.AddParameter(GraphicSettingsReporter.FrameRateLimitKey, frameRateLimit.Value);
      // Unlike the snapshot, weather and tutorial reports, this one uses
      // SendEventIgnoringModsCheck, as the new-game report does.
      this._analyticsManager.SendEventIgnoringModsCheck(this._event);
    }
  }
}
