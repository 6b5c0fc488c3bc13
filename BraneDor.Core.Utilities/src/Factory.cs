/*
 * Builds instances of TInstance from per-type static state, using either a stored delegate set by
 * Initialize or Instance, or an instantiator compiled from an implementor type's constructor.
 * Create calls EnsureInitialized, which on first use picks a source in this order: a registered
 * implementor type, TInstance itself, an optional service locator found by reflection, then a
 * DefaultImplementationAttribute. Constructor arguments are produced by the Factory of each
 * parameter type, and one FactoryImplementorInstantiationContext is shared down the call, so each
 * type is built at most once per top-level Create and cycles are detected. Each registration call
 * first clears all state through ResetInternal and returns a FactoryExtension for chaining.
 * Singleton caches one Create result behind double-checked locking.
 */
#pragma warning disable 420 // A reference to a volatile field will not be treated as volatile
using System;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;



namespace BraneDor.Core.Utilities {
	/// <summary>
	/// Provides a generic factory with default and custom capabilities.
	/// 
	/// Default capabilities:
	/// * singleton access (<see cref="Singleton"/>)
	/// * instance creation for parameterized interface/abstract class when possible (<see cref="Create"/>)
	/// 
	/// Custom capabilities can be defined through:
	/// * custom instantiation through <see cref="Initialize"/> and <see cref="Reset"/>
	/// 
	/// Type contract:
	/// * the instance type is either an interface, or a non-abstract class
	/// * the instance type has one of: 1) a factory method, 2) a default implementor, 3) a default public constructor
	/// 
	/// Allocation through the factory is thread-safe.
	/// 
	/// </summary>
	/// <typeparam name="TInstance">The generic type.</typeparam>
	public static class Factory<TInstance> where TInstance : class {

		//default singleton access and thread locking
		private static readonly object _singletonLock = new Object();
		/// <summary>
		/// Guards lazy compilation in EnsureInitialized; Singleton holds _singletonLock and then
		/// calls Create, which can take this lock inside it.
		/// </summary>
		private static readonly object _initLock = new Object();

		//custom instantiating method and singleton
		private static Func<TInstance> _getInstance;
		/// <summary>
		/// Compiled by ImplementorMethodBuilder and used only while _getInstance is null.
		/// </summary>
		private static Func<FactoryImplementorInstantiationContext, TInstance> _instantiate;
		private static TInstance _singleton;

		/// <summary>
		/// Set after a service-locator attempt that registered nothing; it stops repeated attempts
		/// and makes IsRegistered report false.
		/// </summary>
		private static bool _selfInitialized;//self init call tracking
		/// <summary>
		/// Chosen by Implementor or by TryReady, and compiled into _instantiate on the first
		/// Create.
		/// </summary>
		private static Type _implementorType;
		/// <summary>
		/// Computed once from TInstance's interfaces; ResetInternal leaves it alone because it
		/// depends only on the type.
		/// </summary>
		private static bool? _isSingletonRestricted;


		//get an instance
		public static TInstance Create() {
			// A null context makes the private overload start a fresh context for this top-level
			// call.
			return Create(null);
		}

		/// <summary>
		/// Compiled instantiators reach this private overload by reflection (non-public static
		/// Create taking the context), so its signature must stay as is. A delegate receives no
		/// context, so objects it builds are not cached or checked for cycles.
		/// </summary>
		static TInstance Create(FactoryImplementorInstantiationContext context) {
			EnsureInitialized();
			var instance =
				_getInstance != null
				? _getInstance()
				: _instantiate(context ?? new FactoryImplementorInstantiationContext());

			// A custom delegate returning null is reported here rather than handed back to the
			// caller.
			if (instance == null)
				throw new ApplicationException(string.Format("No '{0}' instance returned", typeof(TInstance)));

			return instance;
		}


		public static FactoryExtension Initialize(Func<TInstance> getInstance) {
			return Initialize(getInstance, null);
		}

