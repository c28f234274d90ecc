/*
 * Enumerations of display choices: how collections, enums, methods, restricted values and text
 * fields are drawn, where and how severe help is, and inspector detail level.
 */
namespace AdvancedInspector
{
	public enum CollectionDisplay
	{
		List,
		DropDown,
		Button,
	}

	public enum EnumDisplay
	{
		DropDown,
		Button,
		Checkbox,
	}

	public enum HelpPosition
	{
		After,
		Before
	}

	public enum HelpType
	{
		None,
		Info,
		Warning,
		Error,
	}

	public enum InspectorLevel
	{
		Basic,
		Advanced,
		Debug,
	}

	public enum MethodDisplay
	{
		Button,
		Invoke,
	}

	public enum RestrictDisplay
	{
		DropDown,
		Toolbox,
		Button,
	}

	public enum TextFieldType
	{
		Standard,
		Password,
		Area,
		Tag,
		File,
		Folder,
	}
}
