/*
 * Turns the loaded solution's Visual C++ projects into a dependency model, then uses it to draw
 * Graphviz images and to rewrite the solution's build order. Every public command first calls
 * processDependencies. That method rebuilds allLib from each project's linker
 * AdditionalDependencies for the configuration named in the registry, matches those names against
 * the other projects, and prunes indirect links. The graph commands then write DOT text under
 * full_path, run dot.exe on it, and may open an HTML page that wraps the PNG. setBuildDependencies
 * replaces each project's build dependencies with the pruned list. full_path and allLib are shared
 * state, and only processDependencies assigns them.
 */
using System;
using EnvDTE;
using Microsoft.VisualStudio.VCProjectEngine;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Core;
using System.Diagnostics;

namespace ABDAddin
{
	/// <summary>
	/// The ABDAddinMainClass does all the work building the dependency tree,
	/// generating the graphs and setting the build dependencies of the solution.
	/// </summary>
	internal class ABDAddinMainClass
	{
		/// <summary>
		/// Always ends with a directory separator, because file names are appended to it directly.
		/// </summary>
		string full_path; //where files are located.
		/// <summary>
		/// Indexed by project position minus one; a slot is null for a project that is not Visual
		/// C++ or has no linker tool.
		/// </summary>
		LibClass[] allLib=null; //all the classes in the project
		EnvDTE.DTE dte=null; //the application class

		/// <summary>
		/// Works on the application that loaded the add-in.
		/// </summary>
		public ABDAddinMainClass(EnvDTE.DTE dte)
		{
			this.dte = dte;
		}

		/// <summary>
		/// Generate the graphics for the dependency tree.
		/// </summary>
		public void generateProjectsGraphs()
		{
			// Rebuilt on every call so the graphs reflect the current project settings; this call
			// also sets the full_path used below.
			processDependencies();

			if (dte == null)
			{
				return;
			}

			// Null entries are projects that processDependencies skipped.
			foreach (LibClass p in allLib)
			{
				if (p != null)
				{
					dte.StatusBar.Text = "\tGenerate Graph for " + p.name;

					// Any exception from the graphs or the HTML step is reported as a missing
					// Graphviz and ends the method, so later projects get no graphs and the final
					// status line is not written.
					try
					{
						p.processExtendedGraph(full_path);

						// The ProjectsGraphs registry value (default "false") decides whether an
						// HTML page is opened per project; it is read again on each pass, and text
						// that bool.Parse rejects lands in the catch below.
						bool createHTML = bool.Parse( 
							RegistryData.getLocalMachineRegistryValue( 
							RegistryData.REGISTRY_KEY, "ProjectsGraphs", "false"));

						if ( createHTML == true )
						{
							generateHTML( p.name + " Project", p.name + "_ExtLibGraph" );
						}
						// Produces <name>_RequiredBy.png, which shows the projects that keep this
						// one as a direct dependency.
						p.processParentGraph(full_path);
					}
					catch
					{
						MessageBox.Show("dot.exe of Graphviz does not seem to be installed in this computer",
							"ABD Add-in error",MessageBoxButtons.OK,MessageBoxIcon.Error);
						dte.StatusBar.Text="ABD Addin: Failed to generate graphs";
						return;
					}
				}
			}
			dte.StatusBar.Text = "Projects Graphs are in: " + full_path;
		}

		/// <summary>
		/// Does the same work for the single project whose name equals prj, but always creates the
		/// HTML page; if no project matches, nothing is drawn and the status bar keeps its earlier
		/// text.
		/// </summary>
		public void generateProjectGraph( string prj )
		{
			processDependencies();

			if (dte == null)
			{
				return;
			}

			foreach (LibClass p in allLib)
			{
				if (p != null)
				{
					if ( p.name == prj )
					{
						dte.StatusBar.Text = "\tGenerate Graph for " + p.name;

						try
						{
							p.processExtendedGraph(full_path);
							generateHTML( p.name + " Project", p.name + "_ExtLibGraph" );
							p.processParentGraph(full_path);
						}
						catch
						{
							MessageBox.Show("dot.exe of Graphviz does not seem to be installed in this computer",
								"ABD Add-in error",MessageBoxButtons.OK,MessageBoxIcon.Error);
							dte.StatusBar.Text="ABD Addin: Failed to generate graphs";
							// Leaving the loop here keeps the success message below from
							// overwriting the failure status.
							break;
						}
						dte.StatusBar.Text = prj + " Graph is in " + full_path + " folder";
						break;
					}
				}
			}

		}

