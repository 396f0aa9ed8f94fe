// Stands in for Visual Studio .NET 2003's VCProjectEngine API, which can't run here:
// plain classes that hold what the host read from a .vcproj, with only what the ABD add-in calls.
namespace Microsoft.VisualStudio.VCProjectEngine
{
	using System.Collections.Generic;

	/// <summary>Named items of a C++ project: its configurations, or a configuration's tools.</summary>
	public class IVCCollection
	{
		public readonly Dictionary<string, object> Items = new Dictionary<string, object>();

		/// <summary>The item of that name ("Release|Win32", "VCLinkerTool"), null where none is held.</summary>
		public object Item(object index)
		{
			object item;
			Items.TryGetValue((string)index, out item);
			return item;
		}
	}

	/// <summary>A C++ project.</summary>
	public class VCProject
	{
		public string ItemName;
		public IVCCollection Configurations = new IVCCollection();
	}

	/// <summary>A configuration of a C++ project, such as "Release|Win32".</summary>
	public class VCConfiguration
	{
		public IVCCollection Tools = new IVCCollection();
	}

	/// <summary>The linker of a configuration.</summary>
	public class VCLinkerTool
	{
		public string AdditionalDependencies;
	}
}
