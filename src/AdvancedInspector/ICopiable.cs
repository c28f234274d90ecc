namespace AdvancedInspector
{
	public interface ICopy
	{
		/// <summary>
		/// Copy the class to a destination class.
		/// </summary>
		/// <param name="destination"></param>
		/// <returns>Return a reference of the destination</returns>
		object Copy(object destination);
	}

	/// <summary>
	/// Copiable reports whether the destination's type matches, so a copy can be refused before
	/// Copy runs.
	/// </summary>
	public interface ICopiable
	{
		/// <summary>
		/// Check if copiable to the destination.
		/// </summary>
		/// <param name="destination"></param>
		/// <returns>Return true if type is matching</returns>
		bool Copiable(object destination);
	}
}