		private static FactoryExtension Initialize(Func<TInstance> getInstance, FactoryExtension extension) {
			if (getInstance == null)
				throw new ArgumentNullException("getInstance");
			// Instance also stores its lambda in _getInstance, so Initialize throws after Instance
			// too until a reset clears it.
			if (_getInstance != null)
				throw new InvalidOperationException(string.Format("The {0} factory method can be initialized only once", typeof(TInstance)));

			// Reset must come before the assignment, or ResetInternal would clear the delegate
			// just stored.
			extension = ResetInternal(extension);

			_getInstance = getInstance;
			return extension;
		}


		/// <summary>
		/// Sets a singleton instance, that will be returned when ever <see cref="Create"/> is called.
		/// </summary>
		/// <exception cref="ArgumentException"></exception>
		public static FactoryExtension Instance(TInstance instance) {
			return Instance(instance, null);
		}

		private static FactoryExtension Instance(TInstance instance, FactoryExtension extension) {
			if (instance == null)
				throw new ArgumentNullException("instance");

			CheckSingletonRestricted();

			var restricted = typeof(IFactoryRestrictSingleton);
			var instanceType = instance.GetType();
			// The runtime type is checked as well, so a subclass that implements
			// IFactoryRestrictSingleton is refused even when TInstance does not.
			if (instanceType.GetInterfaces().Any(type => type == restricted))
				throw new ArgumentException(string.Format("Provided instance of {0} restricts its usage in a singleton way for {1}", instanceType, typeof(TInstance)));

			extension = ResetInternal(extension);

			// The closure returns the same object on every Create.
			_getInstance = () => instance;
			return extension;
		}


		/// <summary>
		/// Supports working with plain instances (e.g. for dynamic/reflection invoke) with runtime type checking for set singleton instance.
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public static FactoryExtension Instance(object instance) {
			return Instance(instance, null);
		}

		private static FactoryExtension Instance(object instance, FactoryExtension extension) {
			if (instance == null)
				throw new ArgumentNullException("instance");

			// An object of an unrelated type yields null here and is reported as
			// ArgumentException.
			var tinstance = instance as TInstance;
			if (tinstance == null)
				throw new ArgumentException(string.Format("{0} is not a {1}", instance.GetType(), typeof(TInstance)));

			return Instance(tinstance, extension);
		}


		/// <summary>
		/// Sets an instance type, that will be returned when ever <see cref="Create"/> is called.
		/// </summary>
		/// <exception cref="ArgumentException"></exception>
		public static FactoryExtension Implementor<TImplementor>() where TImplementor: class, TInstance {
			return Implementor<TImplementor>(null);
		}

		private static FactoryExtension Implementor<TImplementor>(FactoryExtension extension) where TImplementor : class, TInstance {
			// The generic constraint already guarantees assignability, so only the type's shape is
			// checked.
			if (!IsValidImplementor(typeof(TImplementor)))
				throw new ArgumentException(string.Format("{0} is invalid implementor. Only not abstract and not generic definitions allowed.", typeof(TImplementor)));

			extension = ResetInternal(extension);

			_implementorType = typeof(TImplementor);
			return extension;
		}


		/// <summary>
		/// Sets an instance type given at runtime, that will be returned when ever <see cref="Create"/> is called.
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public static FactoryExtension Implementor(Type implementorType) {
			return Implementor(implementorType, null);
		}

		private static FactoryExtension Implementor(Type implementorType, FactoryExtension extension) {
			if (implementorType == null)
				throw new ArgumentNullException("implementorType");

			// A Type given at runtime has no compile-time constraint, so assignability is checked
			// explicitly.
			if (!typeof(TInstance).IsAssignableFrom(implementorType))
				throw new ArgumentException(string.Format("{0} cannot be used as an implementation of {1}", implementorType.AssemblyQualifiedName, typeof(TInstance)));

			if (!IsValidImplementor(implementorType))
				throw new ArgumentException(string.Format("{0} is invalid implementor. Only not abstract and not generic definitions allowed.", implementorType));

			extension = ResetInternal(extension);

			_implementorType = implementorType;
			return extension;
		}


