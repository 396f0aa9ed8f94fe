// Stands in for the Office command bars (Microsoft.Office.Core) of Visual Studio .NET 2003, which can't run here:
// plain classes that hold the host's menus, with only what the ABD add-in and the host call.
namespace Microsoft.Office.Core
{
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>The kinds of control that the add-in puts into a bar.</summary>
	public enum MsoControlType
	{
		msoControlPopup
	}

	/// <summary>The host's command bars, by name.</summary>
	public class _CommandBars : IEnumerable
	{
		private readonly List<CommandBar> bars = new List<CommandBar>();

		public CommandBar this[object index]
		{
			get { return bars.Find(delegate(CommandBar bar) { return bar.Name == (string)index; }); }
		}

		/// <summary>Makes a bar of the host's.</summary>
		public CommandBar Add(string name)
		{
			CommandBar bar = new CommandBar();
			bar.Name = name;
			bars.Add(bar);
			return bar;
		}

		public IEnumerator GetEnumerator()
		{
			return bars.GetEnumerator();
		}
	}

	/// <summary>The host's command bars.</summary>
	public class CommandBars : _CommandBars
	{
	}

	/// <summary>A menu, a toolbar or a context menu.</summary>
	public class CommandBar
	{
		public string Name;
		public bool Enabled;
		public CommandBarControls Controls = new CommandBarControls();
	}

	/// <summary>The controls of a bar, in their order.</summary>
	public class CommandBarControls : IEnumerable
	{
		private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

		public int Count
		{
			get { return controls.Count; }
		}

		/// <summary>Puts a popup at the 1-based position Before.</summary>
		public CommandBarControl Add(MsoControlType Type, object Id, object Parameter, object Before, object Temporary)
		{
			return Insert(new CommandBarPopup(), (int)Before);
		}

		internal CommandBarControl Insert(CommandBarControl control, int position)
		{
			controls.Insert(position - 1, control);
			control.Parent = this;
			return control;
		}

		internal void Remove(CommandBarControl control)
		{
			controls.Remove(control);
		}

		public IEnumerator GetEnumerator()
		{
			return controls.GetEnumerator();
		}
	}

	/// <summary>An item of a bar.</summary>
	public class CommandBarControl
	{
		public string Caption;
		public bool Visible;
		public bool BeginGroup;
		internal CommandBarControls Parent;
	}

	/// <summary>An item of a bar that opens a bar of its own.</summary>
	public class CommandBarPopup : CommandBarControl
	{
		public CommandBar CommandBar = new CommandBar();
	}
}