		/// <summary>
		/// Matches on the DTE project's Name instead of a string; prj is read for every non-null
		/// entry, so it must not be null.
		/// </summary>
		public void generateProjectGraph( Project prj )
		{
			processDependencies();

			if (dte == null)
			{
				return;
			}

			foreach (LibClass p in allLib)
			{
				if (p != null)
				{
					if ( p.name == prj.Name )
					{
						dte.StatusBar.Text = "\tGenerate Graph for " + p.name;

						try
						{
							p.processExtendedGraph(full_path);
							generateHTML( p.name + " Project", p.name + "_ExtLibGraph" );
							p.processParentGraph(full_path);
						}
						catch
						{
							MessageBox.Show("dot.exe of Graphviz does not seem to be installed in this computer",
								"ABD Add-in error",MessageBoxButtons.OK,MessageBoxIcon.Error);
							dte.StatusBar.Text="ABD Addin: Failed to generate graphs";
							break;
						}
						dte.StatusBar.Text = prj.Name + " Graph is in " + full_path + " folder";
						break;
					}
				}
			}
		}

		/// <summary>
		/// Generate a graphic for the solution.
		/// </summary>
		public void generateSolutionGraph()
		{
			processDependencies();
			// full_path is set by processDependencies, so these two calls must stay in this order.
			generateFullGraph( full_path );
		}

		/// <summary>
		/// Set the dependencies for the projects in VC++
		/// </summary>
		public void setBuildDependencies()
		{
			processDependencies();
			// Reads the realDepends lists that the call above has just rebuilt.
			setSolutionBuildDependencies();
		}

		/// <summary>
		/// Process the libs in and make a tree of libraries which all depend on one another.
		/// This has to be run every time one of the commands is used, as we need an update on
		/// the latested version, which may have changed since the last time this was run.
		/// If we used a session cached version the results could mean we were processing old
		/// information which would be bad from a command line build perspective.
		/// </summary>
		private void processDependencies()
		{
			// The sentinel default {SolutionPath} means the folder that holds the solution file;
			// any other value is used as given, with a separator appended.
			string regOutputPath=RegistryData.getLocalMachineRegistryValue( 
				RegistryData.REGISTRY_KEY,
				"OutputPath","{SolutionPath}");

			if (regOutputPath=="{SolutionPath}")
			{
				full_path = System.IO.Path.GetDirectoryName(dte.Solution.FullName) + System.IO.Path.DirectorySeparatorChar;
			}
			else
			{
				full_path=regOutputPath+System.IO.Path.DirectorySeparatorChar;
			}

			StreamWriter LibFile;

			// lib.txt is a scratch file in the output folder, reused for every project.
			string full_filename = full_path + "lib.txt";

			dte.StatusBar.Text = "PROCESSING LINKED LIB DEPENDENCIES";

			Projects projects = dte.Solution.Projects;

			int count = projects.Count;

			// DTE collections are 1-based, so project i is stored at allLib[i-1]; every slot
			// starts null.
			allLib = new LibClass[count];

			for (int i = 1; i <= count; ++i)
			{

				// The scratch file is recreated per project, so it only ever holds one project's
				// dependency text.
				if ( System.IO.File.Exists( full_filename ) )
				{
					System.IO.File.Delete( full_filename );
				}

				LibFile = System.IO.File.CreateText( full_filename );

				Project p = projects.Item(i);

				// Non-Visual C++ projects keep a null slot and are ignored by every later step.
				VCProject vp = p.Object as VCProject;

				if (vp == null)
				{
					allLib[i-1] = null;
					LibFile.Flush();
					LibFile.Close();
					continue;
				}

				LibClass projectLib = new LibClass();

				projectLib.name = vp.ItemName;
				projectLib.uniq_name = p.UniqueName;

				IVCCollection confs = vp.Configurations as IVCCollection;

				// The registry value (default Release|Win32) must name one of the project's
				// configurations.
				string configuration = RegistryData.getLocalMachineRegistryValue( 
					RegistryData.REGISTRY_KEY,
					"Configuration", "Release|Win32");
				VCConfiguration conf;

				// If the configuration cannot be fetched, the error is shown and the project is
				// skipped with its slot left null.
				try
				{
					conf = confs.Item(configuration) as VCConfiguration;
				}
				catch( Exception  e)
				{
					MessageBox.Show("An error ocurred : " + e.Message,
						"ABD Add-in error",MessageBoxButtons.OK,MessageBoxIcon.Error);
					LibFile.Flush();
					LibFile.Close();
					continue;
				}

				IVCCollection tools = conf.Tools as IVCCollection;

				VCLinkerTool link = tools.Item("VCLinkerTool") as VCLinkerTool;

				if (link == null)
				{
					allLib[i-1] = null;
					LibFile.Flush();
					LibFile.Close();
				}
				else
				{
					// The linker's additional dependencies go through lib.txt and are read back
					// line by line; if there are several lines, the last one read decides
					// dependencies.
					string lib_list = link.AdditionalDependencies;

					LibFile.WriteLine(lib_list);

					LibFile.Flush();
					LibFile.Close();

					dte.StatusBar.Text = "Processing properties for " + projectLib.name;


					if ( System.IO.File.Exists( full_filename ) )
					{
						System.IO.StreamReader LibRead = System.IO.File.OpenText(full_filename);

						string read_line;

						while ( ( read_line = LibRead.ReadLine()) != null)
						{
							// The lookahead matches only when an even number of quotes follows, so
							// the separator lies outside any quoted name; "my lib.lib";b.lib
							// splits into "my lib.lib" and b.lib.
							string sep="[ ;](?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)"; //a space or ';' outside quotes

							string[] libs = System.Text.RegularExpressions.Regex.Split(read_line, sep);
							// dependencies is the split array itself, edited in place below; j
							// counts every piece, empty ones included, so each index stays
							// aligned.
							projectLib.dependencies = libs;

							int j = 0;

							foreach (string cmp in libs)
							{
								// Empty pieces from doubled separators are kept as empty strings.
								if (cmp.Length != 0)
								{
									// Quotes are trimmed and the last four characters are dropped,
									// so "core.lib" becomes core, which later compares equal to a
									// project named core.
									string lib = cmp.Trim('"');
									int len = lib.Length - 4;
									string newcmp = lib.Substring(0, len);
									projectLib.dependencies[j] = newcmp;
								}
								++j;
							}
						}
						LibRead.Close();
					}

					allLib[i-1] = projectLib;
				}
			}

			// attachProjects must finish for every project before any buildTree runs, because
			// buildTree reads the children of other projects.
			foreach (LibClass lib in allLib)
			{
				if (lib != null)
				{
					lib.attachProjects(allLib);
				}
			}

			foreach (LibClass lib in allLib)
			{
				if (lib != null)
				{
					lib.buildTree();
				}
			}
		}

