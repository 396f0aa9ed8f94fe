// Stands in for Visual Studio .NET 2003, which can't run here: it opens a VS 2003 solution, loads the ABD add-in
// as the host does, runs one of its commands or shows its Options page, and prints what the host would show.
namespace DevEnv
{
	using System;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using System.Xml;
	using ABDAddin;
	using EnvDTE;
	using Extensibility;
	using Microsoft.Office.Core;
	using Microsoft.VisualStudio.VCProjectEngine;
	using Microsoft.Win32;

	/// <summary>The host's part: mono DevEnv.exe solution.sln [command [project] | Options]</summary>
	public class Host
	{
		public const string SolutionExplorer = "{3AE79031-E1BC-11D0-8F78-00A0C9110057}";
		public const string ClassView = "{C9C0AE26-AA77-11D2-B3F0-0000F87570EE}";
		private static readonly string[] Bars = { "Tools", "Solution", "Project", "Class View Project" };

		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: mono DevEnv.exe <solution.sln> [SetDependencies | ProjectsGraphs | SingleProjectGraphExplorer <project> | SingleProjectGraphClassView <project> | SolutionGraph | Options]");
				return 1;
			}
			CreateOptionsKey();
			DTE dte = Open(args[0]);
			Connect connect = Load(dte);
			foreach (string bar in Bars)
			{
				Console.WriteLine(bar);
				Print(dte.CommandBars[bar], "  ");
			}

			if (args.Length > 1 && args[1] == "Options")
				ShowOptions(dte);
			else if (args.Length > 1)
			{
				Select(dte, args.Length > 2 ? args[2] : null);
				Run(connect, args[1]);
				foreach (BuildDependency dependency in dte.Solution.SolutionBuild.BuildDependencies)
				{
					string[] required = dependency.RequiredProjects.ConvertAll(delegate(Project p) { return p.UniqueName; }).ToArray();
					Console.WriteLine(dependency.Project.UniqueName + " depends on: " + string.Join(" ", required));
				}
			}

