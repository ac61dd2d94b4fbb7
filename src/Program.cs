/*
 * Entry point: runs one Main service instance through ServiceBase.Run, which blocks until it
 * stops.
 */
using System.ServiceProcess;

namespace SquashCompressionStorageEditionInputService
{
	static class Program
	{
		static void Main()
		{
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[]
			{
				new SquashCompressionStorageEditionInputService.Main()
			};
			ServiceBase.Run(ServicesToRun);
		}
	}
}
