namespace AdvancedInspector
{
	/// <summary>
	/// Interface to retrieve additional methods for a component instanced by the Advanced Inspector
	/// </summary>
	public interface IInspectorRunning
	{
		/// <summary>
		/// Extra GUI drawn above and below the component in the inspector.
		/// </summary>
		void OnHeaderGUI();

		void OnFooterGUI();
	}
}
