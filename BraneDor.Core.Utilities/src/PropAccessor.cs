/*
 * Builds accessors that read and write a named field or property through dynamic methods emitted
 * with IL, and keeps them in a shared lookup cache. The constructor asks the class, possibly a
 * derived one, for its delegate types, reads member metadata, emits a getter and a setter, and
 * stores them through SetMethods. Static GetProp checks the cache, then, under a lock, checks
 * again before building an accessor or caching a not-found marker. The generic subclass supplies
 * delegates typed on TInstance and TField in place of the Object-typed pair.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace BraneDor.Core.Utilities
{
    /// <summary>
    /// Type-unsafe property access, for type safe access see PropAccessor&lt;TInstance,TField&gt;
    /// </summary>
    public class PropAccessor : PropAccessorBase
    {
        #region Delegates

        /// <summary>
        /// Object-typed signatures for the untyped accessor; the constructor reads Invoke's return
        /// type and first parameter to set ValueParameterType and InstanceParameterType, which
        /// become the emitted methods' signature.
        /// </summary>
        private delegate Object GetDelegate(Object instance);
        private delegate void SetDelegate(Object instance, Object value);

        #endregion

        #region Locals

        /// <summary>
        /// Fld and Prop are alternatives: when Fld is null the constructor dereferences Prop, so
        /// one of them must be supplied.
        /// </summary>
        internal readonly FieldInfo Fld;
        /// <summary>
        /// Computed once from type, member name and value type, and compared first during the cache
        /// scan as a cheap filter before the exact checks.
        /// </summary>
        internal readonly int HashCode;
        internal readonly PropertyInfo Prop;
        private readonly MethodInfo _getterInvoke;
        private readonly Type _getterType;
        private readonly MethodInfo _propGetter;
        private readonly MethodInfo _propSetter;
        private readonly MethodInfo _setterInvoke;
        private readonly Type _setterType;
        /// <summary>
        /// Left null when a derived SetMethods keeps the delegates itself, until the constructor
        /// wraps them.
        /// </summary>
        private GetDelegate _getter;
        private SetDelegate _setter;

        #endregion

        #region ctor

        protected PropAccessor(Type reflectedType, String name, FieldInfo fld, PropertyInfo prop)
            : base(reflectedType, name, false)
        {
            try
            {
                // Virtual call made from the constructor; it must come first because the Invoke
                // signatures of these delegate types decide every parameter and return type
                // emitted below.
                GetMethodTypes(out _getterType, out _setterType);

                _getterInvoke = _getterType.GetMethod("Invoke");
                _setterInvoke = _setterType.GetMethod("Invoke");

                var p1 = _getterInvoke.GetParameters();

                ValueParameterType = _getterInvoke.ReturnType;
                InstanceParameterType = p1[0].ParameterType;

                Fld = fld;
                Prop = prop;
                TargetMember = Fld ?? (MemberInfo)Prop;

                if (Fld != null)
                {
                    // A field is treated as both readable and writable here with no check of
                    // readonly.
                    CanGet = CanSet = true;
                    IsStatic = Fld.IsStatic;
                    FieldType = Fld.FieldType;
                    Name = Fld.Name;
                }
                else
                {
                    // Passing true includes non-public accessors, so private getters and setters
                    // are still used.
                    _propGetter = Prop.GetGetMethod(true);
                    _propSetter = Prop.GetSetMethod(true);
                    // Uses the getter when present, else the setter; a property has at least one
                    // of them.
                    IsStatic = (_propGetter ?? _propSetter).IsStatic;
                    FieldType = Prop.PropertyType;
                    Name = Prop.Name;
                    CanGet = _propGetter != null;
                    CanSet = _propSetter != null;
                }

                // Emission needs CanGet, CanSet, FieldType and Name, so it must run after the
                // branches above.
                CreateMethods(out Delegate getter, out Delegate setter);
                SetMethods(getter, setter);
                // A derived SetMethods keeps its own delegates; the Object-typed members reach them
                // through DynamicInvoke.
                if (_getter == null && getter != null) _getter = instance => getter.DynamicInvoke(instance);
                if (_setter == null && setter != null) _setter = (instance, value) => setter.DynamicInvoke(instance, value);

                // Name here is the member's own name from reflection, and ValueParameterType is
                // Object or TField depending on the class.
                HashCode = CreateHashCode(ReflectedType, Name, ValueParameterType);
            }
            catch (Exception ex)
            {
                // Any failure while building, including IL emission or delegate creation, surfaces
                // as one exception naming the member and the Invoke methods found so far.
                throw new ApplicationException(
                    string.Format(
                        "Error creating accessor methods for the {0}.{1} {2}.\nGetter method: {3}.\nSetter method: {4}",
                        ReflectedType, Name, Fld != null ? "field" : "propety", _getterInvoke, _setterInvoke), ex);
            }
        }

        /// <summary>
        /// Copies metadata and reuses the delegates of an existing accessor without emitting new
        /// methods.
        /// </summary>
        protected PropAccessor(PropAccessor cached)
            : base(cached.ReflectedType, cached.Name, false)
        {
            FieldType = cached.FieldType;
            ValueParameterType = cached.ValueParameterType;
            CanGet = cached.CanGet;
            CanSet = cached.CanSet;
            HashCode = cached.HashCode;

            SetMethods(cached._getter, cached._setter);
        }

        #endregion

        #region Methods

        public Object GetValue(Object instance)
        {
            if (!CanGet)
            {
                throw new InvalidOperationException(
                    string.Format("The property {0}.{1} does not have getter", ReflectedType, Name));
            }
            // The delegate runs emitted IL that loads the instance, reads the member and converts
            // the result to ValueParameterType.
            return _getter(instance);
        }

        public void SetValue(Object instance, Object value)
        {
            if (!CanSet)
            {
                throw new InvalidOperationException(
                    string.Format("The property {0}.{1} does not have setter", ReflectedType, Name));
            }
            _setter(instance, value);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Example: type hash 2 and name hash 5 give 2*397 ^ 5 = 799; a field-type hash of 3 then
        /// gives 799*397 ^ 3 = 317203 ^ 3 = 317200. Int32.GetHashCode returns the value itself, and
        /// the multiplication wraps on overflow.
        /// </summary>
        internal static Int32 CreateHashCode(Type instType, string fieldName, Type fieldType)
        {
            int result = instType.GetHashCode()*397 ^ fieldName.GetHashCode();
            if (fieldType != null)
                result = result.GetHashCode()*397 ^ fieldType.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            // Produces strings such as "Static Property(MyType.Count)" or "Field(MyType._count)".
            return string.Format("{3}{0}({1}.{2})", IsProperty ? "Property" : "Field", ReflectedType, Name,
                                 IsStatic ? "Static " : "");
        }

        #endregion

        #region Protected

        /// <summary>
        /// Overridden to change the delegate signatures; it runs before any derived constructor
        /// body, so overrides must not depend on instance state.
        /// </summary>
        protected virtual void GetMethodTypes(out Type getterType, out Type setterType)
        {
            getterType = typeof(GetDelegate);
            setterType = typeof(SetDelegate);
        }

        /// <summary>
        /// Casts fail unless the delegates were created from the types GetMethodTypes returned.
        /// </summary>
        protected virtual void SetMethods(Delegate getter, Delegate setter)
        {
            _getter = (GetDelegate)getter;
            _setter = (SetDelegate)setter;
        }

        #endregion

        #region Emitting methods

        /// <summary>
        /// Expects the instance, or nothing for static members, already on the evaluation stack,
        /// and leaves the member value there.
        /// </summary>
        internal void GenerateGetValue(ILGenerator gen)
        {
            if (!CanGet) throw new InvalidOperationException(string.Format("{0}.{1} is not gettable", ReflectedType, Name));

            if (Fld != null)
                gen.Emit(IsStatic ? OpCodes.Ldsfld : OpCodes.Ldfld, Fld);
            else
                gen.Emit(_propGetter.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, _propGetter);
        }

        internal void GenerateSetValue(ILGenerator gen)
        {
            if (!CanSet) throw new InvalidOperationException(string.Format("{0}.{1} is not settable", ReflectedType, Name));

            // Expects the instance (unless static) and then the value on the stack; both are
            // consumed.
            if (Fld != null)
                gen.Emit(IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, Fld);
            else
                gen.Emit(_propSetter.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, _propSetter);
        }

        private void CreateMethods(out Delegate getter, out Delegate setter)
        {
            getter = null;
            setter = null;

            if (CanGet)
            {
                string dynGetName = MemberAccessor.GetDynamicMethodName(ReflectedType, "Get", Name);

                // The final true skips visibility checks so private members can be read, and the
                // method is attached to the reflected type's module.
                var getMet = new DynamicMethod(dynGetName,
                                               MethodAttributes.Family | MethodAttributes.FamANDAssem |
                                               MethodAttributes.Static, CallingConventions.Standard, ValueParameterType,
                                               new Type[] { InstanceParameterType }, ReflectedType.Module, true);
                // Parameter positions start at 1 because 0 refers to the return value.
                getMet.DefineParameter(1, ParameterAttributes.In, "instance");

                // create IL
                ILGenerator gen = getMet.GetILGenerator();
                GenerateLoadInstance(gen);
                GenerateGetValue(gen);
                // encapsulate value if need
                MemberAccessor.GenerateCast(gen, FieldType, ValueParameterType);
                gen.Emit(OpCodes.Ret);

                // Binding to _getterType gives the typed delegate for the generic subclass and the
                // Object one otherwise.
                getter = getMet.CreateDelegate(_getterType);
            }

            if (CanSet)
            {
                string dynSetName = MemberAccessor.GetDynamicMethodName(ReflectedType, "Set", Name);

                var setMet = new DynamicMethod(dynSetName,
                                               MethodAttributes.Family | MethodAttributes.FamANDAssem |
                                               MethodAttributes.Static, CallingConventions.Standard, typeof(void),
                                               new Type[] { InstanceParameterType, ValueParameterType },
                                               ReflectedType.Module, true);
                setMet.DefineParameter(1, ParameterAttributes.In, "instance");
                setMet.DefineParameter(2, ParameterAttributes.In, "value");

                // create IL.
                ILGenerator gen = setMet.GetILGenerator();
                GenerateLoadInstance(gen);
                // Loads argument 1 and converts it from the delegate's value type to the member's
                // type before the store.
                MemberAccessor.GenerateLoadArg(gen, 1, "value", ValueParameterType, FieldType, true);
                GenerateSetValue(gen);
                gen.Emit(OpCodes.Ret);

                setter = setMet.CreateDelegate(_setterType);
            }
        }

        #endregion

        #region Cache

        public static PropAccessor GetProp(Type instType, String fieldName, Boolean throwOnError = true)
        {
            // Cache entries are keyed with typeof(Object) as the value type, so they never match
            // typed accessors for TField other than Object.
            return GetProp<PropAccessor>(instType, fieldName, typeof(Object),
                                         (fld, prop) => new PropAccessor(instType, fieldName, fld, prop), throwOnError);
        }

        protected static T GetProp<T>(Type instType, String fieldName, Type fieldType,
                                      Func<FieldInfo, PropertyInfo, T> creator, Boolean throwOnError)
            where T : PropAccessor
        {
            T acc;

            // Double-checked lookup: the first check avoids creating accessors on every call, the
            // second under the lock stops two threads from building and caching the same member.
            if (!GetCachedProp(instType, fieldName, fieldType, out acc))
            {
                FieldInfo fld;
                PropertyInfo prop;
                lock (_lock)
                {
                    if (!GetCachedProp(instType, fieldName, fieldType, out acc))
                    {
                        if (MemberAccessor.FindFieldOrProperty(instType, fieldName, out fld, out prop))
                        {
                            acc = creator(fld, prop);
                            AddToCache(acc);
                        }
                        else
                        {
                            // Caches a not-found marker so later lookups for the same type and
                            // name stop searching reflection; they then return null.
                            AddToCache(new PropAccessorBase(instType, fieldName, true));
                        }
                    }
                }
            }

            // A null result comes from either a cached marker or a failed search; only
            // throwOnError decides whether it is reported.
            if (acc == null && throwOnError)
            {
                throw new MissingMemberException(string.Format("No field nor property {0}.{1} found", instType,
                                                               fieldName));
            }
            return acc;
        }

        /// <summary>
        /// Callers hold _lock; the array and index are shared static state with no locking of their
        /// own.
        /// </summary>
        private static void AddToCache<T>(T propAccessor) where T : PropAccessorBase
        {
            if (_propChacheList == null)
            {
                _propChacheList = new PropAccessorBase[16];
            }

            // Index starts at -1, so the first entry goes to slot 0; storing the seventeenth entry
            // doubles the array from 16 to 32.
            _propChacheListIndex++;
            if (_propChacheListIndex >= _propChacheList.Length)
            {
                //grow cach
                var temp = new PropAccessorBase[_propChacheList.Length * 2];
                Array.Copy(_propChacheList, temp, _propChacheList.Length);
                _propChacheList = temp;
            }


            _propChacheList[_propChacheListIndex] = propAccessor;
        }

        private static Boolean GetCachedProp<T>(Type instType, String fieldName, Type fieldType,
                                                out T propAccessor) where T : PropAccessor
        {
            lock (_lock)
            {
                propAccessor = null;

                if (_propChacheList == null)
                {
                    return false;
                }


                int hashCode = CreateHashCode(instType, fieldName, fieldType);

                // Linear scan over every stored entry, inclusive of the last index.
                for (int i = 0; i <= _propChacheListIndex; i++)
                {
                    var cachedProp = _propChacheList[i];

                    // A not-found marker matches on type and case-insensitive name alone, whatever
                    // value type was asked for, and returns true with a null accessor.
                    if (cachedProp.IsNotFound && cachedProp.ReflectedType == instType &&
                        cachedProp.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }

                    // Entries of another accessor class give null here and are skipped, so untyped
                    // and typed accessors never match each other.
                    var cachedPropType = _propChacheList[i] as T;

                    if (cachedPropType == null) continue;

                    if (cachedPropType.HashCode != hashCode) continue;
                    if (cachedPropType.ReflectedType != instType) continue;

                    if (!cachedPropType.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase)) continue;
                    // The exact value-type check separates accessors for the same member that
                    // differ only in their value type.
                    if (cachedPropType.ValueParameterType != fieldType) continue;

                    propAccessor = cachedPropType;
                    return true;
                }

                return false;
            }
        }

        private static PropAccessorBase[] _propChacheList;
        private static readonly object _lock = new object();
        /// <summary>
        /// Index of the last filled slot, -1 while empty; the array may hold unused slots beyond
        /// it.
        /// </summary>
        private static Int32 _propChacheListIndex = -1;

        #endregion

        public Type FieldType { get; private set; }
        private Boolean IsProperty { get { return Prop != null; } }
        public Boolean CanGet { get; private set; }
        public Boolean CanSet { get; private set; }
        /// <summary>
        /// Object for the untyped accessor and TField for the typed one, taken from the getter
        /// delegate's return type.
        /// </summary>
        private Type ValueParameterType { get; set; }
    }


    /// <summary>
    /// For a class TInstance accesses a field or property by name with a type-safe signature.
    /// </summary>
    public sealed class PropAccessor<TInstance, TField> : PropAccessor
    {
        #region Delegates

        /// <summary>
        /// Typed signatures whose Invoke methods give the emitted methods TInstance and TField
        /// parameters, so callers pass and receive these types directly.
        /// </summary>
        private delegate TField GetDelegate(TInstance instance);

        private delegate void SetDelegate(TInstance instance, TField value);

        #endregion

        #region Local

        private GetDelegate _getter;
        private SetDelegate _setter;

        #endregion

        #region .ctor

        /// <summary>
        /// TInstance becomes the reflected type, so lookups and emitted code are bound to that
        /// class.
        /// </summary>
        private PropAccessor(String fieldName, FieldInfo fld, PropertyInfo prop)
            : base(typeof(TInstance), fieldName, fld, prop)
        {
        }

        #endregion

        #region Methods

        protected override void GetMethodTypes(out Type getterType, out Type setterType)
        {
            getterType = typeof(GetDelegate);
            setterType = typeof(SetDelegate);
        }

        /// <summary>
        /// Stores the typed delegates only; the base constructor then wraps them for the
        /// Object-typed members through DynamicInvoke.
        /// </summary>
        protected override void SetMethods(Delegate getter, Delegate setter)
        {
            _getter = (GetDelegate)getter;
            _setter = (SetDelegate)setter;
        }

        /// <summary>
        /// Overloads the base Object-typed GetValue and calls the typed delegate directly.
        /// </summary>
        public TField GetValue(TInstance instance)
        {
            if (!CanGet)
            {
                throw new InvalidOperationException(
                    string.Format("The property {0}.{1} does not have getter", ReflectedType, Name));
            }
            return _getter(instance);
        }

        #endregion

        public void SetValue(TInstance instance, TField value)
        {
            if (!CanSet)
            {
                throw new InvalidOperationException(
                    string.Format("The property {0}.{1} does not have setter", ReflectedType, Name));
            }
            _setter(instance, value);
        }

        #region Cache

        /// <summary>
        /// Hides the base GetProp; cache entries are keyed on typeof(TField), so each TInstance and
        /// TField pair gets its own accessor.
        /// </summary>
        public static new PropAccessor<TInstance, TField> GetProp(String fieldName, Boolean throwOnError = true)
        {
            return
                PropAccessor.GetProp<PropAccessor<TInstance, TField>>(typeof(TInstance), fieldName, typeof(TField),
                                                                      (fld, prop) =>
                                                                      new PropAccessor<TInstance, TField>(fieldName,
                                                                                                          fld, prop),
                                                                      throwOnError);
        }

        #endregion
    }
}
