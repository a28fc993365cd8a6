/*
 * Process-wide shared state kept as public static fields: fixed TCP port numbers, buffer and queue
 * sizes, feature switches, socket and address slots, and three preallocated job containers built
 * from those sizes. The nested types describe the records these containers hold: User pairs a
 * socket with receive buffers, and RealUser holds one device's settings and its ten virtual server
 * sockets. Static initializers run in textual order, so every size field is declared above the
 * container that reads it; moving one below would build zero-length arrays.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace VxServer
{
	public class Global
	{
		/// <summary>
		/// The I/O port sits just below the command port, and each COM port n is 10000 + n, so Com1
		/// is 10001 and Com8 is 10008, one port for each of the ten virtual server sockets in
		/// RealUser.
		/// </summary>
		public const int iVirtualServerIOPort = 9999;
		public const int iVirtualServerCmdPort = 10000;
		public const int iVirtualServerCom1Port = 10001;
		public const int iVirtualServerCom2Port = 10002;
		public const int iVirtualServerCom3Port = 10003;
		public const int iVirtualServerCom4Port = 10004;
		public const int iVirtualServerCom5Port = 10005;
		public const int iVirtualServerCom6Port = 10006;
		public const int iVirtualServerCom7Port = 10007;
		public const int iVirtualServerCom8Port = 10008;
		public static string szVer = "VxServer Ver1.02 2014/07/21";
		public static uint uiReadCount = 1u;
		public static uint uiWriteCount = 1u;
		public static uint uiDeviceNum = 10000u;
		public static int ilvMainItemIndex = 0;
		public static int ilvMainScrollIndex = 0;
		public static uint uiRestartDriver = 0u;
		public static uint uiIsfrmOptionUsed = 0u;
		public static uint uiModbusNum = 11u;
		public static uint uiModuleNameSize = 40u;
		public static byte bPacketVersion = 2;
		public static ushort usSDStationID = 0;
		public static int iWriteCounterSize = 8;
		public static byte bDIMAX = 32;
		public static byte bDOMAX = 32;
		public static byte bAIMAX = 32;
		public static byte bAOMAX = 32;
		public static byte bCounterMax = 32;
		public static int iUDPLocalPort = 57188;
		public static int iVars = 0;
		public static int myPort = 11000;
		public static Socket sUDPSendToRemote;
		public static IPEndPoint ipeUDPSendToRemote;
		public static IPAddress myIP;
		public static IPAddress GetLocalIP;
		/// <summary>
		/// Fixed capacity of 100 addresses, so any index into it must stay within 0 to 99.
		/// </summary>
		public static IPAddress[] LocalIP = new IPAddress[100];
		public static int iLocalIPCount = 0;
		public static string szParentNode;
		public static int iStationIDIndex = -1;
		public static int iProcLogFileJobSize = 10000;
		public static uint uiProcLogFileNum = 200u;
		/// <summary>
		/// Sized from uiProcLogFileNum, which is declared just above, giving 200 + 10 = 210 slots.
		/// </summary>
		public static ListViewItem[] lviItem1 = new ListViewItem[uiProcLogFileNum + 10u];
		public static DateTime dtstart;
		public static DateTime dtOldTime;
		public static TimeSpan tsSDFileTime;
		public static DateTime dtUploadSDTimeOut;
		public static TimeSpan tsUploadSDTimeOut;
		public static Socket sRecordSock;
		/// <summary>
		/// Built during static initialization after iProcLogFileJobSize is set, so each of its
		/// arrays gets 10000 entries.
		/// </summary>
		public static JOB4PROCLOGFILE M_Job4ProcLogFile = new JOB4PROCLOGFILE();
		public static int ilvMsgIndex = 0;
		public static int ilvStationIDIndex = 0;
		public static int ilvMBIndex = 0;
		public static int iItemMaxSize = 1024;
		public static int iItemCount = 0;
		public static string szBackupLANNOTRA_DEVICE = "lannotra_device.ini";
		public static int iCloseTime = 20;
		public static int iVerifyTime = 30;
		public static byte bIsEnableVerifyDevice = 1;
		public static byte bIsEnableEncryptionPacket = 0;
		public static int iConfirmVerifyValue = 352646;
		public static int iConfirmEncryptionValue = 136069;
		public static int iSDFileNameSize = 40;
		public static int iUploadSDTimeOut = 10;
		/// <summary>
		/// Each of these four pairs holds its two values as strings, so callers must parse them
		/// before any numeric comparison.
		/// </summary>
		public static string[] szUpdateTimeGT540 = new string[2]
		{
			"0",
			"99999999"
		};
		public static string[] szUpdateTimeG4500 = new string[2]
		{
			"1",
			"999999"
		};
		public static string[] szHeartbeatTimeGT540 = new string[2]
		{
			"0",
			"99999999"
		};
		public static string[] szHeartbeatTimeG4500 = new string[2]
		{
			"0",
			"3600"
		};
		public static int iSocketErr = 0;
		public static int iVirtualServerListenSize = 32;
		public static int iListenSize = 8000;
		public static int iDataSize = 1460;
		public static int iVirtualDataSize = 1000;
		public static int iSmartDataSize = 1600;
		public static int iSmartMaxCount = 16;
		public static int iChkSockCount = 0;
		public static int iProcPackageDataLen = 1460;
		public static uint iProcPackageJobSize = 30000u;
		public static byte bVirtualIPLen = 32;
		/// <summary>
		/// Allocates iProcPackageJobSize by iProcPackageDataLen bytes as soon as Global is first
		/// used: 30000 × 1460 = 43,800,000 bytes.
		/// </summary>
		public static JOB4PROCPACKAGE M_Job4ProcPackage = new JOB4PROCPACKAGE();
		public static int iProcThreadNum = 128;
		public static int iProcVirtualPackageJobSize = 1000;
		/// <summary>
		/// The largest allocation here: 128 threads × 1000 jobs × 1460 bytes = 186,880,000 bytes
		/// for bData alone.
		/// </summary>
		public static JOB4PROCVIRTUALPACKAGE My_VirtualServerJob4ProcPackage = new JOB4PROCVIRTUALPACKAGE();
		public static uint uiUploadSDFileCmd0PackageTotal = 0u;
		public static uint uiUploadSDFileCmd0PackageNum = 0u;
		public static int iUploadSDFileDataSize = 0;
		public static byte bSDFileErr = 0;
		public static uint uiTotalFiles = 0u;
		public static byte bModbusNameLen = 20;
		public static uint uiProcPacketNum = 200u;
		public static int iMaxPacketSize = 1000;
		public static int iRecordLen = 0;

		/// <summary>
		/// Three parallel arrays of 10000 entries each, so one index selects a status, a message
		/// and a time together; Job_in and Job_out start at zero.
		/// </summary>
		public class JOB4PROCLOGFILE
		{
			public uint Job_in;

			public uint Job_out;

			public int[] iStatus = new int[Global.iProcLogFileJobSize];

			public string[] szLogMsg = new string[Global.iProcLogFileJobSize];

			public string[] szDateTime = new string[Global.iProcLogFileJobSize];
		}

		/// <summary>
		/// Per-connection record; the constructor sets only the socket, and every other field keeps
		/// its default until assigned elsewhere.
		/// </summary>
		public class User
		{
			public Socket Sock;
			public Socket sRecordVirtualServerSocket;
			public Socket sRecordRealClientSocket;
			public int iRecordVirtualServerSocketPort;
			/// <summary>
			/// Sized from iDataSize (1460) when each User is created; changing iDataSize later does
			/// not resize buffers already built.
			/// </summary>
			public byte[] Data = new byte[Global.iDataSize];
			public byte[] bSmartData = new byte[Global.iSmartDataSize];
			public byte bIPLen;
			public string szVirtualIP;
			public string szModuleName;
			public string szFWVer;
			public int iSmartDataLen;
			public int iSmartCount;
			public byte bChkFlag;

			public User(Socket s)
			{
				Sock = s;
			}
		}

		/// <summary>
		/// Single shared queue whose four arrays are indexed together, so slot k holds one job's
		/// bytes, their length, the sender endpoint and the owning User.
		/// </summary>
		public class JOB4PROCPACKAGE
		{
			public uint Job_in;
			public uint Job_out;
			public byte[,] bData = new byte[Global.iProcPackageJobSize, Global.iProcPackageDataLen];
			public uint[] uiDataLen = new uint[Global.iProcPackageJobSize];
			public EndPoint[] ep = new EndPoint[Global.iProcPackageJobSize];
			public User[] X = new User[Global.iProcPackageJobSize];
		}

		/// <summary>
		/// Same layout as JOB4PROCPACKAGE with a leading thread index, so each of the 128 threads
		/// gets its own 1000-slot queue and its own Job_in and Job_out counters.
		/// </summary>
		public class JOB4PROCVIRTUALPACKAGE
		{
			public uint[] Job_in = new uint[Global.iProcThreadNum];
			public uint[] Job_out = new uint[Global.iProcThreadNum];
			public byte[,,] bData = new byte[Global.iProcThreadNum, Global.iProcVirtualPackageJobSize, Global.iProcPackageDataLen];
			public uint[,] uiDataLen = new uint[Global.iProcThreadNum, Global.iProcVirtualPackageJobSize];
			public EndPoint[,] ep = new EndPoint[Global.iProcThreadNum, Global.iProcVirtualPackageJobSize];
			public User[,] X = new User[Global.iProcThreadNum, Global.iProcVirtualPackageJobSize];
			public byte[] bManageFlag = new byte[Global.iProcThreadNum];
			public string[] szVirtualIP = new string[Global.iProcThreadNum];
		}

		public class RealUser
		{
			public string szVirtualIP;
			public byte bIPLen;
			public byte bLock;
			public byte bDHCP;
			public byte bSig;
			public byte bConMethod;
			public byte bConPriority;
			public byte bCloseTime;
			public string szVirtualMask;
			public string szVirtualGateway;
			public string szVirtualMac;
			public string szModuleName;
			public string szAlias;
			public string szFWVer;
			public byte bComNum;
			public ushort usHeartbeat;
			public ushort usServerTimingSend;
			public byte bConStatus;
			public DateTime dtHBOldTime;
			public Socket sClientSocket;
			public string szClientIP;
			public string szClientPort;
			public DateTime dtVerifyDeviceOldTime;
			public byte bVerifyDeviceFlag;
			public byte bVerifyDataLowByte;
			public byte bVerifyDataHiByte;
			public long lVerifyDataSummary;
			public byte bEnableExpertMode;
			public Socket sVirtualServerIO;
			public Socket sVirtualServerCmd;
			public Socket sVirtualServerCom1;
			public Socket sVirtualServerCom2;
			public Socket sVirtualServerCom3;
			public Socket sVirtualServerCom4;
			public Socket sVirtualServerCom5;
			public Socket sVirtualServerCom6;
			public Socket sVirtualServerCom7;
			public Socket sVirtualServerCom8;
			public System.Threading.Thread _ThreadProcVirtualData;
			public uint uiLastDataLen;

			/// <summary>
			/// Builds szVirtualIP one character per byte from bBytes[iIndex] through bBytes[iIndex
			/// + iCount - 1], taking each byte as a character code; with iIndex 4 and iCount 3 it
			/// reads bytes 4, 5 and 6. If iCount is 0 or above bVirtualIPLen (32), nothing is read
			/// and szVirtualIP stays null.
			/// </summary>
			public RealUser(byte[] bBytes, int iIndex, int iCount)
			{
				if (iCount <= bVirtualIPLen)
					for (int i = 0; i < iCount; i++)
						szVirtualIP += Convert.ToChar(bBytes[i + iIndex]);
			}
		}
	}
}
