/*
 * Wraps a native TDC manager object so managed code can drive it: the constructor allocates and
 * builds the native object, and each public method passes that pointer to a NativeMethods entry
 * point. String arguments are copied into temporary ANSI buffers in unmanaged memory and freed
 * after the native call. Board records are copied field by field into managed HPTDCInfo objects.
 * Start zeroes the per-run counters before starting the native manager, and GetState reads the
 * native object's state field directly.
 */
using System;
using System.Runtime.InteropServices;

namespace talrano {

	/// <summary>
	/// Thrown by GetTDCInfo when the driver has no record for the requested index; the message
	/// includes the index.
	/// </summary>
	public class HPTDCException : Exception {
		public HPTDCException(string msg) : base(msg) {
		}
	}

	/// <summary>
	/// Managed copy of one board's native info record; both table arrays hold TDCInfo.TABLE_SIZE
	/// entries.
	/// </summary>
	public class HPTDCInfo
	{
		public int index;
		public int channelStart;
		public int channelCount;
		public int highResChannelCount;
		public int highResChannelStart;
		public int lowResChannelCount;
		public int lowResChannelStart;
		public double resolution;
		public int serialNumber;
		public int version;
		public int fifoSize;
		public int[] INLCorrection;
		public short[] DNLData;
		public bool flashValid;
		public byte boardConfiguration;
		public int bufferSize;
	}

	public struct HPTDCHit
	{
		public byte channel;
		public byte type;
		public long time;
		public static int RISING=1;
		public static int FALLING=0;
		public static int TDC_ERROR=2;
	}


	public unsafe partial class HPTDCManager {

		public static int STATE_UNINITIALIZED=0;
		public static int STATE_NOT_CONFIGURED=1;
		public static int STATE_CONFIGURED=2;
		public static int STATE_RUNNING=3;
		public static int STATE_PAUSED=4;
		public static int STATE_SHUTDOWN=5;

		/// <summary>
		/// Native object owned by this instance; it stays null when the native allocation returns
		/// null.
		/// </summary>
		private TDCManager *manager;

		/// <summary>
		/// Together with the next four fields, set to zero by Start just before the native start
		/// call.
		/// </summary>
		private int tempIndex;
		private int tempCount;
		private int rolloverTime;
		private int lastRolloverTime;
		private int metaRolloverTime;

		/// <summary>
		/// The native block is allocated first and then constructed in place.
		/// </summary>
		public HPTDCManager() {
			TDCManager *memory=(TDCManager*)NativeMethods.New(172U);
			TDCManager *tempManager=null;
			bool constructed=false;
			try {
				if (memory!=null) {
					tempManager=NativeMethods.ConstructTDCManager(memory,6675,1);
				}
				constructed=true;
			} finally {
				// Deletes the block only if the construct call threw, so a failed construction
				// does not leak it. When New returns null, constructed is still set and manager
				// ends up null.
				if (!constructed) {
					NativeMethods.Delete(memory);
				}
			}
			manager=tempManager;
		}

		/// <summary>
		/// The counters are reset before the native start, so a restarted run begins from zero.
		/// </summary>
		public void Start() {
			tempIndex=0;
			tempCount=0;
			rolloverTime=0;
			lastRolloverTime=0;
			metaRolloverTime=0;
			NativeMethods.Start(manager);
		}

		public void Stop() {
			NativeMethods.Stop(manager);
		}

		public void Pause() {
			NativeMethods.Pause(manager);
		}

		[Obsolete("Obsolete. Use GetDriverVersion() instead.")]
		public int getDriverVersion() {
			return NativeMethods.GetDriverVersion(manager);
		}

		public void SetTDCSerialNumber(int index,int serialNumber) {
			NativeMethods.SetTDCSerialNumber(manager,index,(uint)serialNumber);
		}

		public int GetDriverVersion() {
			return NativeMethods.GetDriverVersion(manager);
		}

		[Obsolete("Obsolete. Use GetTDCInfo() instead.")]
		public HPTDCInfo getTDCInfo(int index) {
			return GetTDCInfo(index);
		}

