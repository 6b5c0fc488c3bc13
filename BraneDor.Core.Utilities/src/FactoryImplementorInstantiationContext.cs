/*
 * Carries state through one top-level Factory Create: it keeps one instance per concrete type,
 * mirrors instances that have a context key into IContextItems, and holds the stack of types under
 * construction so that cycles raise FactoryCircularReferenceException. Both lists are plain arrays
 * that grow by doubling.
 */
using System;
using System.Linq;
using System.Reflection;


namespace BraneDor.Core.Utilities {
	internal class FactoryImplementorInstantiationContext {

		/// <summary>
		/// Looked up once by name for use in compiled expression trees; GetMethod without flags
		/// finds only public methods.
		/// </summary>
		internal readonly static MethodInfo _pushMethod = typeof(FactoryImplementorInstantiationContext).GetMethod("Push");
		internal readonly static MethodInfo _popMethod = typeof(FactoryImplementorInstantiationContext).GetMethod("Pop");
		internal readonly static MethodInfo _addInstance = typeof(FactoryImplementorInstantiationContext).GetMethod("AddInstance");
		internal readonly static MethodInfo _getInstanceMethod = typeof(FactoryImplementorInstantiationContext).GetMethod("GetInstance");

		private class Entry<TInstance> {
			public TInstance _instance;
		}

		/// <summary>
		/// Lazy, so the IContextItems factory is touched only when a context key is actually used.
		/// </summary>
		private readonly Lazy<IContextItems> _contextItems = new Lazy<IContextItems>(Factory<IContextItems>.Create);

		private object[] _cache = new object[8];
		private int _cacheCount = 0;

		private object[] _instantiationChain = new object[8];
		private int _chainCount = 0;

		public TInstance GetInstance<TInstance>(string contextKey) where TInstance : class {
			// Matching is by the exact Entry<TInstance> type, so the cache holds at most one
			// useful entry per type.
			var wrapper = GetEntry<TInstance>(_cache, _cacheCount);
			if (wrapper != null)
				return wrapper._instance;
			if (!contextKey.IsNullOrEmpty())
				return _contextItems.Value[contextKey] as TInstance;
			return default(TInstance);
		}

		public TInstance AddInstance<TInstance>(TInstance instance, string contextKey) {
			EnsureCapacity(ref _cache, _cacheCount);
			_cache[_cacheCount++] = new Entry<TInstance> { _instance = instance };
			if (!contextKey.IsNullOrEmpty())
				_contextItems.Value[contextKey] = instance;
			return instance;
		}

		public void Push<TInstance>() where TInstance : class {
			// Example: with A then B on the chain, pushing A again throws and reports A and B.
			if (GetEntry<TInstance>(_instantiationChain, _chainCount) != null)
				throw new FactoryCircularReferenceException(typeof(TInstance),
					from inst in _instantiationChain.Take(_chainCount)
					select inst.GetType().GetGenericArguments()[0]);

			EnsureCapacity(ref _instantiationChain, _chainCount);
			_instantiationChain[_chainCount++] = new Entry<TInstance>();
		}

		public void Pop() {
			_chainCount--;
		}

		private static Entry<TInstance> GetEntry<TInstance>(object[] arr, int count) where TInstance : class {
			for (var i = 0; i < count; i++) {
				var wrapper = arr[i] as Entry<TInstance>;
				if (wrapper != null)
					return wrapper;
			}
			return null;
		}

		private void EnsureCapacity(ref object[] alot, int count) {
			if (count == alot.Length) {
				// Capacity doubles when full, for example from 8 to 16, copying the used slots.
				var newAlot = new object[count * 2];
				Array.Copy(alot, newAlot, count);
				alot = newAlot;
			}
		}
	}
}
