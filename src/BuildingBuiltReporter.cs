/*
 * Counts finished buildings per prefab name and sends a BuildingBuilt analytics event when a
 * prefab's count reaches 1, 5, 10 or 40. It listens on the event bus for blocks entering the
 * finished state and ignores any block without a building spec. One event object is created in
 * Load and reused for every send. Reporting stays off from Load until PostLoad, so a block
 * finishing in that window still raises its prefab's count but sends nothing.
 */
using System.Collections.Generic;
using Timberborn.Analytics;
using Timberborn.Beavers;
using Timberborn.Bots;
using Timberborn.BlockSystem;
using Timberborn.Buildings;
using Timberborn.Common;
using Timberborn.EntitySystem;
using Timberborn.Goods;
using Timberborn.PrefabSystem;
using Timberborn.ResourceCountingSystem;
using Timberborn.ScienceSystem;
using Timberborn.Wellbeing;
using Timberborn.GameCycleSystem;
using Timberborn.SingletonSystem;

namespace Timberborn.GameAnalytics
{
    internal class BuildingBuiltReporter : ILoadableSingleton, IPostLoadableSingleton
    {
        private static readonly string BuildingBuiltEventKey = "BuildingBuilt";

        private static readonly string BuildingIdKey = "BuildingId";

        private static readonly string BuildingCountKey = "BuildingCount";

        private static readonly string CycleKey = "Cycle";

        /// <summary>
        /// These are the counts at which an event goes out; any other count is tallied silently.
        /// For example, a prefab's fifth building sends an event and its sixth does not.
        /// </summary>
        private static readonly HashSet<int> Thresholds = new HashSet<int>
        {
            1,
            5,
            10,
            40
        };
        
        private readonly EventBus _eventBus;

        private readonly AnalyticsManager _analyticsManager;

        private readonly GameAnalyticsEventFactory _gameAnalyticsEventFactory;

        private readonly GameCycleService _gameCycleService;

        private GameAnalyticsEvent _event;

        /// <summary>
        /// Holds the running total of finished buildings per prefab name, kept in memory by this
        /// class only.
        /// </summary>
        private readonly Dictionary<string, int> _builtBuildings = new Dictionary<string, int>();

        private bool _reportingEnabled;

        public BuildingBuiltReporter(
            EventBus eventBus,
            AnalyticsManager analyticsManager,
            GameAnalyticsEventFactory gameAnalyticsEventFactory,
            GameCycleService gameCycleService) 
        {
            _eventBus = eventBus;
            _analyticsManager = analyticsManager;
            _gameAnalyticsEventFactory = gameAnalyticsEventFactory;
            _gameCycleService = gameCycleService;
        }

        public void Load() 
        {
            _eventBus.Register(this);
            _event = _gameAnalyticsEventFactory.Create(BuildingBuiltEventKey);
            _reportingEnabled = false;
        }

        public void PostLoad() 
        {
            _reportingEnabled = true;
        }

        [OnEvent]
        public void OnEnteredFinishedState(EnteredFinishedStateEvent enteredFinishedStateEvent)
        {
            BlockObject blockObject = enteredFinishedStateEvent.BlockObject;
            
            if (blockObject.GetComponentFast<BuildingSpec>()) 
            {
                string prefabName = blockObject.GetComponentFast<PrefabSpec>().PrefabName;
                // TryAdd starts an unseen prefab at zero, so the pre-increment below yields 1 for
                // its first building. For a prefab already at 4, it yields 5, which is a
                // threshold.
                _builtBuildings.TryAdd(prefabName, 0);
                int buildingCount = ++_builtBuildings[prefabName];

                // The count is stored before this check, so buildings finished while reporting is
                // off still move the total toward later thresholds.
                if (!ShouldSendEvent(buildingCount))
                {
                    return;
                }
                
                _event.AddParameter(BuildingIdKey, prefabName);
                _event.AddParameter(BuildingCountKey, buildingCount);
                _event.AddParameter(CycleKey, _gameCycleService.Cycle);
                
                _analyticsManager.SendEvent(_event);
            }
        }
        
        private bool ShouldSendEvent(int amount) 
        {
            return _reportingEnabled && Thresholds.Contains(amount);
        }
    }
}
