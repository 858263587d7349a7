/*
 * Checks HPTDCManager through its public calls: parameters set singly or read from a string or
 * file, the state after each run step, and board details looked up by index after Reconfigure.
 * Each test builds its own manager.
 */
using System.IO;
using Xunit;

namespace talrano.Tests {

	/// <summary>
	/// HPTDCManager's jobs, run on the driver stand-in from stubs/.
	/// </summary>
	public class HPTDCManagerTests {

		[Fact]
		public void ConfigurationIsReadBack() {
			HPTDCManager manager=new HPTDCManager();
			// Spaces around key and value are trimmed.
			manager.SetParameter(" TriggerChannel = 3 ");
			manager.SetParameter("GroupRange","20000");
			// Lines starting with '#' and empty lines are skipped, so Mode reads 1, not 0.
			manager.ReadConfigString("# Mode=0\nMode=1\n\nTimeWindow=500");
			Assert.Equal("3",manager.GetParameter("TriggerChannel"));
			Assert.Equal("20000",manager.GetParameter("GroupRange"));
			Assert.Equal("1",manager.GetParameter("Mode"));
			Assert.Equal("500",manager.GetParameter("TimeWindow"));

			string file=Path.GetTempFileName();
			File.WriteAllText(file,"GroupRange=30000\n");
			// A file value replaces the earlier 20000; once the file is deleted, ReadConfigFile
			// returns false instead of throwing.
			Assert.True(manager.ReadConfigFile(file));
			Assert.Equal("30000",manager.GetParameter("GroupRange"));
			File.Delete(file);
			Assert.False(manager.ReadConfigFile(file));
		}

		[Fact]
		public void RunStepsSetTheState() {
			HPTDCManager manager=new HPTDCManager();
			Assert.Equal(HPTDCManager.STATE_NOT_CONFIGURED,manager.GetState());
			manager.Reconfigure();
			Assert.Equal(HPTDCManager.STATE_CONFIGURED,manager.GetState());
			manager.Start();
			Assert.Equal(HPTDCManager.STATE_RUNNING,manager.GetState());
			manager.Pause();
			Assert.Equal(HPTDCManager.STATE_PAUSED,manager.GetState());
			manager.Continue();
			Assert.Equal(HPTDCManager.STATE_RUNNING,manager.GetState());
			// Stop returns to CONFIGURED, not NOT_CONFIGURED.
			manager.Stop();
			Assert.Equal(HPTDCManager.STATE_CONFIGURED,manager.GetState());
			manager.CleanUp();
			Assert.Equal(HPTDCManager.STATE_SHUTDOWN,manager.GetState());
		}

		[Fact]
		public void TDCInfoComesFromTheBoardAtTheIndex() {
			HPTDCManager manager=new HPTDCManager();
			// The serial number set before Reconfigure comes back for index 1; index 2 has no
			// board and throws.
			manager.SetTDCSerialNumber(1,4711);
			manager.Reconfigure();
			HPTDCInfo info=manager.GetTDCInfo(1);
			Assert.Equal(1,info.index);
			Assert.Equal(4711,info.serialNumber);
			Assert.Throws<HPTDCException>(() => manager.GetTDCInfo(2));

			// One device leaves index 1 out of range after reconfiguring.
			manager.SetMaxDevices(1);
			manager.Reconfigure();
			Assert.Throws<HPTDCException>(() => manager.GetTDCInfo(1));
		}
	}

}
