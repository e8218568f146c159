// Stand-in for the game's save system: keys, loaders and savers over one in-memory save.
using System;
using System.Collections.Generic;
using Timberborn.Persistence;

namespace Timberborn.Common
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BackwardCompatibleAttribute : Attribute
    {
        public BackwardCompatibleAttribute(int year, int month, int day)
        {
        }
    }
}

namespace Timberborn.Persistence
{
    public record SingletonKey(string Name);

    public record PropertyKey<T>(string Name);

    public interface IObjectLoader
    {
        bool Has<T>(PropertyKey<T> key);

        T Get<T>(PropertyKey<T> key);
    }

    public class ObjectSave : IObjectLoader
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public bool Has<T>(PropertyKey<T> key)
        {
            return _properties.ContainsKey(key.Name);
        }

        public T Get<T>(PropertyKey<T> key)
        {
            return (T) _properties[key.Name];
        }

        public void Set<T>(PropertyKey<T> key, T value)
        {
            _properties[key.Name] = value;
        }
    }
}

namespace Timberborn.WorldPersistence
{
    public interface ISingletonLoader
    {
        bool TryGetSingleton(SingletonKey key, out IObjectLoader objectLoader);
    }

    public interface ISingletonSaver
    {
        ObjectSave GetSingleton(SingletonKey key);
    }

    public interface ISaveableSingleton
    {
        void Save(ISingletonSaver singletonSaver);
    }

    public class MemorySave : ISingletonLoader, ISingletonSaver
    {
        private readonly Dictionary<SingletonKey, ObjectSave> _singletons = new Dictionary<SingletonKey, ObjectSave>();

        public bool TryGetSingleton(SingletonKey key, out IObjectLoader objectLoader)
        {
            bool found = _singletons.TryGetValue(key, out ObjectSave objectSave);
            objectLoader = objectSave;
            return found;
        }

        public ObjectSave GetSingleton(SingletonKey key)
        {
            _singletons.TryAdd(key, new ObjectSave());
            return _singletons[key];
        }
    }
}