		public HPTDCInfo GetTDCInfo(int index) {
			TDCInfo *native=NativeMethods.GetTDCInfo(manager,index);
			if (native==null) {
				throw new HPTDCException("No TDC board at index "+index+".");
			}
			// Copied at once: the driver reuses its record for the next call.
			HPTDCInfo info=new HPTDCInfo();
			info.index=native->index;
			info.channelStart=native->channelStart;
			info.channelCount=native->channelCount;
			info.highResChannelCount=native->highResChannelCount;
			info.highResChannelStart=native->highResChannelStart;
			info.lowResChannelCount=native->lowResChannelCount;
			info.lowResChannelStart=native->lowResChannelStart;
			info.resolution=native->resolution;
			info.serialNumber=native->serialNumber;
			info.version=native->version;
			info.fifoSize=native->fifoSize;
			// Each array is sized to TABLE_SIZE, and Marshal.Copy reads exactly that many elements
			// from the native table.
			info.INLCorrection=new int[TDCInfo.TABLE_SIZE];
			Marshal.Copy((IntPtr)native->INLCorrection,info.INLCorrection,0,TDCInfo.TABLE_SIZE);
			info.DNLData=new short[TDCInfo.TABLE_SIZE];
			Marshal.Copy((IntPtr)native->DNLData,info.DNLData,0,TDCInfo.TABLE_SIZE);
			// Any nonzero native flag becomes true.
			info.flashValid=native->flashValid!=0;
			info.boardConfiguration=native->boardConfiguration;
			info.bufferSize=native->bufferSize;
			return info;
		}

		public void Continue() {
			NativeMethods.Continue(manager);
		}

		public void Reconfigure() {
			NativeMethods.ReconfigureBoards(manager);
		}

		public void WriteConfigFlash() {
			NativeMethods.WriteConfigFlash(manager);
		}

		public void SetParameter(string configManaged) {
			// The ANSI copy lives in unmanaged memory and is released once the native call
			// returns.
			IntPtr ip = Marshal.StringToHGlobalAnsi(configManaged);
			sbyte* ch = (sbyte*)ip.ToPointer();
			NativeMethods.SetParameter(manager,ch);
			Marshal.FreeHGlobal(ip);
		}

		public void SetParameter(string propManaged,string valueManaged) {
			IntPtr ip = Marshal.StringToHGlobalAnsi(propManaged);
			sbyte* ch = (sbyte*)ip.ToPointer();

			IntPtr ip2 = Marshal.StringToHGlobalAnsi(valueManaged);
			sbyte* ch2 = (sbyte*)ip2.ToPointer();

			// Both buffers must stay allocated until this call returns. They are freed afterwards
			// in allocation order.
			NativeMethods.SetParameter(manager,ch,ch2);
			Marshal.FreeHGlobal(ip);
			Marshal.FreeHGlobal(ip2);
		}

		public bool ReadConfigFile(string filenameManaged) {
			IntPtr ip = Marshal.StringToHGlobalAnsi(filenameManaged);
			sbyte* ch = (sbyte*)ip.ToPointer();
			bool read=false;
			// The finally block frees the filename buffer even when the native read throws. A
			// false result is passed back to the caller unchanged.
			try {
				read=NativeMethods.ReadConfigurationFile(manager,ch);
			} finally {
				Marshal.FreeHGlobal(ip);
			}
			return read;
		}

		public void ReadConfigString(string configManaged) {
			IntPtr ip = Marshal.StringToHGlobalAnsi(configManaged);
			sbyte* ch = (sbyte*)ip.ToPointer();
			NativeMethods.ReadConfigurationString(manager,ch);
			Marshal.FreeHGlobal(ip);
		}

		public string GetParameter(string parameterManaged) {
			IntPtr ip = Marshal.StringToHGlobalAnsi(parameterManaged);
			sbyte* ch = (sbyte*)ip.ToPointer();
			sbyte* value=NativeMethods.GetParameter(manager,ch);
			// The input buffer is released before the result is read. The returned native string
			// is copied by new string(sbyte*), which reads up to the terminator and gives an empty
			// string for a null pointer.
			Marshal.FreeHGlobal(ip);
			return new string(value);
		}

		public void CleanUp() {
			NativeMethods.Cleanup(manager);
		}

		public void ClearBuffer() {
			NativeMethods.ClearBuffer(manager);
		}

		public int GetState() {
			// Read straight from the native object's memory rather than through a native call.
			return manager->state;
		}

		public long GetTDCStatusRegister(int index) {
			return NativeMethods.GetStatus(manager,index);
		}

		public void SetMaxDevices(int deviceCount) {
			NativeMethods.SetMaxDevices(manager,deviceCount);
		}
	}

}
