// Stand-in for the game engine's objects and the game's entity components and registry.
using System;
using System.Collections.Generic;
using System.Linq;
using Timberborn.BaseComponentSystem;
using Timberborn.Goods;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// This stub treats any non-null object as true, unlike Unity, where a destroyed object
        /// also converts to false.
        /// </summary>
        public static implicit operator bool(Object exists)
        {
            return exists is not null;
        }
    }
}

namespace Timberborn.BaseComponentSystem
{
    public class BaseComponent : UnityEngine.Object
    {
        private BaseComponent[] _entity = Array.Empty<BaseComponent>();

        /// <summary>
        /// Puts the components on one entity, where each finds the others through GetComponentFast.
        /// </summary>
        public static void Attach(params BaseComponent[] entity)
        {
            foreach (BaseComponent component in entity)
            {
                component._entity = entity;
            }
        }

        public T GetComponentFast<T>() where T : BaseComponent
        {
            return _entity.OfType<T>().FirstOrDefault();
        }
    }
}

namespace Timberborn.BlockSystem
{
    public class BlockObject : BaseComponent
    {
    }

    public record EnteredFinishedStateEvent(BlockObject BlockObject);
}

namespace Timberborn.Buildings
{
    public class BuildingSpec : BaseComponent
    {
        public List<GoodAmount> BuildingCost { get; } = new List<GoodAmount>();
    }
}

namespace Timberborn.PrefabSystem
{
    public class PrefabSpec : BaseComponent
    {
        public string PrefabName { get; set; }
    }
}

namespace Timberborn.PathSystem
{
    public class PathSpec : BaseComponent
    {
    }
}

namespace Timberborn.EntitySystem
{
    public class EntityComponentRegistry
    {
        public List<BaseComponent> Components { get; } = new List<BaseComponent>();

        public IEnumerable<T> GetEnabled<T>() where T : BaseComponent
        {
            return Components.OfType<T>();
        }
    }
}
