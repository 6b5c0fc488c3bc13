/*
 * Interface attribute naming the type to use as its default implementation, given either as a Type
 * or as a type name.
 */
using System;
namespace BraneDor.Core.Utilities
{
	[AttributeUsage(AttributeTargets.Interface, Inherited = false)]
	public sealed class DefaultImplementationAttribute : Attribute
	{
		private readonly Type _type;
		public DefaultImplementationAttribute(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			this._type = type;
		}
		public DefaultImplementationAttribute(string typeName)
		{
			// Passing true makes Type.GetType throw when the name cannot be resolved.
			this._type = Type.GetType(typeName, true);
		}
		public Type ImplementationType
		{
			get
			{
				return this._type;
			}
		}
	}
}
