namespace ABDAddin.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using DevEnv;
	using EnvDTE;
	using Extensibility;
	using Microsoft.Office.Core;
	using Xunit;

	/// <summary>The add-in's jobs, on a copy of example/Demo.sln with a project that isn't C++ beside its own, loaded as the start does.</summary>
	public class ConnectTests : IDisposable
	{
		/// <summary>
		/// A new folder for each test, since xUnit builds a new instance of the class for each
		/// test, and Dispose deletes it afterwards.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "ABDAddin.Tests." + Guid.NewGuid().ToString("N"));
		readonly DTE dte;
		readonly Connect connect;

		public ConnectTests()
		{
			string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example");
			foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
			{
				// The file's path below example, with its leading separator, appended to the
				// temporary folder, so the copy keeps the same layout of subfolders.
				string copy = folder + file.Substring(example.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			// Starts every test from an empty options key, so no value set by an earlier test
			// carries over.
			Options.Set();
			dte = Host.Open(Path.Combine(folder, "Demo.sln"));
			// Like any project that Open finds isn't a .vcproj, this one has no Object; the graphs
			// and dependencies below show that it is skipped.
			Project web = new Project();
			web.Name = "Web";
			web.UniqueName = @"Web\Web.csproj";
			Host.AddProject(dte.Solution, web);
			connect = Host.Load(dte);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		static string[] Captions(CommandBar bar)
		{
			return bar.Controls.Cast<CommandBarControl>().Select(control => control.Caption).ToArray();
		}

		string[] Required(string project)
		{
			// The unique names of the projects that the named project requires now; where no
			// project has that name, Find returns null and this throws.
			return dte.Solution.SolutionBuild.BuildDependencies.Find(d => d.Project.Name == project).RequiredProjects.Select(p => p.UniqueName).ToArray();
		}

		static string[] Files(string where, params string[] extensions)
		{
			// The names of the files directly in that folder, limited to the given extensions
			// where any are given, in ordinal order so that they compare with the sorted expected
			// arrays.
			return Directory.GetFiles(where).Where(f => extensions.Length == 0 || extensions.Contains(Path.GetExtension(f))).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
		}

		string[] Graphs()
		{
			// Only .png and .html files count, so the text files that a graph also writes don't
			// disturb the comparisons.
			return Files(folder, ".png", ".html");
		}

		[Fact]
		public void LoadingMakesTheCommandsAndMenusAndUnloadingRemovesThem()
		{
			string[] names = { "SetDependencies", "ProjectsGraphs", "SingleProjectGraphExplorer", "SingleProjectGraphClassView", "SolutionGraph" };
			// The commands must be made in this order, each named from the ProgID that Load gives
			// the add-in.
			Assert.Equal(names.Select(name => "ABDAddin.Connect." + name), dte.Commands.Cast<Command>().Select(command => command.Name));
			string[] menu = { "Set Build Dependencies", "ABD Projects Graphs", "ABD Sln Graph" };
			CommandBarPopup tools = Assert.IsType<CommandBarPopup>(Assert.Single(dte.CommandBars["Tools"].Controls));
			Assert.Equal("ABD Add-in...", tools.Caption);
			Assert.Equal(menu, Captions(tools.CommandBar));
			CommandBarPopup solution = Assert.IsType<CommandBarPopup>(Assert.Single(dte.CommandBars["Solution"].Controls));
			Assert.Equal("ABD Add-in...", solution.CommandBar.Name);
			// The Solution menu holds the same three items as Tools, but with the solution graph
			// second.
			Assert.Equal(new[] { menu[0], menu[2], menu[1] }, Captions(solution.CommandBar));
			Assert.Equal(new[] { "ABD Project Graph" }, Captions(dte.CommandBars["Project"]));
			Assert.Equal(new[] { "ABD Project Graph" }, Captions(dte.CommandBars["Class View Project"]));
			foreach (string name in names)
			{
				vsCommandStatus status = 0;
				object text = null;
				connect.QueryStatus("ABDAddin.Connect." + name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
				Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, status);
			}

			Array custom = new object[0];
			connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);

			// Unloading deletes each command, and with it each control that AddControl put in a
			// bar, and removes the popup from the Solution bar.
			Assert.Empty(dte.Commands);
			Assert.Empty(dte.CommandBars["Project"].Controls);
			Assert.Empty(dte.CommandBars["Solution"].Controls);
			// Loading again must give a single Solution menu with the same items, not one left
			// from the first load beside a new one.
			Host.Load(dte);
			Assert.Equal(new[] { menu[0], menu[2], menu[1] }, Captions(Assert.IsType<CommandBarPopup>(Assert.Single(dte.CommandBars["Solution"].Controls)).CommandBar));
		}

		[Fact]
		public void SetDependenciesSetsTheDirectProjectDependenciesInPlaceOfTheOldOnes()
		{
			// Gives the first project a dependency that SetDependencies has to drop.
			dte.Solution.SolutionBuild.BuildDependencies.Item(1).AddProject(@"Zip\Zip.vcproj");

			Host.Run(connect, "SetDependencies");

			// Only direct dependencies are set: App needs Demo Util, which needs Demo.Core, but
			// App is not given Demo.Core.
			Assert.Equal(new[] { @"Demo Util\Demo Util.vcproj" }, Required("App"));
			Assert.Equal(new[] { @"Demo.Core\Demo.Core.vcproj" }, Required("Demo Util"));
			Assert.Empty(Required("Demo.Core"));
		}

		[Theory]
		[InlineData("False")]
		[InlineData("True")]
		public void ProjectsGraphsDrawsEachCppProjectWithALinkerAndItsPageWhereTheOptionSaysSo(string pages)
		{
			Options.Set("ProjectsGraphs", pages);

			Host.Run(connect, "ProjectsGraphs");

			string[] projects = { "App", "Demo Util", "Demo.Core" };
			// Each C++ project gets two graphs, and Web gets none. With the option True, each
			// project also gets a page, which is navigated to in project order and shows its graph
			// by the .png's name.
			string[] graphs = projects.SelectMany(p => new[] { p + "_ExtLibGraph.png", p + "_RequiredBy.png" }).ToArray();
			string[] html = pages == "True" ? projects.Select(p => p + "_ExtLibGraph.html").ToArray() : new string[0];
			Assert.Equal(graphs.Concat(html).OrderBy(f => f, StringComparer.Ordinal), Graphs());
			Assert.Equal(html.Select(f => Path.Combine(folder, f)), dte.ItemOperations.Navigated);
			Assert.All(html, f => Assert.Contains("<img src=\"" + Path.ChangeExtension(f, ".png") + "\"", File.ReadAllText(Path.Combine(folder, f))));
		}

		[Theory]
		[InlineData("SingleProjectGraphExplorer")]
		[InlineData("SingleProjectGraphClassView")]
		public void ProjectGraphDrawsTheSelectedProjectOnly(string command)
		{
			// Selects Demo Util in both Solution Explorer and Class View, so either command finds
			// it.
			Host.Select(dte, "Demo Util");

			Host.Run(connect, command);

			// A page is written and opened here even though ProjectsGraphs is left at its default.
			Assert.Equal(new[] { "Demo Util_ExtLibGraph.html", "Demo Util_ExtLibGraph.png", "Demo Util_RequiredBy.png" }, Graphs());
			Assert.Equal(new[] { Path.Combine(folder, "Demo Util_ExtLibGraph.html") }, dte.ItemOperations.Navigated);
		}

		[Fact]
		public void SolutionGraphDrawsTheDirectProjectDependencies()
		{
			Host.Run(connect, "SolutionGraph");

			Assert.Equal(new[] { "Demo_sln.html", "Demo_sln.png" }, Graphs());
			Assert.Equal(new[] { Path.Combine(folder, "Demo_sln.html") }, dte.ItemOperations.Navigated);
			string graph = File.ReadAllText(Path.Combine(folder, "fullgraph.txt"));
			// The quoted edges show direct dependencies only; App -> Demo.Core would be the
			// transitive one.
			Assert.Contains("\"App\" -> \"Demo Util\"", graph);
			Assert.Contains("\"Demo Util\" -> \"Demo.Core\"", graph);
			Assert.DoesNotContain("\"App\" -> \"Demo.Core\"", graph);
		}

		[Fact]
		public void ConfigurationOptionPicksWhoseLibrariesAreRead()
		{
			Options.Set("Configuration", "Debug|Win32");

			Host.Run(connect, "SetDependencies");

			// In Debug|Win32, App is found to require Demo.Core rather than Demo Util, so the
			// option decides which configuration's linker is read.
			Assert.Equal(new[] { @"Demo.Core\Demo.Core.vcproj" }, Required("App"));
		}

		[Fact]
		public void OutputPathOptionPutsEveryFileThere()
		{
			string output = Directory.CreateDirectory(Path.Combine(folder, "graphs")).FullName;
			Options.Set("OutputPath", output);

			Host.Run(connect, "SolutionGraph");

			Assert.Equal(new[] { "Demo_sln.html", "Demo_sln.png", "fullgraph.txt", "lib.txt" }, Files(output));
			// Nothing is written beside the solution: its folder's own files are still only
			// Demo.sln, since the projects lie in subfolders.
			Assert.Equal(new[] { "Demo.sln" }, Files(folder));
		}
	}
}
