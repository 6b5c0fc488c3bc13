using System.Collections.Generic;

namespace BraneDor.Core.Utilities
{
	/// <summary>
	/// Named items of the current context; Factory keeps context-cacheable instances in them.
	/// </summary>
	[DefaultImplementation(typeof(ContextItems))]
	public interface IContextItems
	{
		object this[string key] { get; set; }
	}

	/// <summary>
	/// Context items of the current thread: every ContextItems made on one thread sees the same items.
	/// </summary>
	public class ContextItems : IContextItems
	{
		[System.ThreadStatic]
		private static Dictionary<string, object> _items;

		public object this[string key]
		{
			get
			{
				object value;
				return _items != null && _items.TryGetValue(key, out value) ? value : null;
			}
			set { (_items ?? (_items = new Dictionary<string, object>()))[key] = value; }
		}
	}
}
