using System;

namespace talrano.Example {

	/// <summary>
	/// Runs a TDC acquisition through HPTDCManager: configures the driver from the file given as
	/// the argument, shows the boards, then steps the run through its states.
	/// </summary>
	class Program {

		static int Main(string[] args) {
			HPTDCManager manager=new HPTDCManager();
			if (args.Length!=1 || !manager.ReadConfigFile(args[0])) {
				Console.Error.WriteLine("usage: example <configuration file>");
				return 1;
			}
			manager.SetParameter("GroupRange","20000");
			Console.WriteLine("GroupRange = "+manager.GetParameter("GroupRange"));
			manager.Reconfigure();
			Console.WriteLine("driver version 0x"+manager.GetDriverVersion().ToString("X"));

			// The driver has no board count: boards are asked for by index until one is missing.
			for (int index=0; ; index++) {
				HPTDCInfo info;
				try {
					info=manager.GetTDCInfo(index);
				} catch (HPTDCException) {
					break;
				}
				Console.WriteLine("board "+info.index+": channels "+info.channelStart+" to "+(info.channelStart+info.channelCount-1)+
					", serial number "+info.serialNumber+", flash valid "+info.flashValid+", resolution "+info.resolution+" ps"+
					", status register 0x"+manager.GetTDCStatusRegister(index).ToString("X"));
			}

			manager.Start();
			Console.WriteLine("Start: state "+manager.GetState());
			manager.Pause();
			Console.WriteLine("Pause: state "+manager.GetState());
			manager.Continue();
			Console.WriteLine("Continue: state "+manager.GetState());
			manager.Stop();
			Console.WriteLine("Stop: state "+manager.GetState());
			manager.CleanUp();
			return 0;
		}
	}

}