		/// <summary>
		/// The factory is reset on initialization with Initialize, Instance or Implementor calls
		/// </summary>
		[Obsolete("The factory is reset on initialization with Initialize, Instance or Implementor calls")]
		public static FactoryExtension Reset(FactoryExtension extension = null) {
			return ResetInternal(extension);
		}

		/// <summary>
		/// _instantiate is cleared too, so an Implementor call replaces an instantiator compiled
		/// earlier.
		/// </summary>
		private static FactoryExtension ResetInternal(FactoryExtension extension = null) {
			_getInstance = null;
			_instantiate = null;
			_singleton = default(TInstance);
			_implementorType = null;
			// Clearing this lets the next EnsureInitialized try the service locator again.
			_selfInitialized = false;

			// A passed-in extension is returned unchanged, so chained calls keep working on the
			// same object.
			return extension ?? CreateExtension();
		}

		static void EnsureInitialized() {
			// Fast path without the lock once either source exists.
			if (_getInstance != null || _instantiate != null)
				return;

			Type type = typeof(TInstance);
			lock (_initLock) {
				//double locking
				if (_getInstance != null || _instantiate != null)
					return;

				//implmentor
				var implementorType = _implementorType;
				// An explicitly registered implementor that cannot be built is an error; no
				// fallback is tried.
				if (implementorType != null) {
					var builder = new ImplementorMethodBuilder(implementorType);
					// On success CreateMethod has already stored _instantiate as a side effect.
					if (builder.CreateMethod())
						return;
					throw new ApplicationException(string.Format("Could not create an instantiator of {0} for Factory of {1}", implementorType, typeof(TInstance)));
				}

				if (IsValidImplementor(type) &&
					new ImplementorMethodBuilder(type).CreateMethod())
					return;

				//delegate to service locator v2
				if (TryInitWithBusinessServiceLocator())
					return;

				// A sealed class cannot have another implementation, so the attribute is only
				// consulted for interfaces and unsealed classes.
				if (type.IsInterface || !type.IsSealed) {
					//default implementation
					var def = typeof(TInstance).GetCustomAttributes(typeof(DefaultImplementationAttribute), true)
						.Cast<DefaultImplementationAttribute>()
						.FirstOrDefault();
					// If the attributed type has no usable constructor, control falls out of the
					// lock to the throw below.
					if (def != null && new ImplementorMethodBuilder(def.ImplementationType).CreateMethod())
						return;
				}
			}

			throw new InvalidOperationException(string.Format("The {0} factory method was not initialized", type));
		}

		private static bool IsValidImplementor(Type type) {
			// For example, an interface, an abstract class or List<> as an open definition are
			// rejected, while List<int> is accepted.
			return type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition;
		}

		/// <summary>
		/// Compiles a delegate that builds the implementor through one chosen constructor,
		/// resolving each argument through the parameter type's Factory and the shared context.
		/// </summary>
		class ImplementorMethodBuilder {
			readonly Type _implementorTypeToBuild;

			public ImplementorMethodBuilder(Type implementorType) {
				_implementorTypeToBuild = implementorType;
			}

			public bool HasDefaultConstructor {
				get { return _implementorTypeToBuild.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, Type.EmptyTypes, null) != null; }
			}

			/// <summary>
			/// A constructor qualifies when every parameter type's factory reports ready through
			/// TryReady, which may register that type as its own implementor; a parameterless
			/// constructor always qualifies. Example: with constructors () and (ILogger) and
			/// ILogger registered, both qualify and the method throws; exactly one must remain.
			/// </summary>
			public bool CreateMethod() {
				var ctors = (
					from constr in _implementorTypeToBuild.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance)
					let prms = constr.GetParameters()
					where prms.All(prm =>
						GetFactoryExtension(GetFactoryType(prm.ParameterType))
						.TryReady())
					select constr).ToArray();
				if (ctors.Length == 0)
					return false;
				if (ctors.Length > 1)
					throw new FactoryImplementorException(
						string.Format("More than one appropriate constructors of {1} encountered for {0} factory:\n{2}",
						typeof(TInstance), _implementorTypeToBuild, ctors.Join(";\n")));

