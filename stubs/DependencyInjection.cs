// Stand-in for the game's DI library: configurators bind singletons, which Microsoft.Extensions.DependencyInjection builds.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Bindito.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContextAttribute : Attribute
    {
        public ContextAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class Configurator
    {
        private IServiceCollection _services;

        private ICollection<object> _singletons;

        /// <summary>
        /// Adds this configurator's bindings to services; each singleton joins singletons when the
        /// container creates it, so they stand in creation order, dependencies first.
        /// </summary>
        public void Configure(IServiceCollection services, ICollection<object> singletons)
        {
            _services = services;
            _singletons = singletons;
            Configure();
        }

        protected abstract void Configure();

        protected Binder<T> Bind<T>() where T : class
        {
            return new Binder<T>(this);
        }

        internal void BindSingleton<T>() where T : class
        {
            _services.AddSingleton(provider =>
            {
                T singleton = ActivatorUtilities.CreateInstance<T>(provider);
                _singletons.Add(singleton);
                return singleton;
            });
        }
    }

    public class Binder<T> where T : class
    {
        private readonly Configurator _configurator;

        public Binder(Configurator configurator)
        {
            _configurator = configurator;
        }

        public void AsSingleton()
        {
            _configurator.BindSingleton<T>();
        }
    }
}
