/*
 * Abstract base for accessors that build DynamicMethods to reach a member of ReflectedType through
 * emitted IL. A derived class fills TargetMember, IsStatic and InstanceParameterType, creates the
 * method with CreateMethod, and emits argument loading through GenerateLoadInstance and
 * GenerateLoadArg. Those helpers add null checks, runtime type checks and conversions via
 * GenerateCast. CanAssignOrCast runs the same order of checks as GenerateCast without emitting
 * anything. The static fields cache reflection handles that the emitted IL calls or constructs.
 */
using BraneDor.Extensions;
using System;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Permissions;
using System.Text;
using System.Threading;
namespace BraneDor.Core.Utilities
{
	[ReflectionPermission(SecurityAction.Demand, Flags = ReflectionPermissionFlag.RestrictedMemberAccess)]
	public abstract class MemberAccessor
	{
		/// <summary>
		/// Counter used by GetDynamicMethodName to number types that have no full name.
		/// </summary>
		private static int _nonameTypeNum;
		private static readonly MethodInfo _objectGetType = typeof(object).GetMethod("GetType");
		private static readonly MethodInfo _stringFormat1O = typeof(string).GetMethod("Format", new Type[]
		{
			typeof(string),
			typeof(object)
		});
		private static readonly MethodInfo _convertChangeType = typeof(Convert).GetMethod("ChangeType", BindingFlags.Static | BindingFlags.Public, null, new Type[]
		{
			typeof(object),
			typeof(TypeCode),
			typeof(IFormatProvider)
		}, null);
		private static readonly MethodInfo _cultureInfoGetInvariantCulture = typeof(CultureInfo).GetProperty("InvariantCulture", BindingFlags.Static | BindingFlags.Public).GetGetMethod();
		private static readonly ConstructorInfo _argumentException = typeof(ArgumentException).GetConstructor(new Type[]
		{
			typeof(string),
			typeof(string)
		});
		private static readonly ConstructorInfo _argumentNullException = typeof(ArgumentNullException).GetConstructor(new Type[]
		{
			typeof(string)
		});
		private static readonly ConstructorInfo _invalidCastException = typeof(InvalidCastException).GetConstructor(new Type[]
		{
			typeof(string)
		});
		/// <summary>
		/// Target types accepted by AreConvertible, read once from the static ConvertTypes member
		/// of Convert.
		/// </summary>
		private static readonly Type[] _convertTypes = (Type[])PropAccessor.GetProp(typeof(Convert), "ConvertTypes", true).GetValue(null);
		public Type ReflectedType
		{
			get;
			private set;
		}
		public string Name
		{
			get;
			protected set;
		}
		protected MemberInfo TargetMember
		{
			get;
			set;
		}
		protected bool IsStatic
		{
			get;
			set;
		}
		protected Type InstanceParameterType
		{
			get;
			set;
		}
		/// <summary>
		/// Rejects a null type, a null name and an empty name, so every accessor has a usable
		/// ReflectedType and Name.
		/// </summary>
		protected MemberAccessor(Type reflectedType, string name)
		{
			if (reflectedType == null)
			{
				throw new ArgumentNullException("reflectedType");
			}
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (name == "")
			{
				throw new ArgumentException("Empty member name", "name");
			}
			this.ReflectedType = reflectedType;
			this.Name = name;
		}
		/// <summary>
		/// Searches for a property first (static or instance, any visibility, case-insensitive,
		/// including inherited static members), then a field, then recurses into each interface, so
		/// the first match wins. On failure both out values are null.
		/// </summary>
		protected static bool FindFieldOrProperty(Type type, string name, out FieldInfo fld, out PropertyInfo prop)
		{
			prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy);
			fld = null;
			if (prop != null)
			{
				return true;
			}
			fld = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (fld != null)
			{
				return true;
			}
			Type[] array = type.GetInterfaces();
			for (int i = 0; i < array.Length; i++)
			{
				Type type2 = array[i];
				if (MemberAccessor.FindFieldOrProperty(type2, name, out fld, out prop))
				{
					bool result = true;
					return result;
				}
			}
			return false;
		}
		private static DynamicMethod CreateMethod(Type type, string name, Type returnType, Type[] parameterTypes)
		{
			// The method is static, is tied to the reflected type's module, and skips visibility
			// checks, so the emitted IL can reach non-public members.
			return new DynamicMethod(name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static, CallingConventions.Standard, returnType, parameterTypes, type.Module, true);
		}
		protected DynamicMethod CreateMethod(string name, Type returnType, Type[] parameterTypes)
		{
			return MemberAccessor.CreateMethod(this.ReflectedType, name, returnType, parameterTypes);
		}
		/// <summary>
		/// Static members take no instance, so nothing is emitted. Otherwise argument 0 is loaded
		/// as "instance" and converted from InstanceParameterType to ReflectedType.
		/// </summary>
		protected void GenerateLoadInstance(ILGenerator gen)
		{
			if (this.IsStatic)
			{
				return;
			}
			MemberAccessor.GenerateLoadArg(gen, 0, "instance", this.InstanceParameterType, this.ReflectedType, false);
		}
		/// <summary>
		/// Leaves one value of targetType on the stack. Value-type parameters are loaded by
		/// address, and ldarga.s limits the position to a byte. For reference parameters, a null
		/// argument throws ArgumentNullException with paramName. A mismatching type then gets a
		/// runtime type check before the cast.
		/// </summary>
		protected static void GenerateLoadArg(ILGenerator gen, int paramPosition, string paramName, Type parameterType, Type targetType, bool allowNulls = false)
		{
			Label label = gen.DefineLabel();
			if (parameterType.IsValueType)
			{
				gen.Emit(OpCodes.Ldarga_S, (byte)paramPosition);
			}
			else
			{
				MemberAccessor.GenerateLoadArg(gen, paramPosition);
				if (!allowNulls || (!parameterType.IsValueType && targetType.IsValueType))
				{
					Label label2 = gen.DefineLabel();
					Label label3 = gen.DefineLabel();
					gen.Emit(OpCodes.Ldnull);
					// Beq consumes the loaded argument, so it is loaded again after the check.
					gen.Emit(OpCodes.Beq, label2);
					gen.Emit(OpCodes.Br, label3);
					gen.MarkLabel(label2);
					if (allowNulls && !targetType.IsValueType)
					{
						gen.Emit(OpCodes.Ldnull);
						gen.Emit(OpCodes.Br, label);
					}
					else
					{
						gen.Emit(OpCodes.Ldstr, paramName);
						gen.Emit(OpCodes.Newobj, MemberAccessor._argumentNullException);
						gen.Emit(OpCodes.Throw);
					}
					gen.MarkLabel(label3);
					MemberAccessor.GenerateLoadArg(gen, paramPosition);
				}
				if (parameterType != targetType)
				{
					MemberAccessor.GenerateCheckParamType(gen, paramPosition, paramName, targetType);
				}
			}
			if (parameterType != targetType)
			{
				MemberAccessor.GenerateCast(gen, parameterType, targetType);
			}
			gen.MarkLabel(label);
		}
		/// <summary>
		/// Uses the short ldarg forms for positions 0 to 3 and the general form above that.
		/// </summary>
		private static void GenerateLoadArg(ILGenerator gen, int paramPosition)
		{
			switch (paramPosition)
			{
			case 0:
				gen.Emit(OpCodes.Ldarg_0);
				break;
			case 1:
				gen.Emit(OpCodes.Ldarg_1);
				break;
			case 2:
				gen.Emit(OpCodes.Ldarg_2);
				break;
			case 3:
				gen.Emit(OpCodes.Ldarg_3);
				break;
			default:
				gen.Emit(OpCodes.Ldarg, (short)paramPosition);
				break;
			}
		}
		/// <summary>
		/// Expects the argument already on the stack and consumes it, leaving the argument on the
		/// stack again when the check passes. Null passes straight through. Otherwise isinst
		/// followed by cgt.un against null yields 1 when the value is an expectedType.
		/// </summary>
		private static void GenerateCheckParamType(ILGenerator gen, int paramPosition, string paramName, Type expectedType)
		{
			Label label = gen.DefineLabel();
			gen.Emit(OpCodes.Ldnull);
			gen.Emit(OpCodes.Beq, label);
			MemberAccessor.GenerateLoadArg(gen, paramPosition);
			gen.Emit(OpCodes.Isinst, expectedType);
			gen.Emit(OpCodes.Ldnull);
			gen.Emit(OpCodes.Cgt_Un);
			gen.Emit(OpCodes.Brtrue_S, label);
			// The doubled braces survive this compile-time Format as {0}, which is filled at run
			// time with the argument's actual type. For paramName "value" and Int32 the text
			// becomes: The value of the parameter "value" of type {0} cannot be converted to
			// System.Int32.
			string value = string.Format("The value of the parameter \"{0}\" of type {{0}} cannot be converted to {1}", paramName, expectedType.FullName);
			gen.Emit(OpCodes.Ldstr, value);
			MemberAccessor.GenerateLoadArg(gen, paramPosition);
			gen.Emit(OpCodes.Call, MemberAccessor._objectGetType);
			gen.Emit(OpCodes.Call, MemberAccessor._stringFormat1O);
			gen.Emit(OpCodes.Ldstr, paramName);
			gen.Emit(OpCodes.Newobj, MemberAccessor._argumentException);
			gen.Emit(OpCodes.Throw);
			gen.MarkLabel(label);
			MemberAccessor.GenerateLoadArg(gen, paramPosition);
		}
		/// <summary>
		/// Tries cheaper conversions first: identity, then plain assignment or boxing, then enum to
		/// underlying type, then Convert.ChangeType, then castclass, and finally unboxing. A pair
		/// that matches none of these throws while the IL is being generated, not when it runs.
		/// </summary>
		protected static void GenerateCast(ILGenerator gen, Type fromType, Type toType)
		{
			toType = MemberAccessor.ResolveByRefType(toType);
			if (toType == fromType)
			{
				return;
			}
			// A void on either side pushes null as the result.
			if (fromType == typeof(void) || toType == typeof(void))
			{
				gen.Emit(OpCodes.Ldnull);
				return;
			}
			bool flag = toType.IsAssignableFrom(fromType);
			if (flag)
			{
				if (fromType.IsValueType == toType.IsValueType)
				{
					return;
				}
				if (fromType.IsValueType && !toType.IsValueType)
				{
					gen.Emit(OpCodes.Box, fromType);
					return;
				}
			}
			// An enum and its underlying type share a representation, so an int-based enum to int
			// needs no instruction.
			Type underlyingType = fromType.IsEnum ? Enum.GetUnderlyingType(fromType) : fromType;
			Type underlyingType2 = toType.IsEnum ? Enum.GetUnderlyingType(toType) : toType;
			if (underlyingType == underlyingType2)
			{
				return;
			}
			if (MemberAccessor.TryGenerateConversion(gen, fromType, toType))
			{
				return;
			}
			if (!fromType.IsValueType && !toType.IsValueType && toType.IsSubclassOf(fromType))
			{
				gen.Emit(OpCodes.Castclass, toType);
				return;
			}
			// A reference-to-value conversion stores the value in a local so it can be
			// null-checked and then reloaded for unbox.any. A null value throws
			// InvalidCastException at run time instead of failing inside the unbox.
			if (!fromType.IsValueType && toType.IsValueType)
			{
				LocalBuilder local = gen.DeclareLocal(fromType);
				gen.Emit(OpCodes.Stloc, local);
				Label label = gen.DefineLabel();
				Label label2 = gen.DefineLabel();
				gen.Emit(OpCodes.Ldloc, local);
				gen.Emit(OpCodes.Ldnull);
				gen.Emit(OpCodes.Beq, label2);
				gen.Emit(OpCodes.Br, label);
				gen.MarkLabel(label2);
				string value = string.Format("Cannot cast null reference of type {0} to {1}", fromType, toType);
				gen.Emit(OpCodes.Ldstr, value);
				gen.Emit(OpCodes.Newobj, MemberAccessor._invalidCastException);
				gen.Emit(OpCodes.Throw);
				gen.MarkLabel(label);
				gen.Emit(OpCodes.Ldloc, local);
				gen.Emit(OpCodes.Unbox_Any, toType);
				return;
			}
			throw new ArgumentException(string.Format("Cannot cast {0} to {1}", fromType, toType));
		}
		/// <summary>
		/// Answers whether GenerateCast can handle the pair, using the same order of checks. A
		/// reference-to-value pair is accepted without knowing the runtime value.
		/// </summary>
		protected static bool CanAssignOrCast(Type fromType, Type toType)
		{
			if (toType.IsByRef && !toType.IsArray)
			{
				toType = (toType.GetElementType() ?? toType);
			}
			if (toType == fromType)
			{
				return true;
			}
			if (fromType == typeof(void) || toType == typeof(void))
			{
				return true;
			}
			bool flag = toType.IsAssignableFrom(fromType);
			if (flag)
			{
				return fromType.IsValueType == toType.IsValueType || (fromType.IsValueType && !toType.IsValueType);
			}
			Type underlyingType = fromType.IsEnum ? Enum.GetUnderlyingType(fromType) : fromType;
			Type underlyingType2 = toType.IsEnum ? Enum.GetUnderlyingType(toType) : toType;
			if (underlyingType == underlyingType2)
			{
				return true;
			}
			if (MemberAccessor.AreConvertible(fromType, toType))
			{
				return true;
			}
			if (!fromType.IsValueType && !toType.IsValueType && toType.IsSubclassOf(fromType))
			{
				return true;
			}
			if (!fromType.IsValueType && toType.IsValueType)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Maps a by-ref type such as Int32&amp; to Int32 and returns any other type unchanged.
		/// </summary>
		protected static Type ResolveByRefType(Type type)
		{
			if (!type.IsByRef || type.IsArray)
			{
				return type;
			}
			return type.GetElementType() ?? type;
		}
		/// <summary>
		/// Requires the source to implement IConvertible and the target to be one of the cached
		/// convert types.
		/// </summary>
		private static bool AreConvertible(Type fromType, Type toType)
		{
			return Array.IndexOf<Type>(fromType.GetInterfaces(), typeof(IConvertible)) != -1 && Array.IndexOf<Type>(MemberAccessor._convertTypes, toType) != -1;
		}
		/// <summary>
		/// ChangeType takes an object, so a value-type source is boxed first. The TypeCode of the
		/// target and the invariant culture follow as the other two arguments. A value-type result
		/// is unboxed, and a reference result is left as returned.
		/// </summary>
		private static bool TryGenerateConversion(ILGenerator gen, Type fromType, Type toType)
		{
			if (!MemberAccessor.AreConvertible(fromType, toType))
			{
				return false;
			}
			if (fromType.IsValueType)
			{
				gen.Emit(OpCodes.Box, fromType);
			}
			gen.Emit(OpCodes.Ldc_I4, (int)Type.GetTypeCode(toType));
			gen.Emit(OpCodes.Call, MemberAccessor._cultureInfoGetInvariantCulture);
			gen.Emit(OpCodes.Call, MemberAccessor._convertChangeType);
			if (toType.IsValueType)
			{
				gen.Emit(OpCodes.Unbox_Any, toType);
			}
			return true;
		}
		/// <summary>
		/// Each argument adds "_" plus its text. Types add their full name with '.' and '+'
		/// replaced by '_', so ("get", typeof(Version)) gives "_get_System_Version". A type without
		/// a full name is named anonymous_type_ plus the counter.
		/// </summary>
		protected static string GetDynamicMethodName(params object[] args)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (object current in args)
			{
				stringBuilder.Append("_");
				Type type = current as Type;
				if (type != null)
				{
					string text = type.FullName;
					if (text.IsNullOrEmpty())
					{
						Interlocked.Increment(ref MemberAccessor._nonameTypeNum);
						text = "anonymous_type_" + MemberAccessor._nonameTypeNum;
					}
					else
					{
						text = text.Replace('.', '_').Replace('+', '_');
					}
					stringBuilder.Append(text);
				}
				else
				{
					stringBuilder.Append(current);
				}
			}
			return stringBuilder.ToString();
		}
	}
}
