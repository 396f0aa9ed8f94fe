namespace ABDAddin.Tests
{
	using System;
	using System.Collections.Generic;
	using EnvDTE;
	using Extensibility;
	using Microsoft.Office.Core;
	using Xunit;

	public class ConnectTests
	{
		static readonly string[] CommandNames = { "SetDependencies", "ProjectsGraphs", "SingleProjectGraphExplorer", "SingleProjectGraphClassView", "SolutionGraph" };

		static List<string> Captions(CommandBar bar)
		{
			List<string> captions = new List<string>();
			foreach (CommandBarControl control in bar.Controls)
				captions.Add(control.Caption);
			return captions;
		}

		[Fact]
		public void LoadingMakesTheCommandsAndMenusAndUnloadingRemovesThem()
		{
			DTE dte = new DTE();
			foreach (string bar in new[] { "Tools", "Solution", "Project", "Class View Project" })
				dte.CommandBars.Add(bar);
			Connect connect = new Connect();
			AddIn addIn = new AddIn();
			addIn.ProgID = "ABDAddin.Connect";
			Array custom = new object[0];

			connect.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);

			List<string> names = new List<string>();
			foreach (Command command in dte.Commands)
				names.Add(command.Name);
			Assert.Equal(Array.ConvertAll(CommandNames, name => "ABDAddin.Connect." + name), names);
			string[] menu = { "Set Build Dependencies", "ABD Projects Graphs", "ABD Sln Graph" };
			CommandBarPopup tools = Assert.IsType<CommandBarPopup>(Assert.Single(dte.CommandBars["Tools"].Controls));
			Assert.Equal("ABD Add-in...", tools.Caption);
			Assert.Equal(menu, Captions(tools.CommandBar));
			CommandBarPopup solution = Assert.IsType<CommandBarPopup>(Assert.Single(dte.CommandBars["Solution"].Controls));
			Assert.Equal("ABD Add-in...", solution.CommandBar.Name);
			Assert.Equal(new[] { menu[0], menu[2], menu[1] }, Captions(solution.CommandBar));
			Assert.Equal(new[] { "ABD Project Graph" }, Captions(dte.CommandBars["Project"]));
			Assert.Equal(new[] { "ABD Project Graph" }, Captions(dte.CommandBars["Class View Project"]));
			foreach (string name in names)
			{
				vsCommandStatus status = 0;
				object text = null;
				connect.QueryStatus(name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
				Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, status);
			}

			connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);

			Assert.Empty(dte.Commands);
			Assert.Empty(dte.CommandBars["Project"].Controls);
		}
	}
}
