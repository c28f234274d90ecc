/*
 * Contract exposing an array of Unity objects through a Preview property.
 */
using System;
using UnityEngine;

namespace AdvancedInspector
{
	public interface IPreview
	{
		UnityEngine.Object[] Preview { get; }
	}
}
