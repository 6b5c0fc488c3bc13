/*
 * Creates an IDocument by asking each loaded document module in turn to open the given value. It
 * returns the first non-null result, or null when no module accepts the value. Module prototypes
 * load on the first call and are shared by all callers. The lock serializes both loading and
 * creation, and loading is retried while the list is still empty.
 */
using System.Collections.Generic;

using BraneDor.Factory;
using BraneDor.Document;

using System;

namespace BraneDor.Document.Factory
{

	public class DocumentFactory
		: FactoryBase<IDocument>
	{

		private readonly static List<IDocument> Types = new List<IDocument>();

		public static IDocument NewInstance(object value, bool pocketMode = false, bool withOutCryptoService = false)
		{
			lock (Types)
			{
				var module = typeof(IDocument).Name;

				if (Types.Count == 0)
					foreach (var item in LoadModule("BraneDor.Document.*.dll", module, true))
						Types.Add((IDocument)Activator.CreateInstance(item));

				Logger.WriteInfo("Types.Count " + Types.Count);

				foreach (var doc in Types)
				{
					Logger.WriteInfo("document = " + doc.GetType().Name);
					var rtn = doc.NewInstance(value, pocketMode, withOutCryptoService);
					if (rtn != null)
						return rtn;
				}

				return null;
			}
		}

	}

}
