// Stand-in for the game's singleton lifecycle interfaces and its event bus.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Timberborn.SingletonSystem
{
    public interface ILoadableSingleton
    {
        void Load();
    }

    public interface IPostLoadableSingleton
    {
        void PostLoad();
    }

    public interface IUpdatableSingleton
    {
        void UpdateSingleton();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class OnEventAttribute : Attribute
    {
    }

    public class EventBus
    {
        private readonly List<(object Listener, MethodInfo Handler)> _handlers = new List<(object Listener, MethodInfo Handler)>();

        public void Register(object listener)
        {
            foreach (MethodInfo method in listener.GetType().GetMethods())
            {
                if (method.IsDefined(typeof(OnEventAttribute)))
                {
                    _handlers.Add((listener, method));
                }
            }
        }

        public void Post(object gameEvent)
        {
            foreach ((object listener, MethodInfo handler) in _handlers)
            {
                if (handler.GetParameters()[0].ParameterType.IsInstanceOfType(gameEvent))
                {
                    handler.Invoke(listener, BindingFlags.DoNotWrapExceptions, null, new[] { gameEvent }, null);
                }
            }
        }
    }
}
