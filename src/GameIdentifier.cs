/*
 * Keeps a per-game Guid that is written into saves and restored on load. This gives analytics a
 * stable id across sessions of the same game.
 */
using System;
using Timberborn.Common;
using Timberborn.Persistence;
using Timberborn.SingletonSystem;
using Timberborn.WorldPersistence;

namespace Timberborn.GameAnalytics 
{
    public class GameIdentifier : ISaveableSingleton, ILoadableSingleton 
    {
        private static readonly SingletonKey GameIdentifierKey = new SingletonKey("GameIdentifier");

        private static readonly PropertyKey<Guid> IdKey = new PropertyKey<Guid>("Id");
        
        private readonly ISingletonLoader _singletonLoader;

        public Guid Id { get; private set; }

        public GameIdentifier(ISingletonLoader singletonLoader) 
        {
            _singletonLoader = singletonLoader;
        }

        public void Save(ISingletonSaver singletonSaver) 
        {
            singletonSaver.GetSingleton(GameIdentifierKey).Set(IdKey, Id);
        }

        [BackwardCompatible(2024, 4, 22)]
        public void Load() 
        {
            // A save without this singleton, or one whose entry lacks Id, gets a fresh Guid. Save
            // then stores that Guid, so later loads of that save reuse it.
            if (_singletonLoader.TryGetSingleton(GameIdentifierKey, out IObjectLoader gameIdentifierLoader)) 
            {
                Id = gameIdentifierLoader.Has(IdKey) ? gameIdentifierLoader.Get(IdKey) : Guid.NewGuid();
            } else 
            {
                Id = Guid.NewGuid();
            }
        }
    }
}