				var ctor = ctors[0];
				var context = Expression.Parameter(typeof(FactoryImplementorInstantiationContext), "context");

				var instance = Expression.Variable(_implementorTypeToBuild, "instance");

				// The key is non-null only for IFactoryContextCacheable implementors; including
				// the assembly-qualified name makes it distinct per type, and the instance is then
				// also stored in IContextItems.
				var contextKey = Expression.Constant(
					_implementorTypeToBuild.GetInterfaces().Contains(typeof(IFactoryContextCacheable))
					? "Factory_ContextCached_Instance_" + _implementorTypeToBuild.AssemblyQualifiedName
					: null, typeof(string));

				// First step of the delegate: look up an instance already built in this context or
				// stored under the key.
				var constrInstanceExists = Expression.Assign(instance,
						Expression.Call(context, FactoryImplementorInstantiationContext._getInstanceMethod.MakeGenericMethod(_implementorTypeToBuild), contextKey)
					);

				//parse our constructors arguments expressions
				var args =
					(from p in ctor.GetParameters()
					 select
						Expression.Call(
							GetFactoryType(p.ParameterType)
							.GetMethod("Create", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(FactoryImplementorInstantiationContext) }, null)
							, context)
					).ToArray();

				// AddInstance records the new object before it is returned, so later arguments of
				// the same type in this Create reuse it.
				var constrInstanceCreate = Expression.Assign(instance,
						Expression.Call(context, FactoryImplementorInstantiationContext._addInstance.MakeGenericMethod(_implementorTypeToBuild), Expression.New(ctor, args), contextKey));

				// Despite its name this is true when the lookup found nothing, so construction
				// happens only on a miss.
				var isNotNull = Expression.IsTrue(Expression.Equal(instance, Expression.Constant(default(TInstance), _implementorTypeToBuild)));

				// Push runs before the constructor and Pop sits in a finally, so the chain unwinds
				// even when a constructor throws; argument Creates run in between, so a type met
				// again inside its own construction raises a circular reference.
				var assignTryBlock = Expression.Block(new[] { instance }, new Expression[] {
							//push currently instantiated type
							Expression.Call(context, FactoryImplementorInstantiationContext._pushMethod.MakeGenericMethod(_implementorTypeToBuild)),
							Expression.TryFinally(
								Expression.Assign(instance, Expression.Block(new[] { instance }, new Expression[] {
									//new instance creation call
									constrInstanceCreate,
									instance
								})),
								//pop currently instantiated type
								Expression.Call(context, FactoryImplementorInstantiationContext._popMethod)
							),
							instance
						});

				var assignBlock = Expression.IfThen(isNotNull, Expression.Assign(instance, assignTryBlock));

				// The delegate's value is either the cached instance or the newly built one.
				var funcBlock = Expression.Block(new[] { instance }, new Expression[] { constrInstanceExists, assignBlock, instance });

				var lambda = Expression.Lambda<Func<FactoryImplementorInstantiationContext, TInstance>>(funcBlock, "__FactoryInstantiate_" + _implementorTypeToBuild.Name, new[] { context });

				// This sets _instantiate of the enclosing Factory<TInstance>, which is what
				// EnsureInitialized checks on return.
				_instantiate = lambda.Compile();

