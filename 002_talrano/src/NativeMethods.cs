using System.Runtime.InteropServices;

namespace talrano {

	/// <summary>
	/// The native driver object that the driver constructs in memory from New; only its state is
	/// read from managed code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct TDCManager {
		public int state;
	}

	/// <summary>
	/// The driver's information record of one board, copied into HPTDCInfo by GetTDCInfo.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct TDCInfo {
		public const int TABLE_SIZE=1024;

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
		public fixed int INLCorrection[TABLE_SIZE];
		public fixed short DNLData[TABLE_SIZE];
		public byte flashValid;
		public byte boardConfiguration;
		public int bufferSize;
	}

	/// <summary>
	/// The calls into the TDC board driver, hptdc_driver, that HPTDCManager makes.
	/// </summary>
	internal static unsafe class NativeMethods {

		private const string DRIVER="hptdc_driver";

		[DllImport(DRIVER)]
		public static extern void* New(uint size);

		[DllImport(DRIVER)]
		public static extern TDCManager* ConstructTDCManager(TDCManager* memory,int vendorId,int deviceId);

		[DllImport(DRIVER)]
		public static extern void Delete(void* memory);

		[DllImport(DRIVER)]
		public static extern void Start(TDCManager* manager);

		[DllImport(DRIVER)]
		public static extern void Stop(TDCManager* manager);

		[DllImport(DRIVER)]
		public static extern void Pause(TDCManager* manager);

		[DllImport(DRIVER)]
		public static extern void Continue(TDCManager* manager);

		[DllImport(DRIVER)]
		public static extern int GetDriverVersion(TDCManager* manager);

		[DllImport(DRIVER)]
		public static extern void SetTDCSerialNumber(TDCManager* manager,int index,uint serialNumber);

		[DllImport(DRIVER)]
		public static extern void ReconfigureBoards(TDCManager* manager);

		[DllImport(DRIVER)]
		public static extern void WriteConfigFlash(TDCManager* manager);

		/// <summary>Sets one "key=value" line.</summary>
		[DllImport(DRIVER)]
		public static extern void SetParameter(TDCManager* manager,sbyte* config);

		// C has no overloads, so the two-string form has its own entry point.
		[DllImport(DRIVER,EntryPoint="SetParameterValue")]
		public static extern void SetParameter(TDCManager* manager,sbyte* property,sbyte* value);

		[DllImport(DRIVER)]
		public static extern bool ReadConfigurationFile(TDCManager* manager,sbyte* filename);

		[DllImport(DRIVER)]
		public static extern void ReadConfigurationString(TDCManager* manager,sbyte* config);

		/// <summary>Returns the stored value in the driver's own memory.</summary>
		[DllImport(DRIVER)]
		public static extern sbyte* GetParameter(TDCManager* manager,sbyte* parameter);

		[DllImport(DRIVER)]
		public static extern void Cleanup(TDCManager* manager);

		[DllImport(DRIVER)]
		public static extern void ClearBuffer(TDCManager* manager);

		[DllImport(DRIVER)]
		public static extern long GetStatus(TDCManager* manager,int index);

		[DllImport(DRIVER)]
		public static extern void SetMaxDevices(TDCManager* manager,int deviceCount);

		/// <summary>Returns the driver's record of the board at index, or null where there is none.</summary>
		[DllImport(DRIVER)]
		public static extern TDCInfo* GetTDCInfo(TDCManager* manager,int index);
	}

}
