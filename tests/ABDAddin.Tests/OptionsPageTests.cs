namespace ABDAddin.Tests
{
	using System;
	using System.Windows.Forms;
	using EnvDTE;
	using Microsoft.Win32;
	using Xunit;

	public class OptionsPageTests
	{
		/// <summary>
		/// What the fields held when the dialog came up: configuration, output path, and the check
		/// box as "True" or "False".
		/// </summary>
		string[] shown;

		/// <summary>Shows the page as the host does; once it is up, notes its fields, lets edit change them and presses OK, or Cancel where edit is null.</summary>
		void Show(Action<Control.ControlCollection> edit)
		{
			// Declared first so that the handler can unhook itself.
			EventHandler idle = null;
			idle = delegate
			{
				// Unhooked at once, so the handler runs only on the first idle and not again after
				// the dialog closes.
				Application.Idle -= idle;
				// The dialog is the form opened last; its first control is the page, because
				// ShowOptions adds the page before the buttons.
				Form dialog = Application.OpenForms[Application.OpenForms.Count - 1];
				Control.ControlCollection fields = dialog.Controls[0].Controls;
				shown = new[] { fields["edtConfiguration"].Text, fields["edtOutputPath"].Text, ((CheckBox)fields["chkProjectsGraphs"]).Checked.ToString() };
				if (edit == null)
				{
					dialog.CancelButton.PerformClick();
					return;
				}
				edit(fields);
				dialog.AcceptButton.PerformClick();
			};
			Application.Idle += idle;
			// Returns only after the handler has pressed a button and the page has had OnOK or
			// OnCancel.
			DevEnv.Host.ShowOptions(new DTE());
		}

		[Fact]
		public void PageShowsTheKeysValuesAndOkStoresItsFields()
		{
			Options.Set("Configuration", "Debug|Win32", "OutputPath", "/tmp/graphs", "ProjectsGraphs", "True");

			Show(fields =>
			{
				fields["edtConfiguration"].Text = "Release|x64";
				fields["edtOutputPath"].Text = "/tmp/other";
				((CheckBox)fields["chkProjectsGraphs"]).Checked = false;
			});

			// The page shows the key's values, and OK writes the fields back, with the check box
			// stored as the string "False".
			Assert.Equal(new[] { "Debug|Win32", "/tmp/graphs", "True" }, shown);
			using (RegistryKey key = Options.Open())
				Assert.Equal(new object[] { "Release|x64", "/tmp/other", "False" }, new[] { key.GetValue("Configuration"), key.GetValue("OutputPath"), key.GetValue("ProjectsGraphs") });
		}

		[Fact]
		public void PageShowsTheDefaultsWithoutValuesAndCancelStoresNothing()
		{
			Options.Set();

			Show(null);

			// An empty key shows these defaults, and Cancel writes none of them.
			Assert.Equal(new[] { "Release|Win32", "{SolutionPath}", "False" }, shown);
			using (RegistryKey key = Options.Open())
				Assert.Empty(key.GetValueNames());
		}
	}
}
