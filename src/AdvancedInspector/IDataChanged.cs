/*
 * Contract for objects announcing changes through a parameterless OnDataChanged event.
 */
namespace AdvancedInspector
{
	public interface IDataChanged
	{
		void DataChanged();
		event GenericEventHandler OnDataChanged;
	}
}
