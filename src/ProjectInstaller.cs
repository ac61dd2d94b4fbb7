using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace SquashCompressionStorageEditionInputService
{
	/// <summary>
	/// RunInstaller(true) lets the install tooling find this installer. It registers the service to
	/// run as LocalSystem and start automatically.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
		private System.ServiceProcess.ServiceInstaller serviceInstaller;

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		#region Component Designer generated code

		/// <summary>
		/// Dispose of all resources used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();

			// serviceProcessInstaller
			this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
			this.serviceProcessInstaller.Password = null;
			this.serviceProcessInstaller.Username = null;

			// serviceInstaller
			this.serviceInstaller.ServiceName = "Squash Compression Storage Edition Input Service";
			this.serviceInstaller.StartType = ServiceStartMode.Automatic;

			this.Installers.AddRange(new Installer[] { 
				this.serviceProcessInstaller,
				this.serviceInstaller});
		}
		#endregion
	}
}
