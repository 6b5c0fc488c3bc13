/*
 * Finds a method on a type by case-insensitive name whose parameters can be fed from one argument
 * value, and compiles a DynamicMethod that calls it through a two-argument delegate taking the
 * instance and the argument. The argument goes in directly when the method takes one compatible
 * parameter. Otherwise it is unpacked member by member: each method parameter is filled from the
 * field or property of the same name, and ref/out values are written back after the call.
 * Resolvers are built once per type, name, parameter type and resolver class, and kept in a static
 * append-only array guarded by one lock. The generic subclasses supply typed delegate types, and
 * the static wrappers turn a resolver into a Func or Action with a fixed instance source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using BraneDor.Core.Extensions;

namespace BraneDor.Core.Utilities
{
    /// <summary>
    /// Each instance owns one compiled accessor, and construction resolves and emits it eagerly, so
    /// a missing or incompatible method fails in the constructor rather than on the first call.
    /// </summary>
    public class MethodResolver : MemberAccessor
    {
        /// <summary>
        /// One lock covers both reading and growing the cache; Monitor locks are reentrant, so
        /// GetMethod can call GetCached while it already holds the lock.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Index of the last filled slot in _cache; -1 means nothing has been stored yet.
        /// </summary>
        private static int _cacheIndex = -1;
        /// <summary>
        /// Created lazily with 16 slots and doubled when full; slots past _cacheIndex are null.
        /// </summary>
        private static MethodResolver[] _cache;

        /// <summary>
        /// Precomputed CreateHashCode of this resolver's key, compared first in GetCached so most
        /// entries are skipped cheaply.
        /// </summary>
        private readonly int _hash;

        /// <summary>
        /// Invoke method of DelegateType; its parameter types and return type fix the signature of
        /// the emitted method and the type the result is converted to.
        /// </summary>
        private readonly MethodInfo _invoke;

        /// <summary>
        /// ParameterType and _invoke must be set before the Builder runs, because resolution and
        /// emission read both. DelegateType and SetMethod are virtual and dispatch to the subclass
        /// overrides even here, so generic subclasses get their typed delegate. Any failure,
        /// including the MissingMethodException from resolution, is rethrown wrapped, with the
        /// type, name and parameter type in the message.
        /// </summary>
        protected MethodResolver(Type reflectedType, string methodName, Type parameterType)
            : base(reflectedType, methodName)
        {
            ParameterType = parameterType;

            try
            {
                _invoke = DelegateType.GetMethod("Invoke");
                var b = new Builder(this);
                SetMethod(b.GetDelegate());
                TargetMember = b.TargetMethod;
                ReturnType = b.TargetMethod.ReturnType;
            }
            catch (Exception e)
            {
                throw new ApplicationException(
                    string.Format("Error creating accessor method for the {0}.{1}({2}).\nMethod: {3}.", reflectedType,
                                  methodName, parameterType, _invoke), e);
            }

            // Reached only after a successful build; a failed construction throws first, so it
            // never gets a hash or a cache slot.
            _hash = CreateHashCode(ReflectedType, Name, ParameterType);
        }

        /// <summary>
        ///     Type of the parameter the method takes.
        /// </summary>
        public Type ParameterType { get; private set; }

        /// <summary>
        ///     Type of the return value of the method.
        /// </summary>
        public Type ReturnType { get; private set; }

        /// <summary>
        ///     The accessor method which invokes the method.
        /// </summary>
        /// <remarks>
        ///     Should generally be more performant than reflection when invoking frequently.
        /// </remarks>
        public MethodResolverMethod Method { get; private set; }

        /// <summary>
        ///     The dynamic method which invokes the method.
        /// </summary>
        public DynamicMethod DynamicMethod { get; private set; }

        /// <summary>
        ///     The delegate type the property implements.
        /// </summary>
        protected internal virtual Type DelegateType
        {
            get
            {
                // This type is overridden in generic accessor types
                return typeof (MethodResolverMethod);
            }
        }

        /// <summary>
        /// Calls the delegate stored by SetMethod. When the parameter type is typeof(void), the
        /// emitted code never reads the argument.
        /// </summary>
        public object Invoke(object instance, object param)
        {
            return Method(instance, param);
        }

        /// <summary>
        /// Called once from the constructor with the delegate created for DelegateType; overrides
        /// cast it to their own delegate type and store it in their own Method property.
        /// </summary>
        protected virtual void SetMethod(Delegate method)
        {
            Method = (MethodResolverMethod) method;
        }

        /// <summary>
        /// For example, a static method Bar on Foo taking an int prints as "MethodResolver: static
        /// Foo.Bar(System.Int32)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("MethodResolver: {3}{0}.{1}({2})", ReflectedType, Name, ParameterType, IsStatic ? "static " : "");
        }

        #region Type cache 

        /// <summary>
        /// typeof(void) as the parameter type selects only methods that take no parameters.
        /// </summary>
        public static MethodResolver GetMethod(Type reflectedType, string methodName)
        {
            return GetMethod(reflectedType, methodName, typeof (void));
        }

        /// <summary>
        /// Cached lookup: the creator runs only when no MethodResolver for the same key exists yet.
        /// Because the cache match uses "as MethodResolver", a generic subclass cached earlier for
        /// the key can be returned.
        /// </summary>
        public static MethodResolver GetMethod(Type reflectedType, string methodName, Type parameterType)
        {
            return GetMethod(reflectedType, methodName, parameterType,
                             () => new MethodResolver(reflectedType, methodName, parameterType));
        }

        /// <summary>
        /// Reaches the typed MethodResolver&lt;reflectedType, parameterType, resultType&gt; by
        /// reflection, since the type arguments are known only at run time. It then calls that
        /// class's static GetMethod(string), so the result shares that class's cache entry.
        /// </summary>
        private static MethodResolver GetMethod(Type reflectedType, string methodName, Type parameterType,
                                                Type resultType)
        {
            Type funcType = typeof (MethodResolver<,,>).MakeGenericType(reflectedType, parameterType, resultType);
            MethodInfo methodInfo = funcType.GetMethod("GetMethod", new[] {typeof (string)});
            return (MethodResolver) methodInfo.Invoke(null, new object[] {methodName});
        }

        /// <summary>
        /// Compiles a Func that calls the resolver's DynamicMethod directly. For a static target
        /// the instance argument is a typed null. Otherwise the call to
        /// Factory&lt;reflectedType&gt;.Create() sits inside the lambda body, so it runs on every
        /// call of the returned func rather than once here.
        /// </summary>
        protected static Func<TParam, TResult> WrapMethodToFunc<TParam, TResult>(Type reflectedType, string methodName)
        {
            var dm = GetMethod(reflectedType, methodName, typeof (TParam), typeof (TResult));
            var param = Expression.Parameter(typeof (TParam));
            Type funcType = typeof (Func<,>).MakeGenericType(typeof (TParam), typeof (TResult));
            Expression instance = dm.IsStatic ? Expression.Constant(null, reflectedType) : Expression.Call(typeof (Factory<>).MakeGenericType(reflectedType).GetMethod("Create"));
            var func = Expression.Lambda(funcType, Expression.Call(dm.DynamicMethod, instance, param), param);
            return (Func<TParam, TResult>) func.Compile();
        }

        /// <summary>
        /// Works like the overload with two type arguments, but resolves through the untyped
        /// GetMethod and compiles an Action, so no result type enters the cache key or the return
        /// check.
        /// </summary>
        public static Action<TParam> WrapMethodToFunc<TParam>(Type reflectedType,
                                                              string methodName)
        {
            var dm = GetMethod(reflectedType, methodName, typeof (TParam));
            var param = Expression.Parameter(typeof (TParam));
            Type funcType = typeof (Action<>).MakeGenericType(typeof (TParam));
            Expression instance = dm.IsStatic ? Expression.Constant(null, reflectedType) : Expression.Call(typeof(Factory<>).MakeGenericType(reflectedType).GetMethod("Create"));
            var action = Expression.Lambda(funcType, Expression.Call(dm.DynamicMethod, instance, param), param);
            return (Action<TParam>) action.Compile();
        }

        /// <summary>
        /// Double-checked lookup: the first GetCached avoids taking the lock when the entry exists,
        /// and the second, under the lock, stops two threads that both missed from adding the same
        /// key twice. The creator runs while _lock is held, so other threads wait for it to finish.
        /// </summary>
        protected static T GetMethod<T>(Type reflectedType, string methodName, Type parameterType, Func<T> creator)
            where T : MethodResolver
        {
            if (reflectedType == null)
                throw new ArgumentNullException("reflectedType");
            if (methodName == null)
                throw new ArgumentNullException("methodName");
            if (parameterType == null)
                throw new ArgumentNullException("parameterType");

            var m = GetCached<T>(reflectedType, methodName, parameterType);
            if (m == null)
            {
                lock (_lock)
                {
                    m = GetCached<T>(reflectedType, methodName, parameterType);
                    if (m == null)
                    {
                        m = creator();
                        // Add by appending (avoids copying the list)
                        if (_cache == null)
                            _cache = new MethodResolver[16];
                        // Growth example: the 17th entry moves _cacheIndex to 16, which equals the
                        // length, so the array is copied into 32 slots before the store.
                        _cacheIndex++;
                        // Sorry, double the size of cache
                        if (_cacheIndex >= _cache.Length)
                        {
                            var newCache = new MethodResolver[_cache.Length*2];
                            Array.Copy(_cache, newCache, _cache.Length);
                            _cache = newCache;
                        }
                        _cache[_cacheIndex] = m;
                    }
                }
            }

            return m;
        }

        /// <summary>
        /// Linear scan over the filled slots. The "as T" test skips entries of other resolver
        /// classes, and the hash only prefilters: type, name and parameter type are then compared
        /// exactly.
        /// </summary>
        private static T GetCached<T>(Type reflectedType, string methodName, Type parameterType)
            where T : MethodResolver
        {
            if (_cache == null) return null;

            lock (_lock)
            {
                int hash = CreateHashCode(reflectedType, methodName, parameterType);
                // Avoid creating extra arrays for List<>.ToArray()
                for (int i = 0; i <= _cacheIndex; i++)
                {
                    var m = _cache[i] as T;
                    if (m != null && m._hash == hash && m.ReflectedType == reflectedType && m.Name == methodName &&
                        m.ParameterType == parameterType)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Multiply-and-xor mix of the three key parts, giving ((h(type)*397) ^ h(name))*397 ^
        /// h(param); unchecked lets the products wrap instead of throwing.
        /// </summary>
        private static int CreateHashCode(Type reflectedType, string methodName, Type parameterType)
        {
            int hash = reflectedType.GetHashCode();
            unchecked
            {
                hash = (hash*397) ^ methodName.GetHashCode();
                hash = (hash*397) ^ parameterType.GetHashCode();
            }
            return hash;
        }

        #endregion

        #region Builder class

        /// <summary>
        /// Single-use helper that resolves the target method for one owner and emits its accessor;
        /// its fields carry the resolution result into Generate.
        /// </summary>
        private class Builder
        {
            private readonly MethodResolver _owner;
            private Delegate _delegate;
            /// <summary>
            /// Set when the target takes exactly one parameter that accepts the argument type
            /// directly; when it is set, _prms is null.
            /// </summary>
            private ParameterInfo _explicitParam;
            /// <summary>
            /// Signatures of all methods with the requested name, kept only for the error message
            /// when none of them matched.
            /// </summary>
            private string[] _methodByNameSignatures;
            /// <summary>
            /// Maps each parameter to a member of the argument type; empty for a parameterless
            /// target.
            /// </summary>
            private ResolvedParamInfo[] _prms;
            private MethodInfo _targetMethod;

            public Builder(MethodResolver owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Resolves and emits on the first call and returns the same delegate afterwards.
            /// IsStatic is copied to the owner before Generate because the instance handling in the
            /// emitted code depends on it.
            /// </summary>
            public Delegate GetDelegate()
            {
                if (_delegate == null)
                {
                    if (!ResolveMethod())
                    {
                        throw new MissingMethodException(
                            string.Format(
                                "Type {0} does not have a method {1} with parameters which can be resolved from {2}. {3}",
                                _owner.ReflectedType, _owner.Name, _owner.ParameterType,
                                !_methodByNameSignatures.IsNullOrEmpty()
                                    ? "Methods found by name:\n" + string.Join("\n", _methodByNameSignatures)
                                    : "No methods found by the name."));
                    }
                    _owner.IsStatic = _targetMethod.IsStatic;
                    Generate();
                }
                return _delegate;
            }

            /// <summary>
            /// Picks the first method, in the order GetMethods returns them, that passes the checks
            /// below, so with several matching overloads the choice follows reflection order.
            /// Public, non-public, instance and static methods are all candidates.
            /// </summary>
            private bool ResolveMethod()
            {
                bool isEmptyParams = _owner.ParameterType == typeof (void);
                MethodInfo[] methods =
                    _owner.ReflectedType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                                                    | BindingFlags.Static)
                          .Where(m => string.Equals(_owner.Name, m.Name, StringComparison.InvariantCultureIgnoreCase))
                          .ToArray();

                _targetMethod = methods.FirstOrDefault(
                    m =>
                        {
                            if (!string.Equals(_owner.Name, m.Name, StringComparison.InvariantCultureIgnoreCase))
                                return false;

                            ParameterInfo[] prms = m.GetParameters();
                            // Parsed as (prms.Length == 0) != isEmptyParams: a void parameter type
                            // accepts only zero-parameter methods, and any other parameter type
                            // needs at least one parameter.
                            if (prms.Length == 0 != isEmptyParams ||
                                (isEmptyParams && !prms.All(p => p.IsOptional)))
                                return false;

                            // The target's return type must be assignable or castable to the
                            // delegate's return type.
                            if (!CanAssignOrCast(m.ReturnType, _owner._invoke.ReturnType))
                                return false;

                            // Direct strategy: a single non-out parameter that accepts the
                            // argument type receives the argument itself.
                            if (prms.Length == 1 && !IsOutParam(prms[0]) &&
                                CanAssignOrCast(_owner.ParameterType, prms[0].ParameterType))
                            {
                                _explicitParam = prms[0];
                                return true;
                            }

                            // The fallback strategy maps each parameter by name to a field or
                            // property of the argument type. A missing member is allowed only for
                            // optional parameters, which are then passed their default value.
                            var resolvedProps = new List<ResolvedParamInfo>();
                            foreach (ParameterInfo prm in prms)
                            {
                                FieldInfo field;
                                PropertyInfo prop;
                                // The lookup uses the parameter's name. For example, a parameter
                                // named count needs a field or property count on the argument type
                                // unless the parameter is optional.
                                if (!FindFieldOrProperty(_owner.ParameterType, prm.Name, out field, out prop))
                                {
                                    if (prm.IsOptional)
                                    {
                                        resolvedProps.Add(new ResolvedParamInfo(prm));
                                        continue;
                                    }
                                    return false;
                                }

                                var info = new ResolvedParamInfo(prm);
                                resolvedProps.Add(info);

                                // The member is then accessed through a PropAccessor, which
                                // supplies the get/set checks here and the IL used in Generate.
                                info.Prop = PropAccessor.GetProp(_owner.ParameterType, info.Param.Name, true);

                                // An out parameter needs only a settable member that can take the
                                // method's output; any other parameter needs a readable member
                                // whose value converts to the parameter type.
                                if (IsOutParam(info.Param))
                                {
                                    if (!info.Prop.CanSet ||
                                        !CanAssignOrCast(ResolveByRefType(info.Param.ParameterType), info.Prop.FieldType))
                                        return false;
                                }
                                else
                                {
                                    if (!info.Prop.CanGet ||
                                        !CanAssignOrCast(info.Prop.FieldType, info.Param.ParameterType))
                                        return false;
                                }
                            }
                            _prms = resolvedProps.ToArray();
                            return true;
                        });

                // On failure the partial state is cleared and the same-name signatures are kept
                // for the exception; on a direct match _prms is cleared so Generate takes the
                // single-argument path.
                if (_targetMethod == null)
                {
                    _explicitParam = null;
                    _prms = null;
                    _methodByNameSignatures = methods.Select(m => m.ToString()).ToArray();
                }
                else if (_explicitParam != null)
                {
                    _prms = null;
                }

                return _targetMethod != null;
            }

            /// <summary>
            /// Emits these steps in order: load the instance, fill one local per parameter, push
            /// the instance and arguments, call, convert and stash the result, write ref/out locals
            /// back into the argument's members, and return.
            /// </summary>
            private void Generate()
            {
                // The delegate's Invoke parameters give the emitted signature: index 0 is the
                // instance type and index 1 the argument type.
                Type[] prms = _owner._invoke.GetParameters().Select(p => p.ParameterType).ToArray();
                _owner.InstanceParameterType = prms[0];
                // Static method attached to the target type's module with visibility checks
                // skipped, which lets it call non-public methods.
                _owner.DynamicMethod = new DynamicMethod(
                    GetDynamicMethodName(_owner.ReflectedType, "Invoke", _owner.Name, "For", _owner.ParameterType),
                    MethodAttributes.Public | MethodAttributes.Static, CallingConventions.Standard,
                    _owner._invoke.ReturnType, prms, _owner.ReflectedType.Module, true);
                _owner.DynamicMethod.DefineParameter(1, ParameterAttributes.In, "instance");
                _owner.DynamicMethod.DefineParameter(2, ParameterAttributes.In, "arg");

                ILGenerator il = _owner.DynamicMethod.GetILGenerator();

                _owner.GenerateLoadInstance(il);

                LocalBuilder instance = null;
                LocalBuilder prmData = null;

                // load instance (if non-static
                if (!_owner.IsStatic)
                {
                    // The instance is parked in a local so the parameter locals can be filled
                    // first and the instance pushed just before the arguments.
                    instance = il.DeclareLocal(_owner.ReflectedType);
                    il.Emit(OpCodes.Stloc, instance);
                }

                int prmLen = _prms != null ? _prms.Length : 0;


                // load props into parameters
                if (_prms != null && prmLen > 0)
                {
                    // The argument is loaded and converted into prmData only once, and only when
                    // at least one parameter is read from or written to a member.
                    if (_prms.Any(x => x.Prop != null))
                    {
                        prmData = il.DeclareLocal(_owner.ParameterType);
                        GenerateLoadArg(il, 1, "arg", prms[1], _owner.ParameterType);
                        il.Emit(OpCodes.Stloc, prmData);
                    }

                    for (int i = 0; i < prmLen; i++)
                    {
                        ResolvedParamInfo p = _prms[i];
                        PropAccessor prop = p.Prop;
                        ParameterInfo prm = p.Param;

                        // By-ref parameters get a local of their element type; its address is
                        // pushed later.
                        Type localType = prm.ParameterType;
                        if (localType.IsByRef && !localType.IsArray)
                            localType = localType.GetElementType();

                        _prms[i].Loc = il.DeclareLocal(localType ?? prm.ParameterType);
                        // Load in value (for all but a pure out param)
                        if (prop == null)
                            GenerateDefaultValue(il, prm, _prms[i].Loc);
                        else if (!IsOutParam(prm))
                        {
                            // Reads the member from the argument and converts it to the parameter
                            // type; out parameters skip this and start from the zeroed local.
                            il.Emit(OpCodes.Ldloc, prmData);
                            prop.GenerateGetValue(il);
                            GenerateCast(il, prop.FieldType, prm.ParameterType);
                            il.Emit(OpCodes.Stloc, _prms[i].Loc);
                        }
                    }

                    // load instance
                    if (instance != null)
                        il.Emit(OpCodes.Ldloc, instance);

                    // then push each parameter
                    for (int i = 0; i < prmLen; i++)
                    {
                        ResolvedParamInfo p = _prms[i];
                        // ref and out parameters are passed by address (Ldloca_S), so the callee's
                        // writes land in the local.
                        il.Emit(IsRefParam(p.Param) ? OpCodes.Ldloca_S : OpCodes.Ldloc, p.Loc);
                    }
                }
                else
                {
                    // pass just instance
                    if (instance != null)
                        il.Emit(OpCodes.Ldloc, instance);
                    // Direct strategy: the argument itself is converted to the single parameter's
                    // type; a parameterless target gets no argument pushed.
                    if (_explicitParam != null)
                        GenerateLoadArg(il, 1, "arg", prms[1], _explicitParam.ParameterType, true);
                }
                // call method
                il.Emit(_owner.ReflectedType.IsInterface || _targetMethod.IsVirtual ? OpCodes.Callvirt : OpCodes.Call,
                        _targetMethod);

                LocalBuilder result = null;

                // The result is converted to the delegate's return type and held in a local, so
                // the write-back below can run before it is returned.
                if (_targetMethod.ReturnType != typeof (void))
                {
                    GenerateCast(il, _targetMethod.ReturnType, _owner._invoke.ReturnType);
                    result = il.DeclareLocal(_owner._invoke.ReturnType);
                    il.Emit(OpCodes.Stloc, result);
                }

                // Write-back: each by-ref parameter mapped to a settable member copies its local
                // into that member of prmData after the call, so plain ref parameters are both
                // read and written.
                if (_prms != null && prmData != null)
                {
                    for (int i = 0; i < prmLen; i++)
                    {
                        ResolvedParamInfo p = _prms[i];
                        if (IsRefParam(p.Param) && p.Prop != null && p.Prop.CanSet)
                        {
                            il.Emit(OpCodes.Ldloc, prmData);
                            il.Emit(OpCodes.Ldloc, p.Loc);
                            p.Prop.GenerateSetValue(il);
                        }
                    }
                }

                // When the target is void but the delegate returns a value, the accessor returns
                // null.
                if (result != null)
                    il.Emit(OpCodes.Ldloc, result);
                else if (_owner._invoke.ReturnType != typeof (void))
                    il.Emit(OpCodes.Ldnull);

                il.Emit(OpCodes.Ret);

                _delegate = _owner.DynamicMethod.CreateDelegate(_owner.DelegateType);
            }

            private static bool IsOutParam(ParameterInfo prm)
            {
                // Out means by-ref and marked Out; a C# ref parameter is by-ref without the Out
                // flag.
                return IsRefParam(prm) && (prm.Attributes & ParameterAttributes.Out) == ParameterAttributes.Out;
            }

            private static bool IsRefParam(ParameterInfo prm)
            {
                return prm.ParameterType.IsByRef;
            }

            /// <summary>
            /// Stores a parameter's compile-time default into its local only when the default is a
            /// primitive or string of exactly the local's type. For example, int x = 5 emits Ldc_I4
            /// 5, while a decimal default or another unlisted type leaves the local zeroed.
            /// </summary>
            private static void GenerateDefaultValue(ILGenerator il, ParameterInfo prm, LocalBuilder loc)
            {
                // Locals start zeroed, so null, zero and other defaults need no store.
                object v = prm.DefaultValue;
                if (v == null || v is DBNull || v is Missing || v.GetType() != loc.LocalType)
                    return;
                switch (Type.GetTypeCode(v.GetType()))
                {
                    case TypeCode.Boolean:
                    case TypeCode.Char:
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                        // Values of up to 32 bits go through Int64 and wrap into the int operand,
                        // keeping the bit pattern: uint 4000000000 becomes -294967296.
                        il.Emit(OpCodes.Ldc_I4, unchecked((int) Convert.ToInt64(v)));
                        break;
                    case TypeCode.Int64:
                        il.Emit(OpCodes.Ldc_I8, Convert.ToInt64(v));
                        break;
                    case TypeCode.UInt64:
                        // Same wrap for 64 bits: values above long.MaxValue become negative longs
                        // with identical bits.
                        il.Emit(OpCodes.Ldc_I8, unchecked((long) Convert.ToUInt64(v)));
                        break;
                    case TypeCode.Single:
                        il.Emit(OpCodes.Ldc_R4, (float) v);
                        break;
                    case TypeCode.Double:
                        il.Emit(OpCodes.Ldc_R8, (double) v);
                        break;
                    case TypeCode.String:
                        il.Emit(OpCodes.Ldstr, (string) v);
                        break;
                    default:
                        return;
                }
                il.Emit(OpCodes.Stloc, loc);
            }

            /// <summary>
            /// Prop stays null for an optional parameter with no matching member; Loc is the local
            /// declared for the parameter in Generate.
            /// </summary>
            private class ResolvedParamInfo
            {
                public readonly ParameterInfo Param;
                public PropAccessor Prop;
                public LocalBuilder Loc;

                public ResolvedParamInfo(ParameterInfo param)
                {
                    Param = param;
                }
            }

            public MethodInfo TargetMethod
            {
                get { return _targetMethod; }
            }
        }

        #endregion
    }

    /// <summary>
    /// Typed resolver whose delegate takes TInstance and TParam and returns TResult; it shares the
    /// base cache, where its entries are told apart by class.
    /// </summary>
    public class MethodResolver<TInstance, TParam, TResult> : MethodResolver
    {
        protected MethodResolver(string methodName) : base(typeof (TInstance), methodName, typeof (TParam))
        {
        }

        /// <summary>
        /// Hides the base Method; SetMethod fills this property.
        /// </summary>
        public new MethodResolverMethod<TInstance, TParam, TResult> Method { get; private set; }

        /// <summary>
        ///     The delegate type the property implements.
        /// </summary>
        protected internal override Type DelegateType
        {
            get { return typeof (MethodResolverMethod<TInstance, TParam, TResult>); }
        }

        /// <summary>
        /// Cached per method name; the other parts of the key come from the type arguments.
        /// </summary>
        public static MethodResolver<TInstance, TParam, TResult> GetMethod(string methodName)
        {
            return GetMethod(typeof (TInstance), methodName, typeof (TParam),
                             () => new MethodResolver<TInstance, TParam, TResult>(methodName));
        }

        public static Func<TParam, TResult> WrapMethodToFunc(string methodName)
        {
            return WrapMethodToFunc<TParam, TResult>(typeof (TInstance), methodName);
        }

        /// <summary>
        /// Calls the typed delegate directly, without the object-typed signature of the base
        /// Invoke.
        /// </summary>
        public TResult Invoke(TInstance instance, TParam param)
        {
            return Method(instance, param);
        }

        protected override void SetMethod(Delegate method)
        {
            Method = (MethodResolverMethod<TInstance, TParam, TResult>) method;
        }

        /// <summary>
        /// Example output: "static  MethodResolver&lt;Foo,System.Int32&gt;.Bar()", with the static
        /// marker first and TResult left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{3} MethodResolver<{0},{2}>.{1}()", ReflectedType, Name, ParameterType,
                                 IsStatic ? "static " : "");
        }
    }

    /// <summary>
    /// A variant for methods without a result. The base is built with TParam as the parameter type,
    /// matching the cache key.
    /// </summary>
    public class MethodResolver<TInstance, TParam> : MethodResolver
    {
        /// <summary>
        /// Built the same way as the three-argument form; with no TResult, the delegate type alone
        /// decides the emitted return type.
        /// </summary>
        protected MethodResolver(string methodName) : base(typeof (TInstance), methodName, typeof (TParam))
        {
        }

        public new MethodResolverMethod<TInstance, TParam> Method { get; private set; }

        /// <summary>
        ///     The delegate type the property implements.
        /// </summary>
        protected internal override Type DelegateType
        {
            get { return typeof (MethodResolverMethod<TInstance, TParam>); }
        }

        /// <summary>
        /// Cached per method name, apart from MethodResolver&lt;TInstance, TParam, TResult&gt;
        /// entries for the same key, because GetCached filters by class.
        /// </summary>
        public static MethodResolver<TInstance, TParam> GetMethod(string methodName)
        {
            return GetMethod(typeof (TInstance), methodName, typeof (TParam),
                             () => new MethodResolver<TInstance, TParam>(methodName));
        }

        /// <summary>
        /// Runs the target for its side effects and its ref/out write-back.
        /// </summary>
        public void Invoke(TInstance instance, TParam param)
        {
            Method(instance, param);
        }

        protected override void SetMethod(Delegate method)
        {
            Method = (MethodResolverMethod<TInstance, TParam>) method;
        }

        public override string ToString()
        {
            return string.Format("{3} MethodResolver<{0},{2}>.{1}()", ReflectedType, Name, ParameterType,
                                 IsStatic ? "static " : "");
        }
    }
}
