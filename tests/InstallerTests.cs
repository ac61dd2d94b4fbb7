/*
 * Finds the one type in the service assembly that carries RunInstaller(true) and runs it through
 * Install, Commit and Uninstall with one shared state table. It then checks the account, start
 * mode and service name on its child installers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using Xunit;

namespace SquashCompressionStorageEditionInputService.Tests
{
	public class InstallerTests
	{
		/// <summary>
		/// Installs and uninstalls scseis.exe as installutil does, through the installer that its
		/// RunInstaller attribute marks.
		/// </summary>
		[Fact]
		public void InstallsAsLocalSystemWithAutomaticStart()
		{
			// Single throws unless exactly one type in the assembly carries
			// RunInstallerAttribute.Yes.
			Type type = typeof(Main).Assembly.GetTypes().Single(candidate => TypeDescriptor.GetAttributes(candidate).Contains(RunInstallerAttribute.Yes));
			Installer projectInstaller = (Installer)Activator.CreateInstance(type);
			projectInstaller.Context = new InstallContext();
			Hashtable state = new Hashtable();
			projectInstaller.Install(state);
			projectInstaller.Commit(state);
			projectInstaller.Uninstall(state);

			// These values are read after Uninstall, so they must be set when the installer is
			// built, not during the install run.
			ServiceProcessInstaller serviceProcessInstaller = projectInstaller.Installers.OfType<ServiceProcessInstaller>().Single();
			ServiceInstaller serviceInstaller = projectInstaller.Installers.OfType<ServiceInstaller>().Single();
			Assert.Equal(ServiceAccount.LocalSystem, serviceProcessInstaller.Account);
			Assert.Equal(ServiceStartMode.Automatic, serviceInstaller.StartType);
			Assert.Equal("Squash Compression Storage Edition Input Service", serviceInstaller.ServiceName);
		}
	}
}
