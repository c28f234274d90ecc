/*
 * Attribute contract: method name, template type, delegate list; generic form adds index-based
 * Invoke returning T.
 */
using System;
using System.Collections.Generic;

namespace AdvancedInspector
{
	public interface IRuntimeAttribute
	{
		string MethodName { get; }
		Type Template { get; }

		List<Delegate> Delegates { get; set; }
	}

	public interface IRuntimeAttribute<T> : IRuntimeAttribute
	{
		T Invoke(int index);
	}
}