		/// <summary>
		/// Works from allLib as left by the last processDependencies and does nothing if that has
		/// never run.
		/// </summary>
		public void setSolutionBuildDependencies()
		{
			if (dte == null)
			{
				return;
			}

			if (allLib == null)
			{
				return;
			}

			// This collection is also 1-based; each entry whose project name matches a LibClass
			// gets its project list replaced.
			BuildDependencies buildDependencies = dte.Solution.SolutionBuild.BuildDependencies;

			int count = buildDependencies.Count;

			for (int i = 1; i <= count; ++i)
			{
				BuildDependency bd = buildDependencies.Item(i);

				string bd_name = bd.Project.Name;

				foreach (LibClass l in this.allLib)
				{
					if (l != null)
					{
						if (l.name == bd_name)
						{
							dte.StatusBar.Text = "Set Build Dependencies for " + l.name;

							// The list is cleared even when realDepends is null, so a project that
							// links no other project ends with no build dependencies; the kept
							// links are added by UniqueName.
							bd.RemoveAllProjects();

							if (l.realDepends != null)
							{
								foreach (LibClass dp in l.realDepends)
								{
									if (dp != null)
									{
										bd.AddProject(dp.uniq_name);
									}
								}
							}
						}
					}
				}
			}

			dte.StatusBar.Text = "Creation of Build Dependencies completed";
		}

