namespace BraneDor.Core.Extensions
{
	/// <summary>
	/// The call that MethodResolver compiles: the instance (null for a static method) and the argument.
	/// </summary>
	public delegate object MethodResolverMethod(object instance, object param);

	public delegate TResult MethodResolverMethod<in TInstance, in TParam, out TResult>(TInstance instance, TParam param);

	public delegate void MethodResolverMethod<in TInstance, in TParam>(TInstance instance, TParam param);
}
