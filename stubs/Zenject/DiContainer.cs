// Small working replacement for Zenject (dependency injection): the container. It holds the binding
// statements, resolves contract types through them, constructs objects by reflection (constructor
// injection, extra arguments matched by type) and fills [Inject]/[InjectOptional] fields, properties
// and methods, instantiates components and Resources prefabs with their MonoBehaviours injected before
// they wake, and resolves the NonLazy roots and the IInitializable bindings for a context.
// Rebind and InjectGameObject serve only the tests, and Inject is public only for them (the binders
// and the scene context of this library call it too).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        private readonly List<BindInfo> bindings = new List<BindInfo>();
        private readonly Dictionary<Type, List<BindInfo>> bindingsByContract = new Dictionary<Type, List<BindInfo>>();
        /// <summary>Types whose construction is in progress, for the messages of failed resolves.</summary>
        private readonly Stack<Type> building = new Stack<Type>();
        private GameObject contextGameObject;

        /// <summary>
        /// A container has no parent here, so a contract not bound in it cannot be resolved; in
        /// Zenject a subcontainer also looks in its parent containers.
        /// </summary>
        public DiContainer()
        {
            var self = AddBinding(new[] { typeof(DiContainer) }, typeof(DiContainer));
            self.Scope = ScopeTypes.Single;
            self.HasInstance = true;
            self.Instance = this;
        }

        /// <summary>The GameObject of the context that runs this container (FromNewComponentOnRoot adds to it).</summary>
        public GameObject ContextGameObject
        {
            get
            {
                if (contextGameObject == null)
                {
                    contextGameObject = new GameObject("Context");
                }
                return contextGameObject;
            }
            set { contextGameObject = value; }
        }

        #region Binding

        internal BindInfo AddBinding(IEnumerable<Type> contractTypes, Type concreteType)
        {
            var info = new BindInfo { ConcreteType = concreteType };
            info.ContractTypes.AddRange(contractTypes.Distinct());
            foreach (var contract in info.ContractTypes)
            {
                if (!bindingsByContract.TryGetValue(contract, out var list))
                {
                    list = new List<BindInfo>();
                    bindingsByContract.Add(contract, list);
                }
                list.Add(info);
            }
            bindings.Add(info);
            return info;
        }

        public ConcreteBinderGeneric<TContract> Bind<TContract>()
        {
            var info = AddBinding(new[] { typeof(TContract) }, typeof(TContract));
            var binder = new ConcreteBinderGeneric<TContract>(this, info);
            binder.FromNew();
            return binder;
        }

        /// <summary>Drops every binding of TContract (from statements that bind other contracts too, only that contract), then binds it anew.</summary>
        public ConcreteBinderGeneric<TContract> Rebind<TContract>()
        {
            if (bindingsByContract.TryGetValue(typeof(TContract), out var list))
            {
                bindingsByContract.Remove(typeof(TContract));
                foreach (var info in list)
                {
                    info.ContractTypes.Remove(typeof(TContract));
                    if (info.ContractTypes.Count == 0)
                    {
                        bindings.Remove(info);
                    }
                }
            }
            return Bind<TContract>();
        }

        /// <summary>Binds every interface of TConcrete to one binding of TConcrete.</summary>
        public FromBinder BindInterfacesTo<TConcrete>()
        {
            var info = AddBinding(typeof(TConcrete).GetInterfaces(), typeof(TConcrete));
            var binder = new FromBinder(this, info);
            binder.FromNew();
            return binder;
        }

        /// <summary>Binds every interface of TConcrete and TConcrete itself to one binding of TConcrete.</summary>
        public FromBinder BindInterfacesAndSelfTo<TConcrete>()
        {
            var info = AddBinding(typeof(TConcrete).GetInterfaces().Concat(new[] { typeof(TConcrete) }), typeof(TConcrete));
            var binder = new FromBinder(this, info);
            binder.FromNew();
            return binder;
        }

        public FactoryFromBinder<TContract> BindFactory<TContract, TFactory>() where TFactory : PlaceholderFactory<TContract>
        {
            return new FactoryFromBinder<TContract>(this, AddFactoryBinding(typeof(TFactory), typeof(TFactory)));
        }

        public FactoryFromBinder<TParam1, TContract> BindFactory<TParam1, TContract, TFactory>() where TFactory : PlaceholderFactory<TParam1, TContract>
        {
            return new FactoryFromBinder<TParam1, TContract>(this, AddFactoryBinding(typeof(TFactory), typeof(TFactory)));
        }

        public FactoryFromBinder<TParam1, TParam2, TContract> BindFactory<TParam1, TParam2, TContract, TFactory>() where TFactory : PlaceholderFactory<TParam1, TParam2, TContract>
        {
            return new FactoryFromBinder<TParam1, TParam2, TContract>(this, AddFactoryBinding(typeof(TFactory), typeof(TFactory)));
        }

        public FactoryFromBinder<TParam1, TParam2, TParam3, TContract> BindFactory<TParam1, TParam2, TParam3, TContract, TFactory>() where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TContract>
        {
            return new FactoryFromBinder<TParam1, TParam2, TParam3, TContract>(this, AddFactoryBinding(typeof(TFactory), typeof(TFactory)));
        }

        /// <summary>Binds IFactory&lt;TContract&gt; to a plain placeholder factory.</summary>
        public FactoryFromBinder<TContract> BindIFactory<TContract>()
        {
            return new FactoryFromBinder<TContract>(this, AddFactoryBinding(typeof(IFactory<TContract>), typeof(PlaceholderFactory<TContract>)));
        }

        /// <summary>The factory itself is one cached instance that hands its Create calls to the binding's provider.</summary>
        private BindInfo AddFactoryBinding(Type contractType, Type factoryType)
        {
            var info = AddBinding(new[] { contractType }, factoryType);
            info.Scope = ScopeTypes.Single;
            info.Create = (bindInfo, beforeInject) => InstantiateInternal(bindInfo.ConcreteType, null, created => {
                ((PlaceholderFactoryBase)created).Provider = bindInfo.FactoryProvider;
                beforeInject(created);
            });
            return info;
        }

        #endregion

        #region Resolving

        private bool HasBinding(Type contractType)
        {
            return bindingsByContract.ContainsKey(contractType);
        }

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract));
        }

        public object Resolve(Type contractType)
        {
            if (!bindingsByContract.TryGetValue(contractType, out var list))
            {
                throw new ZenjectException("Unable to resolve '" + contractType + "'" + BuildingMessage() + ": nothing is bound to it");
            }
            if (list.Count > 1)
            {
                throw new ZenjectException("Found multiple matches when only one was expected for type '" + contractType + "'" + BuildingMessage());
            }
            return GetInstance(list[0]);
        }

        /// <summary>One instance from every binding of the contract, in binding order.</summary>
        private List<TContract> ResolveAll<TContract>()
        {
            var result = new List<TContract>();
            if (bindingsByContract.TryGetValue(typeof(TContract), out var list))
            {
                foreach (var info in list)
                {
                    result.Add((TContract)GetInstance(info));
                }
            }
            return result;
        }

        private object GetInstance(BindInfo info)
        {
            if (info.Scope == ScopeTypes.Single && info.HasInstance)
            {
                return info.Instance;
            }
            if (info.Scope == ScopeTypes.Single && info.Creating)
            {
                throw new ZenjectException("Circular dependency while creating '" + info.ConcreteType + "'" + BuildingMessage());
            }
            info.Creating = true;
            try
            {
                var instance = info.Create(info, created => {
                    if (info.Scope == ScopeTypes.Single)
                    {
                        info.Instance = created;
                        info.HasInstance = true;
                    }
                });
                if (info.Scope == ScopeTypes.Single)
                {
                    info.Instance = instance;
                    info.HasInstance = true;
                }
                return instance;
            }
            catch
            {
                info.Instance = null;
                info.HasInstance = false;
                throw;
            }
            finally
            {
                info.Creating = false;
            }
        }

        /// <summary>The values of the binding statements marked NonLazy, in binding order.</summary>
        public List<object> ResolveRoots()
        {
            var roots = new List<object>();
            foreach (var info in bindings.ToList())
            {
                if (info.NonLazy)
                {
                    roots.Add(GetInstance(info));
                }
            }
            return roots;
        }

        /// <summary>Resolves every IInitializable binding and calls Initialize once on each instance, in binding order.</summary>
        public List<IInitializable> InitializeAll()
        {
            var done = new List<IInitializable>();
            // Only binding order decides the order of Initialize calls here; Zenject also sorts
            // initializables by the priorities set with BindExecutionOrder.
            foreach (var initializable in ResolveAll<IInitializable>())
            {
                if (initializable == null || done.Contains(initializable))
                {
                    continue;
                }
                done.Add(initializable);
                initializable.Initialize();
            }
            return done;
        }

        private string BuildingMessage()
        {
            return building.Count == 0 ? "" : " while building object with type '" + building.Peek() + "'";
        }

        #endregion

        #region Instantiating

        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T), null);
        }

        /// <summary>Constructs T; the extra arguments go to the constructor parameters or injected members of their type.</summary>
        public T Instantiate<T>(IEnumerable<object> extraArgs)
        {
            return (T)Instantiate(typeof(T), extraArgs);
        }

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            return InstantiateInternal(concreteType, ToTypeValuePairs(extraArgs), null);
        }

        public T InstantiateComponent<T>(GameObject gameObject, IEnumerable<object> extraArgs = null) where T : Component
        {
            return (T)InstantiateComponentInternal(typeof(T), gameObject, ToTypeValuePairs(extraArgs), null);
        }

        public T InstantiateComponentOnNewGameObject<T>(IEnumerable<object> extraArgs = null) where T : Component
        {
            return (T)InstantiateComponentOnNewGameObjectInternal(typeof(T), ToTypeValuePairs(extraArgs), null);
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            var gameObject = CreateInactiveCopy(PrefabGameObject(prefab, null), parentTransform, out var shouldActivate);
            InjectGameObject(gameObject);
            if (shouldActivate)
            {
                gameObject.SetActive(true);
            }
            return gameObject;
        }

        public GameObject InstantiatePrefabResource(string resourcePath)
        {
            return InstantiatePrefabResource(resourcePath, null);
        }

        public GameObject InstantiatePrefabResource(string resourcePath, Transform parentTransform)
        {
            return InstantiatePrefab(LoadPrefab(resourcePath), parentTransform);
        }

        public T InstantiatePrefabResourceForComponent<T>(string resourcePath, IEnumerable<object> extraArgs = null)
        {
            return (T)InstantiatePrefabResourceForComponentInternal(typeof(T), resourcePath, ToTypeValuePairs(extraArgs), null);
        }

        internal object InstantiateInternal(Type concreteType, List<TypeValuePair> extraArgs, Action<object> beforeInject)
        {
            if (typeof(Component).IsAssignableFrom(concreteType))
            {
                throw new ZenjectException("Cannot construct component type '" + concreteType + "' with new; it must be added to a GameObject" + BuildingMessage());
            }
            if (concreteType.IsAbstract || concreteType.IsInterface)
            {
                throw new ZenjectException("Cannot instantiate abstract type or interface '" + concreteType + "'" + BuildingMessage());
            }
            var args = new ArgumentList(extraArgs);
            building.Push(concreteType);
            try
            {
                var constructor = ChooseConstructor(concreteType);
                object instance;
                if (constructor == null)
                {
                    // structs without a declared constructor
                    instance = Activator.CreateInstance(concreteType);
                }
                else
                {
                    var parameters = constructor.GetParameters();
                    var values = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        var p = parameters[i];
                        bool optional = p.HasDefaultValue || p.IsDefined(typeof(InjectOptionalAttribute), false)
                            || (p.GetCustomAttribute<InjectAttribute>()?.Optional ?? false);
                        if (!TryGetValue(p.ParameterType, optional, args, out values[i]))
                        {
                            values[i] = p.HasDefaultValue ? p.DefaultValue : null;
                        }
                    }
                    try
                    {
                        instance = constructor.Invoke(values);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        // The constructor's own exception is rethrown as it is, with its stack
                        // trace kept; Zenject instead throws a ZenjectException with that
                        // exception as its inner exception.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                }
                beforeInject?.Invoke(instance);
                InjectMembers(instance, args);
                args.CheckAllUsed(concreteType);
                return instance;
            }
            finally
            {
                building.Pop();
            }
        }

        internal object InstantiateComponentInternal(Type componentType, GameObject gameObject, List<TypeValuePair> extraArgs, Action<object> beforeInject)
        {
            var component = gameObject.AddComponent(componentType);
            beforeInject?.Invoke(component);
            InjectWithArgs(component, componentType, extraArgs);
            return component;
        }

        /// <summary>The new GameObject stays inactive until the component is injected, so Awake sees its injected members.</summary>
        internal object InstantiateComponentOnNewGameObjectInternal(Type componentType, List<TypeValuePair> extraArgs, Action<object> beforeInject)
        {
            var gameObject = new GameObject(componentType.Name);
            gameObject.SetActive(false);
            var component = InstantiateComponentInternal(componentType, gameObject, extraArgs, beforeInject);
            gameObject.SetActive(true);
            return component;
        }

        internal object InstantiatePrefabResourceForComponentInternal(Type componentType, string resourcePath, List<TypeValuePair> extraArgs, Action<object> beforeInject)
        {
            return InstantiatePrefabForComponentInternal(componentType, LoadPrefab(resourcePath), resourcePath, extraArgs, beforeInject);
        }

        private object InstantiatePrefabForComponentInternal(Type componentType, GameObject prefab, string resourcePath, List<TypeValuePair> extraArgs, Action<object> beforeInject)
        {
            var gameObject = CreateInactiveCopy(prefab, null, out var shouldActivate);
            var component = gameObject.GetComponentsInChildren<Component>(true).FirstOrDefault(componentType.IsInstanceOfType);
            if (component == null)
            {
                throw new ZenjectException("Could not find component with type '" + componentType + "' in prefab" + (resourcePath == null ? " '" + prefab.name + "'" : " at resource path '" + resourcePath + "'"));
            }
            beforeInject?.Invoke(component);
            InjectWithArgs(component, componentType, extraArgs);
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!ReferenceEquals(behaviour, component))
                {
                    Inject(behaviour);
                }
            }
            if (shouldActivate)
            {
                gameObject.SetActive(true);
            }
            return component;
        }

        private GameObject LoadPrefab(string resourcePath)
        {
            var prefab = Resources.Load<GameObject>(resourcePath);
            if (prefab == null)
            {
                throw new ZenjectException("Could not find prefab at resource location '" + resourcePath + "'" + BuildingMessage());
            }
            return prefab;
        }

        private static GameObject PrefabGameObject(Object prefab, string resourcePath)
        {
            if (prefab is GameObject gameObject)
            {
                return gameObject;
            }
            if (prefab is Component component)
            {
                return component.gameObject;
            }
            throw new ZenjectException("Expected a prefab GameObject but found " + (prefab == null ? "null" : prefab.GetType().ToString()));
        }

        /// <summary>
        /// Copies the prefab with the copy inactive, so that its behaviours wake only after injection;
        /// shouldActivate tells whether the prefab itself was active.
        /// </summary>
        private static GameObject CreateInactiveCopy(GameObject prefab, Transform parentTransform, out bool shouldActivate)
        {
            shouldActivate = prefab.activeSelf;
            if (shouldActivate)
            {
                prefab.SetActive(false);
            }
            try
            {
                return parentTransform == null ? Object.Instantiate(prefab) : Object.Instantiate(prefab, parentTransform);
            }
            finally
            {
                if (shouldActivate)
                {
                    prefab.SetActive(true);
                }
            }
        }

        #endregion

        #region Injecting

        public void Inject(object injectable)
        {
            InjectWithArgs(injectable, injectable.GetType(), null);
        }

        /// <summary>Injects the members of one object built as builtType; every extra argument must be taken.</summary>
        private void InjectWithArgs(object injectable, Type builtType, List<TypeValuePair> extraArgs)
        {
            var args = new ArgumentList(extraArgs);
            building.Push(builtType);
            try
            {
                InjectMembers(injectable, args);
            }
            finally
            {
                building.Pop();
            }
            args.CheckAllUsed(builtType);
        }

        /// <summary>Injects every MonoBehaviour on the GameObject and its children, inactive ones included.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Inject(behaviour);
            }
        }

        private static ConstructorInfo ChooseConstructor(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            if (constructors.Length == 0)
            {
                constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);
            }
            if (constructors.Length == 0)
            {
                return null;
            }
            var marked = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false));
            if (marked != null)
            {
                return marked;
            }
            return constructors.OrderBy(c => c.GetParameters().Length).First();
        }

        /// <summary>Fields and properties first, then methods; base classes before derived ones.</summary>
        private void InjectMembers(object instance, ArgumentList args)
        {
            var hierarchy = new List<Type>();
            for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                hierarchy.Insert(0, t);
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var injectedProperties = new HashSet<string>();
            foreach (var type in hierarchy)
            {
                foreach (var field in type.GetFields(flags))
                {
                    if (IsInjectable(field, out var optional) && TryGetValue(field.FieldType, optional, args, out var value))
                    {
                        field.SetValue(instance, value);
                    }
                }
                foreach (var property in type.GetProperties(flags))
                {
                    if (IsInjectable(property, out var optional) && injectedProperties.Add(property.Name))
                    {
                        var setter = property.GetSetMethod(true);
                        if (setter == null)
                        {
                            throw new ZenjectException("Injected property '" + property.Name + "' of '" + type + "' has no setter");
                        }
                        if (TryGetValue(property.PropertyType, optional, args, out var value))
                        {
                            setter.Invoke(instance, new[] { value });
                        }
                    }
                }
            }
            foreach (var type in hierarchy)
            {
                foreach (var method in type.GetMethods(flags))
                {
                    if (!IsInjectable(method, out var methodOptional))
                    {
                        continue;
                    }
                    var parameters = method.GetParameters();
                    var values = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        var p = parameters[i];
                        bool optional = methodOptional || p.HasDefaultValue || p.IsDefined(typeof(InjectOptionalAttribute), false);
                        if (!TryGetValue(p.ParameterType, optional, args, out values[i]))
                        {
                            values[i] = p.HasDefaultValue ? p.DefaultValue : null;
                        }
                    }
                    try
                    {
                        method.Invoke(instance, values);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                }
            }
        }

        private static bool IsInjectable(MemberInfo member, out bool optional)
        {
            // Only Optional is read from [Inject]; Zenject also matches the attribute's Id against
            // binding identifiers, which these bindings do not keep.
            var inject = member.GetCustomAttribute<InjectAttribute>(false);
            if (inject != null)
            {
                optional = inject.Optional;
                return true;
            }
            optional = true;
            return member.IsDefined(typeof(InjectOptionalAttribute), false);
        }

        /// <summary>An unused extra argument of the type first, else the binding; false when optional and unbound.</summary>
        private bool TryGetValue(Type type, bool optional, ArgumentList args, out object value)
        {
            if (args.TryTake(type, out value))
            {
                return true;
            }
            // A List<T> member is filled only by a binding of List<T> itself; Zenject gives such a
            // member every instance bound to T.
            if (HasBinding(type))
            {
                value = Resolve(type);
                return true;
            }
            if (optional)
            {
                value = null;
                return false;
            }
            throw new ZenjectException("Unable to resolve '" + type + "'" + BuildingMessage() + ": nothing is bound to it");
        }

        private static List<TypeValuePair> ToTypeValuePairs(IEnumerable<object> extraArgs)
        {
            if (extraArgs == null)
            {
                return null;
            }
            var result = new List<TypeValuePair>();
            foreach (var arg in extraArgs)
            {
                if (arg == null)
                {
                    throw new ZenjectException("Cannot include null values in the extra arguments: their type cannot be deduced from a null value");
                }
                result.Add(new TypeValuePair(arg.GetType(), arg));
            }
            return result;
        }

        /// <summary>Extra arguments; each is taken once, by the first injectable whose type it fits.</summary>
        private class ArgumentList
        {
            private readonly List<TypeValuePair> args;
            private readonly bool[] used;

            public ArgumentList(List<TypeValuePair> args)
            {
                this.args = args ?? new List<TypeValuePair>();
                used = new bool[this.args.Count];
            }

            public bool TryTake(Type type, out object value)
            {
                for (int i = 0; i < args.Count; i++)
                {
                    if (!used[i] && type.IsAssignableFrom(args[i].Type))
                    {
                        used[i] = true;
                        value = args[i].Value;
                        return true;
                    }
                }
                value = null;
                return false;
            }

            public void CheckAllUsed(Type builtType)
            {
                for (int i = 0; i < args.Count; i++)
                {
                    if (!used[i])
                    {
                        throw new ZenjectException("Passed unnecessary argument of type '" + args[i].Type + "' when building '" + builtType + "'");
                    }
                }
            }
        }

        #endregion
    }
}
