/*
 * A Visual Studio Tools-Options page that shows three add-in settings and stores them in the
 * local-machine registry through RegistryData. OnLoad fills the configuration box, output folder
 * box and graphs checkbox from the registry, using defaults when a value is absent. The user edits
 * them, with the read-only output folder changed only through the Browse dialog. OK and Apply both
 * call saveData, which writes the current control values back under the same key and option names.
 */
namespace ABDAddin{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using EnvDTE;
	using Microsoft.Win32;

	/// <summary>
	/// Summary description for ABDAddinOptions.
	/// </summary>
	public class ABDAddinOptions : System.Windows.Forms.UserControl,IDTToolsOptionsPage
	{
		private System.Windows.Forms.Label labelConfig;
		private System.Windows.Forms.Label labelOutputPath;
		private System.Windows.Forms.TextBox edtConfiguration;
		private System.Windows.Forms.TextBox edtOutputPath;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.CheckBox chkProjectsGraphs;
		private System.Windows.Forms.Label label1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ABDAddinOptions()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelConfig = new System.Windows.Forms.Label();
			this.edtConfiguration = new System.Windows.Forms.TextBox();
			this.edtOutputPath = new System.Windows.Forms.TextBox();
			this.labelOutputPath = new System.Windows.Forms.Label();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.chkProjectsGraphs = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelConfig
			// 
			this.labelConfig.AutoSize = true;
			this.labelConfig.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelConfig.Location = new System.Drawing.Point(18, 47);
			this.labelConfig.Name = "labelConfig";
			this.labelConfig.Size = new System.Drawing.Size(211, 16);
			this.labelConfig.TabIndex = 0;
			this.labelConfig.Text = "Solution Configuration taken into account";
			// 
			// edtConfiguration
			// 
			this.edtConfiguration.Location = new System.Drawing.Point(36, 68);
			this.edtConfiguration.Name = "edtConfiguration";
			this.edtConfiguration.Size = new System.Drawing.Size(207, 20);
			this.edtConfiguration.TabIndex = 0;
			this.edtConfiguration.Text = "Configuration";
			// 
			// edtOutputPath
			// 
			this.edtOutputPath.Location = new System.Drawing.Point(37, 112);
			this.edtOutputPath.Name = "edtOutputPath";
			this.edtOutputPath.ReadOnly = true;
			this.edtOutputPath.Size = new System.Drawing.Size(205, 20);
			this.edtOutputPath.TabIndex = 4;
			this.edtOutputPath.Text = "Output path";
			// 
			// labelOutputPath
			// 
			this.labelOutputPath.AutoSize = true;
			this.labelOutputPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelOutputPath.Location = new System.Drawing.Point(16, 94);
			this.labelOutputPath.Name = "labelOutputPath";
			this.labelOutputPath.Size = new System.Drawing.Size(70, 16);
			this.labelOutputPath.TabIndex = 5;
			this.labelOutputPath.Text = "Output folder";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(262, 112);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(65, 21);
			this.btnBrowse.TabIndex = 6;
			this.btnBrowse.Text = "Browse";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(326, 226);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(65, 21);
			this.btnApply.TabIndex = 7;
			this.btnApply.Text = "Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(31, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(306, 25);
			this.label1.TabIndex = 8;
			this.label1.Text = "Auto Build Dependencies Add-in Options";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// chkProjectsGraphs
			// 
			this.chkProjectsGraphs.Location = new System.Drawing.Point(20, 153);
			this.chkProjectsGraphs.Name = "chkProjectsGraphs";
			this.chkProjectsGraphs.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.chkProjectsGraphs.Size = new System.Drawing.Size(220, 35);
			this.chkProjectsGraphs.TabIndex = 9;
			this.chkProjectsGraphs.Text = "Display HTML pages when generating  All Projects Graphs";
			this.chkProjectsGraphs.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ABDAddinOptions
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.chkProjectsGraphs,
																		  this.label1,
																		  this.btnApply,
																		  this.btnBrowse,
																		  this.labelOutputPath,
																		  this.edtOutputPath,
																		  this.edtConfiguration,
																		  this.labelConfig});
			this.Name = "ABDAddinOptions";
			this.Size = new System.Drawing.Size(408, 280);
			this.ResumeLayout(false);

		}
		#endregion

		#region IDTToolsOptionsPage implementations
		/// <summary>
		/// Cancel does nothing, so the registry keeps whatever was last saved by OK or Apply.
		/// </summary>
		public void OnOK()
		{ 
			saveData();
		}
	
		/// <summary>
		/// Sets the properties object to null, so the page exposes no automation properties object.
		/// </summary>
		public void GetProperties (ref object PropertiesObject)
		{ 
			try
			{ PropertiesObject = null;
			}
			catch (Exception)
			{ PropertiesObject = null;
				throw;
			}
		}
	
		public void OnHelp()
		{}
	
		public void OnCancel()
		{}
	
		public void OnAfterCreated(DTE DTEObject)
		{}

		#endregion //IDTToolsOptionsPage implementations

		#region events
		protected override void OnLoad(EventArgs e)
		{
			edtConfiguration.Text=RegistryData.getLocalMachineRegistryValue(RegistryData.REGISTRY_KEY, "Configuration", "Release|Win32");
			edtOutputPath.Text=RegistryData.getLocalMachineRegistryValue(RegistryData.REGISTRY_KEY, "OutputPath", "{SolutionPath}");
			// saveData stores the flag as bool.ToString(), "True" or "False", which Boolean.Parse
			// reads back regardless of case.
			chkProjectsGraphs.Checked=Boolean.Parse(RegistryData.getLocalMachineRegistryValue(RegistryData.REGISTRY_KEY, "ProjectsGraphs", "false"));

		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dlg=new FolderBrowserDialog();
			
			dlg.ShowNewFolderButton=true;
			dlg.Description="Select the directory where you want to output all graphs.";
			// "{SolutionPath}" is the default placeholder from OnLoad, not a real folder, so the
			// dialog opens at My Computer instead.
			if (edtOutputPath.Text!="{SolutionPath}")
				dlg.SelectedPath=edtOutputPath.Text;
			else
				dlg.RootFolder=Environment.SpecialFolder.MyComputer;

			DialogResult result=dlg.ShowDialog();

			if (result==DialogResult.OK)
			{
				edtOutputPath.Text=dlg.SelectedPath;
			}
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			saveData();
		}
		#endregion
	
		#region for internal use only
		/// <summary>
		/// RegistryData catches and reports its own errors, so a failed write still lets the other
		/// two values be attempted.
		/// </summary>
		private void saveData()
		{
			RegistryData.setLocalMachineRegistryValue(RegistryData.REGISTRY_KEY, "Configuration", edtConfiguration.Text);
			RegistryData.setLocalMachineRegistryValue(RegistryData.REGISTRY_KEY, "OutputPath", edtOutputPath.Text);
			RegistryData.setLocalMachineRegistryValue(RegistryData.REGISTRY_KEY, "ProjectsGraphs", chkProjectsGraphs.Checked.ToString());
		}

		#endregion for internal use only

	}
}
