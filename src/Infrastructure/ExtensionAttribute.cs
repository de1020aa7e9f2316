/*
 * Declares the attribute that C# extension methods need when the framework does not provide it.
 */
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class ExtensionAttribute : Attribute
	{
		public ExtensionAttribute()
		{
		}
	}
}
