using Xunit;

// The tests share the add-in's options key and files: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ABDAddin.Tests
{
	using System;
	using System.IO;
	using Microsoft.Win32;

	/// <summary>The add-in's options key, in a registry of the tests' own (Mono keeps it in files).</summary>
	static class Options
	{
		static Options()
		{
			// This runs before Set or Open is used, so the variable is in place before either
			// touches the registry.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "ABDAddin.Tests.registry"));
		}

		/// <summary>Creates the key as the start does, holding only the given names and values.</summary>
		public static void Set(params string[] namesAndValues)
		{
			// Passing false means a missing key, as on the first run, does not throw.
			Registry.LocalMachine.DeleteSubKeyTree(RegistryData.REGISTRY_KEY, false);
			DevEnv.Host.CreateOptionsKey();
			using (RegistryKey key = Open())
				for (int i = 0; i < namesAndValues.Length; i += 2)
					key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
		}

		public static RegistryKey Open()
		{
			return Registry.LocalMachine.OpenSubKey(RegistryData.REGISTRY_KEY, true);
		}
	}
}