				return true;
			}

			Type GetFactoryType(Type instanceType) {
				return typeof(Factory<>).MakeGenericType(instanceType);
			}

			IFactoryExtension GetFactoryExtension(Type factoryType) {
				// CreateExtension is private, so it is reached by reflection; the returned
				// extension answers TryReady for that other factory's state.
				return (IFactoryExtension)factoryType.GetMethod("CreateExtension", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { });
			}
		}

		//self-init through non-obligatory service locator
		static bool TryInitWithBusinessServiceLocator() {
			if (_selfInitialized)
				return false;

			// With throwOnError false this yields null when the assembly is absent, so the locator
			// is optional.
			var locatorType = Type.GetType("BraneDor.Core.Service.ServiceLocator, BraneDor.Core.Service, Version=1.0.0.0, Culture=neutral, PublicKeyToken=c2f7951699bac92f", false);
			if (locatorType != null) {
				try {
					// Exceptions from the locator are swallowed; success is judged only by whether
					// it set _getInstance.
					var init = MethodResolver.GetMethod(locatorType, "Initialize", typeof(void));
					init.Invoke(null, null);
				} catch (Exception) {
				}
			}

			// Stays true when nothing was registered, so later calls skip the locator and
			// IsRegistered reports false.
			_selfInitialized = true;
			if (_getInstance == null)
				return false;

			// Registration succeeded, so the flag is cleared to let IsRegistered see the new
			// delegate.
			_selfInitialized = false;
			return true;
		}


		static void CheckSingletonRestricted() {
			if (!_isSingletonRestricted.HasValue) {
				var restricted = typeof(IFactoryRestrictSingleton);
				_isSingletonRestricted = typeof(TInstance).GetInterfaces().Any(type => type == restricted);
			}
			if (_isSingletonRestricted.Value)
				throw new InvalidOperationException(string.Format("{0} restricts its usage in a singleton way", typeof(TInstance)));
		}


		static FactoryExtension CreateExtension() {
			return new FactoryExtension();
		}


		/// <summary>
		/// Gets a singleton like access through double-checking.
		/// More +- http://msdn.microsoft.com/en-us/magazine/cc163467.aspx#S5 
		/// Thread-safe.
		/// </summary>
		public static TInstance Singleton {
			get {
				CheckSingletonRestricted();

				// Reading the field once lets an already-created singleton return without taking
				// the lock.
				var instance = _singleton;
				if (instance == null) {
					lock (_singletonLock) {
						// Second check under the lock: of two threads that both saw null, only the
						// first calls Create.
						if (_singleton == null) {
							_singleton = Create();
						}
					}
				}

				return _singleton;
			}
		}


		/// <summary>
		/// Returned by every registration call for chaining, and used through IFactoryExtension to
		/// ask whether a factory can supply a constructor argument.
		/// </summary>
		public sealed class FactoryExtension : IFactoryExtension {

			/// <summary>
			/// When nothing is registered and TInstance is a concrete class with a parameterless
			/// constructor, TInstance becomes its own implementor. Example: a class whose only
			/// constructor is Foo(Bar) stays unregistered, so a constructor needing Foo is skipped
			/// unless Foo is registered elsewhere.
			/// </summary>
			bool IFactoryExtension.TryReady() {
				if (!IsRegistered) {
					Type type = typeof(TInstance);
					if (IsValidImplementor(type) &&
						new ImplementorMethodBuilder(type).HasDefaultConstructor)
						_implementorType = type;
				}
				return IsRegistered;
			}

			static bool IsRegistered {
				// A completed but fruitless locator attempt counts as not registered.
				get { return (_getInstance != null || _instantiate != null || _singleton != null || _implementorType != null) && !_selfInitialized; }
			}

			public FactoryExtension Initialize(Func<TInstance> getInstance) {
				return Factory<TInstance>.Initialize(getInstance, this);
			}

			public FactoryExtension Implementor<TImpl>() where TImpl : class, TInstance {
				return Factory<TInstance>.Implementor<TImpl>(this);
			}

			[Obsolete("The factory is reset on initialization with Initialize, Instance or Implementor calls")]
			public FactoryExtension Reset() {
				return ResetInternal(this);
			}

			public FactoryExtension Implementor(Type implementorType) {
				return Factory<TInstance>.Implementor(implementorType, this);
			}
		}
	}
}
