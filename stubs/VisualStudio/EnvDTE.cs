// Stands in for EnvDTE, the automation API of Visual Studio .NET 2003, which can't run here:
// plain classes that hold what the host puts in them, with only what the ABD add-in and the host call.
namespace EnvDTE
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Microsoft.Office.Core;

	/// <summary>Implemented by an add-in whose commands the host runs.</summary>
	public interface IDTCommandTarget
	{
		void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText);
		void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled);
	}

	/// <summary>Implemented by a page that the host shows in Tools > Options.</summary>
	public interface IDTToolsOptionsPage
	{
		void OnAfterCreated(DTE DTEObject);
		void GetProperties(ref object PropertiesObject);
		void OnOK();
		void OnCancel();
		void OnHelp();
	}

	[Flags]
	public enum vsCommandStatus
	{
		vsCommandStatusSupported = 1,
		vsCommandStatusEnabled = 2
	}

	public enum vsCommandStatusTextWanted
	{
		vsCommandStatusTextWantedNone
	}

	public enum vsCommandExecOption
	{
		vsCommandExecOptionDoDefault
	}

	public enum vsCommandBarType
	{
		vsCommandBarTypeMenu
	}

	public enum vsNavigateOptions
	{
		vsNavigateOptionsNewWindow
	}

	/// <summary>The host's root object.</summary>
	public class _DTE
	{
		public Commands Commands = new Commands();
		public _CommandBars CommandBars = new CommandBars();
		public Windows Windows = new Windows();
		public Solution Solution = new Solution();
		public StatusBar StatusBar = new StatusBar();
		public ItemOperations ItemOperations = new ItemOperations();
	}

	/// <summary>The host's root object.</summary>
	public class DTE : _DTE
	{
	}

	/// <summary>An add-in as the host loaded it.</summary>
	public class AddIn
	{
		public string ProgID;
	}

	/// <summary>The host's named commands.</summary>
	public class Commands : IEnumerable
	{
		private readonly List<Command> commands = new List<Command>();
		private readonly Dictionary<CommandBar, CommandBarPopup> bars = new Dictionary<CommandBar, CommandBarPopup>();

		/// <summary>Makes the command "ProgID.Name" of the add-in.</summary>
		public Command AddNamedCommand(AddIn AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue)
		{
			// The Bitmap, MSOButton, ContextUIGUIDs and disabled-flags arguments are ignored in
			// this stub; Visual Studio uses them for the button's image and the command's starting
			// state.
			Command command = new Command(this, AddInInstance.ProgID + "." + Name, ButtonText);
			commands.Add(command);
			return command;
		}

		/// <summary>Puts a popup of that name at the 1-based position of the parent bar and returns the popup's bar.
		/// The bar is permanent: it stays, and its name is taken, until RemoveCommandBar.</summary>
		public CommandBar AddCommandBar(string Name, vsCommandBarType Type, CommandBar CommandBarParent, int Position)
		{
			foreach (CommandBar bar in bars.Keys)
				if (bar.Name == Name)
					throw new ArgumentException("A command bar named " + Name + " is already there");
			CommandBarPopup popup = (CommandBarPopup)CommandBarParent.Controls.Add(MsoControlType.msoControlPopup, null, null, Position, false);
			popup.Caption = Name;
			popup.CommandBar.Name = Name;
			bars.Add(popup.CommandBar, popup);
			return popup.CommandBar;
		}

		/// <summary>Removes a bar that AddCommandBar made, with the popup that opens it.</summary>
		public void RemoveCommandBar(object CommandBar)
		{
			CommandBarPopup popup = bars[(CommandBar)CommandBar];
			popup.Parent.Remove(popup);
			bars.Remove(popup.CommandBar);
		}

		internal void Remove(Command command)
		{
			commands.Remove(command);
		}

		/// <summary>Enumerates a copy, so that a command can be deleted on the way.</summary>
		public IEnumerator GetEnumerator()
		{
			return commands.ToArray().GetEnumerator();
		}
	}

	/// <summary>A named command and the controls that show it.</summary>
	public class Command
	{
		public readonly string Name;
		private readonly string buttonText;
		private readonly Commands commands;
		private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

		internal Command(Commands commands, string name, string buttonText)
		{
			this.commands = commands;
			this.Name = name;
			this.buttonText = buttonText;
		}

		/// <summary>Puts a control captioned with the button text at the 1-based position of the owner bar.</summary>
		public CommandBarControl AddControl(CommandBar Owner, int Position)
		{
			CommandBarControl control = new CommandBarControl();
			control.Caption = buttonText;
			controls.Add(control);
			return Owner.Controls.Insert(control, Position);
		}

		/// <summary>Removes the command and its controls.</summary>
		public void Delete()
		{
			foreach (CommandBarControl control in controls)
				control.Parent.Remove(control);
			commands.Remove(this);
		}
	}

	/// <summary>The host's windows, by kind.</summary>
	public class Windows
	{
		public readonly Dictionary<string, Window> Kinds = new Dictionary<string, Window>();

		public Window Item(object index)
		{
			return Kinds[(string)index];
		}
	}

	/// <summary>A window of the host: what it shows, and its context attributes.</summary>
	public class Window
	{
		public object Object;
		public List<ContextAttribute> ContextAttributes = new List<ContextAttribute>();
	}

	public class ContextAttribute
	{
		public string Name;
		public object Values;
	}

	/// <summary>The tree of Solution Explorer.</summary>
	public class UIHierarchy
	{
		public object SelectedItems = new UIHierarchyItem[0];
	}

	public class UIHierarchyItem
	{
		public object Object;
	}

	/// <summary>The open solution.</summary>
	public class Solution
	{
		public string FullName;
		public Projects Projects = new Projects();
		public SolutionBuild SolutionBuild = new SolutionBuild();
	}

	/// <summary>The solution's projects, 1-based.</summary>
	public class Projects : List<Project>
	{
		public Project Item(object index)
		{
			// This stub takes only an int index; Visual Studio's Projects.Item also takes a
			// project name.
			return this[(int)index - 1];
		}
	}

	public class Project
	{
		public string Name;
		/// <summary>Its path relative to the solution, as the .sln writes it.</summary>
		public string UniqueName;
		/// <summary>A VCProject for a C++ project, else null.</summary>
		public object Object;
	}

	public class SolutionBuild
	{
		public BuildDependencies BuildDependencies = new BuildDependencies();
	}

	/// <summary>One BuildDependency per project, 1-based.</summary>
	public class BuildDependencies : List<BuildDependency>
	{
		public BuildDependency Item(object index)
		{
			return this[(int)index - 1];
		}
	}

	/// <summary>The projects that a project requires.</summary>
	public class BuildDependency
	{
		public readonly Project Project;
		public readonly List<Project> RequiredProjects = new List<Project>();
		private readonly Projects projects;

		public BuildDependency(Projects projects, Project project)
		{
			this.projects = projects;
			this.Project = project;
		}

		public void RemoveAllProjects()
		{
			RequiredProjects.Clear();
		}

		/// <summary>Requires the solution's project of that unique name.</summary>
		public void AddProject(string ProjectUniqueName)
		{
			RequiredProjects.Add(projects.Find(delegate(Project p) { return p.UniqueName == ProjectUniqueName; }));
		}
	}

	/// <summary>Where the host shows its status: each text on a line of standard output.</summary>
	public class StatusBar
	{
		private string text;

		public string Text
		{
			get { return text; }
			// This stub writes the text to standard output; Visual Studio shows it in its status
			// bar.
			set { text = value; Console.WriteLine(value); }
		}
	}

	/// <summary>Opens pages for the add-in: each on a line of standard output.</summary>
	public class ItemOperations
	{
		public readonly List<string> Navigated = new List<string>();

		public void Navigate(string FileName, vsNavigateOptions NewWindow)
		{
			// This stub ignores the NewWindow option and opens nothing; Visual Studio opens the
			// page.
			Navigated.Add(FileName);
			Console.WriteLine("Navigate: " + FileName);
		}
	}
}