			Array custom = new object[0];
			connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			return 0;
		}

		/// <summary>Makes the add-in's options key, as its setup does.</summary>
		public static void CreateOptionsKey()
		{
			Registry.LocalMachine.CreateSubKey(RegistryData.REGISTRY_KEY).Close();
		}

		/// <summary>Makes the host's bars and windows, and opens the solution: its C++ projects read from their .vcproj.</summary>
		public static DTE Open(string solutionPath)
		{
			DTE dte = new DTE();
			foreach (string bar in Bars)
				dte.CommandBars.Add(bar);
			dte.Windows.Kinds[SolutionExplorer] = new Window();
			dte.Windows.Kinds[SolutionExplorer].Object = new UIHierarchy();
			dte.Windows.Kinds[ClassView] = new Window();

			dte.Solution.FullName = Path.GetFullPath(solutionPath);
			string folder = Path.GetDirectoryName(dte.Solution.FullName);
			foreach (Match line in Regex.Matches(File.ReadAllText(solutionPath), "^Project\\(\"[^\"]*\"\\) = \"([^\"]*)\", \"([^\"]*)\"", RegexOptions.Multiline))
			{
				Project project = new Project();
				project.Name = line.Groups[1].Value;
				project.UniqueName = line.Groups[2].Value;
				if (project.UniqueName.EndsWith(".vcproj"))
					project.Object = ReadVCProject(Path.Combine(folder, project.UniqueName.Replace('\\', Path.DirectorySeparatorChar)));
				AddProject(dte.Solution, project);
			}
			return dte;
		}

		public static void AddProject(Solution solution, Project project)
		{
			solution.Projects.Add(project);
			solution.SolutionBuild.BuildDependencies.Add(new BuildDependency(solution.Projects, project));
		}

		private static VCProject ReadVCProject(string path)
		{
			XmlDocument document = new XmlDocument();
			document.Load(path);
			VCProject project = new VCProject();
			project.ItemName = document.DocumentElement.GetAttribute("Name");
			foreach (XmlElement configurationElement in document.SelectNodes("/VisualStudioProject/Configurations/Configuration"))
			{
				VCConfiguration configuration = new VCConfiguration();
				foreach (XmlElement tool in configurationElement.SelectNodes("Tool"))
				{
					string name = tool.GetAttribute("Name");
					object item = name; // a tool that the add-in doesn't read
					if (name == "VCLinkerTool")
					{
						VCLinkerTool linker = new VCLinkerTool();
						linker.AdditionalDependencies = tool.GetAttribute("AdditionalDependencies");
						item = linker;
					}
					configuration.Tools.Items[name] = item;
				}
				project.Configurations.Items[configurationElement.GetAttribute("Name")] = configuration;
			}
			return project;
		}

		/// <summary>Loads the add-in at the host's start.</summary>
		public static Connect Load(DTE dte)
		{
			Connect connect = new Connect();
			AddIn addIn = new AddIn();
			addIn.ProgID = "ABDAddin.Connect";
			Array custom = new object[0];
			connect.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
			return connect;
		}

		private static void Print(CommandBar bar, string indent)
		{
			foreach (CommandBarControl control in bar.Controls)
			{
				Console.WriteLine(indent + control.Caption);
				CommandBarPopup popup = control as CommandBarPopup;
				if (popup != null)
					Print(popup.CommandBar, indent + "  ");
			}
		}

		/// <summary>Makes the project of that name the selection in Solution Explorer and in Class View; none where there is no such project.</summary>
		public static void Select(DTE dte, string name)
		{
			Project project = dte.Solution.Projects.Find(delegate(Project p) { return p.Name == name; });
			UIHierarchy explorer = (UIHierarchy)dte.Windows.Item(SolutionExplorer).Object;
			Window classView = dte.Windows.Item(ClassView);
			explorer.SelectedItems = new UIHierarchyItem[0];
			classView.ContextAttributes.Clear();
			if (project == null)
				return;

			UIHierarchyItem item = new UIHierarchyItem();
			item.Object = project;
			explorer.SelectedItems = new UIHierarchyItem[] { item };
			ContextAttribute keyword = new ContextAttribute();
			keyword.Name = "Keyword";
			keyword.Values = new object[] { name };
			classView.ContextAttributes.Add(keyword);
		}

		/// <summary>Runs the add-in's command as the host does: Exec only where QueryStatus says that it is enabled.</summary>
		public static void Run(Connect connect, string command)
		{
			string name = "ABDAddin.Connect." + command;
			vsCommandStatus status = 0;
			object text = null;
			connect.QueryStatus(name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
			{
				Console.WriteLine("The add-in offers no command " + name);
				return;
			}
			object varIn = null;
			object varOut = null;
			bool handled = false;
			connect.Exec(name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
		}

		/// <summary>Shows the add-in's page in a modal dialog with OK and Cancel, as Tools > Options does.</summary>
		public static void ShowOptions(DTE dte)
		{
			Environment.SetEnvironmentVariable("FONTCONFIG_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts.conf"));
			ABDAddinOptions page = new ABDAddinOptions();
			page.OnAfterCreated(dte);
			Form dialog = new Form();
			dialog.Text = "Options";
			dialog.ClientSize = new System.Drawing.Size(page.Width, page.Height + 40);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new System.Drawing.Point(page.Width - 170, page.Height + 8);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new System.Drawing.Point(page.Width - 85, page.Height + 8);
			dialog.Controls.AddRange(new Control[] { page, ok, cancel });
			dialog.AcceptButton = ok;
			dialog.CancelButton = cancel;
			if (dialog.ShowDialog() == DialogResult.OK)
				page.OnOK();
			else
				page.OnCancel();
			dialog.Dispose();
		}
	}
}
