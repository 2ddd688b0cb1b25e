// Small working replacement for Zenject (dependency injection): the From step of a binding statement, the
// ways an instance of the concrete type is made. Without one, FromNew is used.
using System;
using UnityEngine;

namespace Zenject
{
    public class FromBinder : ScopeBinder
    {
        internal FromBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        /// <summary>Constructs the concrete type and injects it.</summary>
        public ScopeBinder FromNew()
        {
            Info.Create = (info, beforeInject) => Container.InstantiateInternal(info.ConcreteType, null, beforeInject);
            return this;
        }

        /// <summary>Adds the concrete component to a new GameObject named after its type.</summary>
        public ScopeBinder FromNewComponentOnNewGameObject()
        {
            Info.Create = (info, beforeInject) => Container.InstantiateComponentOnNewGameObjectInternal(info.ConcreteType, null, beforeInject);
            return this;
        }

        /// <summary>Adds the concrete component to the context's own GameObject.</summary>
        public ScopeBinder FromNewComponentOnRoot()
        {
            Info.Create = (info, beforeInject) => Container.InstantiateComponentInternal(info.ConcreteType, Container.ContextGameObject, null, beforeInject);
            return this;
        }

        /// <summary>Instantiates the prefab at the Resources path and answers the concrete component found in it.</summary>
        public ScopeBinder FromComponentInNewPrefabResource(string resourcePath)
        {
            Info.Create = (info, beforeInject) => Container.InstantiatePrefabResourceForComponentInternal(info.ConcreteType, resourcePath, null, beforeInject);
            return this;
        }

        /// <summary>Answers the ScriptableObject at the Resources path, injected.</summary>
        public ScopeBinder FromScriptableObjectResource(string resourcePath)
        {
            Info.Create = (info, beforeInject) => {
                var asset = Resources.Load<ScriptableObject>(resourcePath);
                if (asset == null)
                {
                    throw new ZenjectException("Could not find ScriptableObject resource at path '" + resourcePath + "' (needed for " + info.ConcreteType + ")");
                }
                if (!info.ConcreteType.IsInstanceOfType(asset))
                {
                    throw new ZenjectException("Resource at path '" + resourcePath + "' is a " + asset.GetType() + ", not a " + info.ConcreteType);
                }
                beforeInject(asset);
                Container.Inject(asset);
                return asset;
            };
            return this;
        }

        /// <summary>Resolves TObj and answers what the getter takes from it (not injected).</summary>
        public ScopeBinder FromResolveGetter<TObj, TResult>(Func<TObj, TResult> method)
        {
            Info.Create = (info, beforeInject) => method(Container.Resolve<TObj>());
            return this;
        }
    }
}