		/// <summary>
		/// Generate a full graph for the solution.
		/// Show the dependencies for each of the projects +
		/// the libraries which may be required to satisfy their needs.
		/// </summary>
		/// <param name="full_path">Location the design is saved in.</param>
		public void generateFullGraph( string full_path )
		{
			StreamWriter GraphFile;

			// The DOT file and PNG go under the full_path parameter, while generateHTML uses the
			// field; the two match when the method is called from generateSolutionGraph.
			string full_filename = full_path + "fullgraph.txt";

			if ( System.IO.File.Exists( full_filename ) )
			{
				System.IO.File.Delete( full_filename );
			}

			GraphFile = System.IO.File.CreateText( full_filename );

			GraphFile.WriteLine("digraph G {");

			// nameList records names already drawn, so each project is listed once and the
			// recursion in processFullGraph stops at repeats. nameCmp gathers root projects onto
			// one DOT rank.
			string[] nameList = null;
			string nameCmp = "{ rank = same;";

			foreach (LibClass l in this.allLib)
			{
				if (l != null)
				{
					if (nameList == null)
					{
						nameList = new string[1];
						nameList[0] = l.name;
					}
					else
					{
						bool found = false;
						foreach (string cmp in nameList)
						{
							if (cmp == l.name)
							{
								found = true;
								break;
							}
						}

						if (found)
							continue;

						string[] toList;
						int j = 0;

						//add this to the list of names
						toList = new string[nameList.Length + 1];
						foreach (string par in nameList)
						{
							toList[j] = par;
							++j;
						}

						toList[nameList.Length] = l.name;

						nameList = toList;
					}

					// Projects with no parents are roots: green, filled only when they have
					// children, and placed on the shared rank; all other projects are filled pink.
					if (l.parents == null)
					{
						if (l.children == null)
						{
							GraphFile.WriteLine("\"" + l.name + "\" [shape=box,color=green];");
						}
						else
						{
							GraphFile.WriteLine("\"" + l.name + "\" [shape=box,style=filled,color=green];");
						}
						nameCmp = nameCmp + "\"" + l.name + "\";";
					}
					else
					{
						GraphFile.WriteLine("\"" + l.name + "\" [shape=box,style=filled,color=hotpink1];");
					}

					if (l.realDepends != null)
					{
						foreach (LibClass lb in l.realDepends)
						{
							if (lb != null)
							{
								GraphFile.WriteLine("\"" + lb.name + "\" [shape=box,style=filled,color=hotpink1];");
								GraphFile.WriteLine("\"" + l.name + "\" -> \"" + lb.name + "\"");
								// nameList is passed by ref and grows across calls, so subtrees
								// already drawn are not repeated.
								lb.processFullGraph(GraphFile, ref nameList);
							}
						}
					}
				}
			}

			nameCmp = nameCmp + "}";
			GraphFile.WriteLine(nameCmp);
			GraphFile.WriteLine("}");

			GraphFile.Flush();
			GraphFile.Close();

			// The PNG is named after the solution file, so app.sln gives app_sln.png.
			string pngName = System.IO.Path.GetFileNameWithoutExtension(dte.Solution.FullName);

			string cmdLine = " -Tpng \""
				+ full_filename
				+ "\" -o \"" + full_path + pngName + "_sln.png\"";

			// false means only that dot.exe could not be started.
			if (!generateGraph(cmdLine))
			{
				MessageBox.Show("dot.exe of Graphviz does not seem to be installed in this computer",
					"ABD Add-in error",MessageBoxButtons.OK,MessageBoxIcon.Error);
				dte.StatusBar.Text="ABD Addin: Failed to generate graphs";
				return;
			}

			generateHTML( pngName + " Solution", pngName + "_sln" );

			dte.StatusBar.Text = "The solution graph is in: " + full_path;
		}

		/// <summary>
		/// Runs dot.exe by bare name, so it is resolved the way Process.Start resolves a file name,
		/// with a hidden window. It waits for exit and returns false only when starting it throws.
		/// </summary>
		private bool generateGraph( string cmdLine )
		{
			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo.FileName=@"dot.exe";
			proc.StartInfo.Arguments=cmdLine;
            proc.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
			try
			{
				proc.Start();
				proc.WaitForExit();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Writes &lt;pngFileName&gt;.html into full_path and references the PNG by relative name,
		/// so both must stay in the same folder; the page then opens in a new IDE window.
		/// </summary>
		private void generateHTML( string name, string pngFileName )
		{
			StreamWriter HTMLFile;
			string full_filename = full_path + pngFileName + ".html";

			if ( System.IO.File.Exists( full_filename ) )
			{
				System.IO.File.Delete( full_filename );
			}

			HTMLFile = System.IO.File.CreateText( full_filename );

			HTMLFile.WriteLine("<html>" +
				"<head><title>" +
				name +
				" Build Dependencies Graph" +
				"</title></head>" +
				"<body bgcolor='#DDDDDD'>" +
				"<br><br><center>");

			HTMLFile.WriteLine("<h2> Build Dependencies Graph for " + name + "</h2>");
			HTMLFile.WriteLine("<img src=\"" + pngFileName + ".png\" border=0>"
				+ "<br>");

			HTMLFile.WriteLine("</center>" +
				"</body>" +
				"</html>");

			HTMLFile.Close();
			
			dte.ItemOperations.Navigate(full_filename, vsNavigateOptions.vsNavigateOptionsNewWindow);

		}

		/// <summary>
		/// Writes the name of every IDE command bar to cmdBars.txt and opens it; full_path must
		/// already be set by processDependencies.
		/// </summary>
		private void getAllCmdBar()
		{
			StreamWriter ts;
			string full_filename = full_path + "cmdBars.txt";

			if ( System.IO.File.Exists( full_filename ) )
			{
				System.IO.File.Delete( full_filename );
			}

			ts = System.IO.File.CreateText( full_filename );

			foreach(CommandBar cmdBar in (CommandBars)dte.CommandBars)
			{
				ts.WriteLine("CommandBar Name: " + cmdBar.Name);
			}
			ts.Close();
			
			dte.ItemOperations.Navigate(full_filename, vsNavigateOptions.vsNavigateOptionsNewWindow);
		}
	}
}
