namespace ABDAddin{
	using System;
	using Microsoft.Office.Core;
	using EnvDTE;
	using Extensibility;
	using System.Runtime.InteropServices;

	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("29CEA47D-5BD4-4D8E-BD93-832FD8C191F8"), ProgId("ABDAddin.Connect")]
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>
		/// cmbSolution is kept so cleanABD can remove the menu created in the Solution bar.
		/// </summary>
		private _DTE applicationObject;
		private AddIn addInInstance;
		private CommandBar cmbABD;
		private CommandBar cmbSolution;

		public Connect()
		{
		}

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			applicationObject=(_DTE)application;
			addInInstance=(AddIn)addInInst;
			// Menus and commands are added only on ext_cm_Startup. In any other load mode only the
			// host objects are stored.
			if(connectMode==ext_ConnectMode.ext_cm_Startup)
			{
				// Empty context GUID list, passed by ref as AddNamedCommand requires.
				object []contextGUIDS = new object[] { };
				Commands commands=applicationObject.Commands;
				_CommandBars commandBars = applicationObject.CommandBars;
				try	
				{
					//On recupere la commandbar du menu Tools
					CommandBar oToolsMenuBar = commandBars["Tools"];

					//ajout d'un menu dans le menu Tools
					CommandBarPopup pop = (CommandBarPopup)oToolsMenuBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlPopup, System.Reflection.Missing.Value, System.Reflection.Missing.Value, 1, true);

					// The popup was inserted at position 1 of Tools, with the last argument
					// marking it temporary.
					pop.Visible = true;
					pop.BeginGroup=true;
					pop.Caption = "ABD Add-in...";

					//sauvegarde de la command bar du popup ABD Add-in dans la variable de classe cmbABD
					cmbABD = pop.CommandBar;

					//ajout des commandes
					Command cmdSetDependencies= commands.AddNamedCommand(addInInstance, "SetDependencies", "Set Build Dependencies", "Re-create all projects build dependencies", true, 499, ref contextGUIDS, (int)(vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled));
					// Each name becomes ABDAddin.Connect.<name>. QueryStatus and Exec compare
					// against that full form, and cleanABD deletes by the ABDAddin prefix, so a
					// rename must be made in all three places.
					Command cmdProjectsGraphs=commands.AddNamedCommand(addInInstance, "ProjectsGraphs", "ABD Projects Graphs", "Generate theoretical build dependencies graphs for each projects", true, 4297, ref contextGUIDS, (int)(vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled));
					// Explorer and ClassView share a caption but are separate commands: one reads
					// the selection in a hierarchy window, the other reads the Class View keyword.
					Command cmdProjectGraphExplorer=commands.AddNamedCommand(addInInstance, "SingleProjectGraphExplorer", "ABD Project Graph", "Generate theoretical build dependencies graph for the selected project", true, 4297, ref contextGUIDS, (int)(vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled));
					Command cmdProjectGraphClassView=commands.AddNamedCommand(addInInstance, "SingleProjectGraphClassView", "ABD Project Graph", "Generate theoretical build dependencies graph for the selected project", true, 4297, ref contextGUIDS, (int)(vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled));
					Command cmdSolutionGraph=commands.AddNamedCommand(addInInstance, "SolutionGraph", "ABD Sln Graph", "Generate theoretical build dependencies graphs for the solution", true, 6132, ref contextGUIDS, (int)(vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled));

					{
						//ajout des commandes dans la commandbar du popup ABD Add-In
						cmdSetDependencies.AddControl(cmbABD,1);
						// BeginGroup draws a separator above this entry.
						cmdProjectsGraphs.AddControl(cmbABD,2).BeginGroup=true;
						cmdSolutionGraph.AddControl(cmbABD,3);
					}


					{
						//juste après Solution
						//Creation d'un menu local à la solution
						CommandBar oSolutionBar = commandBars["Solution"];
						// Controls.Count+1 appends at the end of the bar. The new bar is also
						// stored in cmbSolution so it can be removed later.
						CommandBar oSolutionMenuBar= cmbSolution= (CommandBar)commands.AddCommandBar("ABD Add-in...", vsCommandBarType.vsCommandBarTypeMenu, oSolutionBar, oSolutionBar.Controls.Count+1);
						cmdSetDependencies.AddControl(oSolutionMenuBar, oSolutionMenuBar.Controls.Count+1);
						cmdSolutionGraph.AddControl(oSolutionMenuBar, oSolutionMenuBar.Controls.Count+1);
						cmdProjectsGraphs.AddControl(oSolutionMenuBar, oSolutionMenuBar.Controls.Count+1);
					}
	
					{
						//juste après Project
						//Ajout de la commande dans le menu contextuel sur les projets de la solution
						CommandBar oProjectBar = commandBars["Project"];
						cmdProjectGraphExplorer.AddControl(oProjectBar, oProjectBar.Controls.Count+1).BeginGroup=true;
					}
					
					{
						//Ajout de la commande dans le menu contextuel sur les types de la vue classes
						CommandBar oClassViewProject = commandBars["Class View Project"];
						cmdProjectGraphClassView.AddControl(oClassViewProject, oClassViewProject.Controls.Count+1).BeginGroup=true;
					}

					//command bar active
					if (cmbABD!=null)
						cmbABD.Enabled=true;
				}
				catch(System.Exception exc)//une exception est remontée : abrupt, on nettoie tout
				{
					// Any failure while building the menus removes every command and bar made so
					// far.
					cleanABD();
					System.Windows.Forms.MessageBox.Show("An error ocurred : " + exc.Message + "\r\n\nABD add-in has been cleaned. Please restart Visual Studio", "ABD Add-in error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			// Cleanup runs only on host shutdown or when the user unloads the add-in. Other
			// disconnect modes leave the commands in place.
			bool deinit = disconnectMode == ext_DisconnectMode.ext_dm_HostShutdown || disconnectMode == ext_DisconnectMode.ext_dm_UserClosed; 
			if (deinit)
			{
				cleanABD();
			}
		}
		
		/// <summary>removes all commands and commandBars created by the add-in</summary>
		private void cleanABD()
		{
			// Matches by prefix, so every command registered under this add-in is deleted,
			// including commands not created in this session.
			foreach(Command cmd in  applicationObject.Commands)
				if ((cmd.Name!=null) && cmd.Name.StartsWith("ABDAddin"))
					cmd.Delete();
			if (cmbSolution!=null)
			{
				applicationObject.Commands.RemoveCommandBar(cmbSolution);
				cmbSolution=null;
			}
		}
        
		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref System.Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref System.Array custom)
		{
		}
		
		/// <summary>Called when Visual Studio.NET wants to see if one of our commands is enabled.
		/// Note that "enabled" is a bad choice of words - it determines if the command appears grayed-out,
		/// and thus if you can select it.
		/// </summary>
		/// <param term='commandName'>The command to see if it should enabled.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Status is set only when no text is requested. Commands not listed here leave status
			// unchanged.
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if((commandName == "ABDAddin.Connect.ProjectsGraphs") ||
					(commandName == "ABDAddin.Connect.SingleProjectGraphExplorer") ||
					(commandName == "ABDAddin.Connect.SingleProjectGraphClassView") ||
					(commandName == "ABDAddin.Connect.SolutionGraph") ||
					(commandName == "ABDAddin.Connect.SetDependencies"))
					status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
			}
		}

		/// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{ 
			// Every exception from the work below is shown in a message box instead of reaching
			// the host.
			try
			{
				//Commandes activees dans le menu Tools et le menu Solution
				if(commandName == "ABDAddin.Connect.ProjectsGraphs")
				{
					// handled is set before the work, so the command counts as handled even if it
					// then fails.
					handled = true;
					ABDAddinMainClass abd=new ABDAddinMainClass((DTE)applicationObject);
					abd.generateProjectsGraphs();
					return;
				}

				//Commandes activees dans le menu contextuel du project pour le project en cours
				if(commandName == "ABDAddin.Connect.SingleProjectGraphExplorer")
				{
					handled = true;
					// Acts only when exactly one item is selected. Its Object is cast to Project,
					// so a selection that is not a project throws into the catch.
					Array selectedItems = getSelectedItems(applicationObject, "{3AE79031-E1BC-11D0-8F78-00A0C9110057}");
					if ((selectedItems==null) || (selectedItems.GetLength(0)!=1))
						return;

					UIHierarchyItem selectedItem = (UIHierarchyItem)(selectedItems.GetValue(selectedItems.GetLowerBound(0)));
					Project selectedProject = (Project)(selectedItem.Object);
					ABDAddinMainClass abd=new ABDAddinMainClass((DTE)applicationObject);
					abd.generateProjectGraph(selectedProject);
				}

				//Commandes activees dans le menu contextuel pour les types de la vue classes
				if(commandName == "ABDAddin.Connect.SingleProjectGraphClassView")
				{
					handled = true;
					// Class View supplies a name string, which is matched against LibClass.name.
					string selectedProject=getSelectedItems(applicationObject);
					if (selectedProject==null)
						return;

					ABDAddinMainClass abd=new ABDAddinMainClass((DTE)applicationObject);
					abd.generateProjectGraph(selectedProject);
				}

				//Commandes activees dans le menu Tools et le menu Solution
				if(commandName == "ABDAddin.Connect.SolutionGraph")
				{
					handled = true;
					ABDAddinMainClass abd=new ABDAddinMainClass((DTE)applicationObject);
					abd.generateSolutionGraph();
					return;
				}
			
				//Commandes activees dans le menu Tools et le menu Solution
				if(commandName == "ABDAddin.Connect.SetDependencies")
				{
					handled = true;
					ABDAddinMainClass abd=new ABDAddinMainClass((DTE)applicationObject);
					abd.setBuildDependencies();
					return;
				}
			}
			catch(Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("An error ocurred : " + exc.Message, "ABD add-in error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
		}


		private Array getSelectedItems(_DTE dte,String windowKind)
		{
			// The window is looked up by its kind GUID, and its Object is cast to UIHierarchy.
			EnvDTE.Window window=dte.Windows.Item(windowKind);
			return ((UIHierarchy)window.Object).SelectedItems as Array;
		}

		public static String getSelectedItems(_DTE dte)
		{
			//For use in Class View
			try
			{
				// The first value of the "Keyword" context attribute is taken as the project name.
				// Any exception, or no such attribute, returns null, and Exec then does nothing.
				EnvDTE.Window window=dte.Windows.Item("{C9C0AE26-AA77-11D2-B3F0-0000F87570EE}");
				foreach (EnvDTE.ContextAttribute c in window.ContextAttributes)
				{
					if (c.Name=="Keyword")
					{
						Array selectedItems=(Array)c.Values;
						return (String)selectedItems.GetValue(0);
					}
				}
			}
			catch(System.Exception)
			{}
			return null;
		}
	}

}
