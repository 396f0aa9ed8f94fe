namespace ABDAddin{
	using System;
	using System.Windows.Forms;
	using Microsoft.Win32;

	
	/// <summary>
	/// gère l'accès aux clef de registres de configuration de l'addin
	/// </summary>
	public class RegistryData
	{
		/// <summary> clef de registre de configuration de l'addin  </summary>
		public const string REGISTRY_KEY=@"SOFTWARE\Microsoft\VisualStudio\7.1\AddIns\ABDAddin.Connect\Options\Addins\ABDAddin";

		/// <summary>
		/// retourne la valeur de la clé de registre correspondant à une option pour une clé de registre free context declaree dans HKLM
		/// </summary>
		/// <param name="key">chemin radical de la clef de registre</param>
		/// <param name="optionName">nom de la clef de registre ou se trouve la valeur de l'option</param>
		/// <returns></returns>
		public static string getLocalMachineRegistryValue(string key, string optionName, string optionDefaultValue)
		{
			try
			{
				// Microsoft.Win32.Registry.LocalMachine = HKEY_LOCAL_MACHINE
				RegistryKey theKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);

				string theValue = (string)theKey.GetValue(optionName, optionDefaultValue);
		
				theKey.Close();

				return theValue;
			}
			catch(Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("An error ocurred : " + exc.Message, "ABD add-in error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}

			return optionDefaultValue;
		}

		/// <summary>
		/// défini la valeur de la clé de registre correspondant à une option pour une clé de registre free context declaree dans HKLM
		/// </summary>
		/// <param name="key">chemin radical de la clef de registre</param>
		/// <param name="optionName">nom de la clef de registre ou se trouve la valeur de l'option</param>
		/// <param name="optionValue">valeur de l'option à mettre dans la clé</param>
		public static void setLocalMachineRegistryValue(string key, string optionName, string optionValue)
		{
			try
			{
				// Microsoft.Win32.Registry.LocalMachine = HKEY_LOCAL_MACHINE
				RegistryKey theKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, true);

				theKey.SetValue(optionName, optionValue);
		
				theKey.Close();
			}
			catch(Exception exc)
			{
				System.Windows.Forms.MessageBox.Show("RegistryValue : " + exc.Message, "ABD add-in error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
		}
	}
}
