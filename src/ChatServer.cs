using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VxServer
{
	/// <summary>
	/// Relays data between remote devices and the clients of their virtual servers. A device
	/// connects on myPort and registers a virtual IP with its first message; ten virtual servers
	/// are then opened on that IP. What a client sends goes through ring iNum of
	/// My_VirtualServerJob4ProcPackage to the device as [channel][data]; what the device sends in
	/// the same form goes to the clients of that channel. Channel = port - iVirtualServerIOPort.
	/// </summary>
	public static class ChatServer
	{
		/// <summary>
		/// Guards slot allocation, the client list and the producers of every ring.
		/// </summary>
		private static readonly object oLock = new object();

		/// <summary>
		/// The registered device of each slot iNum.
		/// </summary>
		private static Global.RealUser[] RealUsers = new Global.RealUser[Global.iProcThreadNum];

		private static List<Global.User> VirtualClients = new List<Global.User>();

		/// <summary>
		/// Listens for devices on all local addresses. Each receive is taken as one message.
		/// </summary>
		public static void Start()
		{
			Socket sListen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			sListen.Bind(new IPEndPoint(IPAddress.Any, Global.myPort));
			sListen.Listen(Global.iListenSize);
			sListen.BeginAccept(new AsyncCallback(OnDeviceAccept), sListen);
		}

		/// <summary>
		/// Sends each chunk queued in ring iNum to its device, channel first. Called by the
		/// slot's ThreadVirtualServer, the only consumer of that ring.
		/// </summary>
		public static void Proc_VirtualServerToRealClient(int iNum, EndPoint ep)
		{
			Global.JOB4PROCVIRTUALPACKAGE job = Global.My_VirtualServerJob4ProcPackage;
			while (job.Job_out[iNum] != job.Job_in[iNum])
			{
				uint uiJob = job.Job_out[iNum];
				Global.User X = job.X[iNum, uiJob];
				byte[] bSend = new byte[job.uiDataLen[iNum, uiJob] + 1];
				bSend[0] = (byte)(X.iRecordVirtualServerSocketPort - Global.iVirtualServerIOPort);
				for (int i = 1; i < bSend.Length; i++)
				{
					bSend[i] = job.bData[iNum, uiJob, i - 1];
				}
				try
				{
					X.sRecordRealClientSocket.Send(bSend);
				}
				catch
				{
				}
				job.Job_out[iNum] = (uiJob + 1) % (uint)Global.iProcVirtualPackageJobSize;
			}
		}

		private static void OnDeviceAccept(IAsyncResult ar)
		{
			Socket sListen = (Socket)ar.AsyncState;
			Global.User user = new Global.User(sListen.EndAccept(ar));
			sListen.BeginAccept(new AsyncCallback(OnDeviceAccept), sListen);
			ReceiveDevice(user, -1);
		}

		/// <summary>
		/// iNum is the device's slot, or -1 until its first message registers it.
		/// </summary>
		private static void ReceiveDevice(Global.User user, int iNum)
		{
			try
			{
				user.Sock.BeginReceive(user.Data, 0, user.Data.Length, SocketFlags.None, ar => OnDeviceReceive(ar, user, iNum), null);
			}
			catch
			{
				CloseDevice(user, iNum);
			}
		}

		private static void OnDeviceReceive(IAsyncResult ar, Global.User user, int iNum)
		{
			int iLen = 0;
			try
			{
				iLen = user.Sock.EndReceive(ar);
			}
			catch
			{
			}
			if (iLen == 0)
			{
				CloseDevice(user, iNum);
				return;
			}
			if (iNum < 0)
			{
				iNum = RegisterDevice(user);
				if (iNum < 0)
				{
					CloseDevice(user, iNum);
					return;
				}
			}
			else
			{
				int iPort = Global.iVirtualServerIOPort + user.Data[0];
				Global.User[] clients;
				lock (oLock)
				{
					clients = VirtualClients.FindAll(x => x.sRecordRealClientSocket == user.Sock && x.iRecordVirtualServerSocketPort == iPort).ToArray();
				}
				foreach (Global.User X in clients)
				{
					try
					{
						X.Sock.Send(user.Data, 1, iLen - 1, SocketFlags.None);
					}
					catch
					{
					}
				}
			}
			ReceiveDevice(user, iNum);
		}

		/// <summary>
		/// The first message: byte 0 is the length of the virtual IP, then its text. Returns the
		/// slot, or -1 when the IP is too long, no slot is free or its servers can't be opened.
		/// </summary>
		private static int RegisterDevice(Global.User user)
		{
			Global.RealUser ru = new Global.RealUser(user.Data, 1, user.Data[0]);
			Global.JOB4PROCVIRTUALPACKAGE job = Global.My_VirtualServerJob4ProcPackage;
			int iNum;
			if (ru.szVirtualIP == null)
			{
				return -1;
			}
			ru.sClientSocket = user.Sock;
			ru.szClientIP = ((IPEndPoint)user.Sock.RemoteEndPoint).Address.ToString();
			ru.szClientPort = ((IPEndPoint)user.Sock.RemoteEndPoint).Port.ToString();
			lock (oLock)
			{
				iNum = Array.IndexOf(job.bManageFlag, (byte)0);
				if (iNum < 0)
				{
					return -1;
				}
				job.bManageFlag[iNum] = 1;
				job.szVirtualIP[iNum] = ru.szVirtualIP;
				RealUsers[iNum] = ru;
			}
			try
			{
				ru.sVirtualServerIO = ListenVirtual(iNum, Global.iVirtualServerIOPort);
				ru.sVirtualServerCmd = ListenVirtual(iNum, Global.iVirtualServerCmdPort);
				ru.sVirtualServerCom1 = ListenVirtual(iNum, Global.iVirtualServerCom1Port);
				ru.sVirtualServerCom2 = ListenVirtual(iNum, Global.iVirtualServerCom2Port);
				ru.sVirtualServerCom3 = ListenVirtual(iNum, Global.iVirtualServerCom3Port);
				ru.sVirtualServerCom4 = ListenVirtual(iNum, Global.iVirtualServerCom4Port);
				ru.sVirtualServerCom5 = ListenVirtual(iNum, Global.iVirtualServerCom5Port);
				ru.sVirtualServerCom6 = ListenVirtual(iNum, Global.iVirtualServerCom6Port);
				ru.sVirtualServerCom7 = ListenVirtual(iNum, Global.iVirtualServerCom7Port);
				ru.sVirtualServerCom8 = ListenVirtual(iNum, Global.iVirtualServerCom8Port);
			}
			catch
			{
				FreeSlot(iNum);
				return -1;
			}
			ru._ThreadProcVirtualData = new Thread(new ThreadStart(new ThreadVirtualServer(iNum, 5).ThreadProc));
			ru._ThreadProcVirtualData.IsBackground = true;
			ru._ThreadProcVirtualData.Start();
			return iNum;
		}

		private static Socket ListenVirtual(int iNum, int iPort)
		{
			Socket sListen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			sListen.Bind(new IPEndPoint(IPAddress.Parse(RealUsers[iNum].szVirtualIP), iPort));
			sListen.Listen(Global.iVirtualServerListenSize);
			sListen.BeginAccept(ar => OnVirtualAccept(ar, iNum), sListen);
			return sListen;
		}

		private static void OnVirtualAccept(IAsyncResult ar, int iNum)
		{
			Socket sListen = (Socket)ar.AsyncState;
			Global.User X;
			try
			{
				X = new Global.User(sListen.EndAccept(ar));
				sListen.BeginAccept(ar2 => OnVirtualAccept(ar2, iNum), sListen);
			}
			catch
			{
				// The listener was closed with its device.
				return;
			}
			X.sRecordVirtualServerSocket = sListen;
			X.iRecordVirtualServerSocketPort = ((IPEndPoint)sListen.LocalEndPoint).Port;
			X.sRecordRealClientSocket = RealUsers[iNum].sClientSocket;
			lock (oLock)
			{
				VirtualClients.Add(X);
			}
			ReceiveVirtual(X, iNum);
		}

		private static void ReceiveVirtual(Global.User X, int iNum)
		{
			try
			{
				X.Sock.BeginReceive(X.Data, 0, Global.iVirtualDataSize, SocketFlags.None, ar => OnVirtualReceive(ar, X, iNum), null);
			}
			catch
			{
				CloseVirtual(X);
			}
		}

		/// <summary>
		/// Puts what a client sent into ring iNum, for the slot's thread to send on.
		/// </summary>
		private static void OnVirtualReceive(IAsyncResult ar, Global.User X, int iNum)
		{
			Global.JOB4PROCVIRTUALPACKAGE job = Global.My_VirtualServerJob4ProcPackage;
			int iLen = 0;
			try
			{
				iLen = X.Sock.EndReceive(ar);
			}
			catch
			{
			}
			if (iLen == 0)
			{
				CloseVirtual(X);
				return;
			}
			lock (oLock)
			{
				uint uiJob = job.Job_in[iNum];
				for (int i = 0; i < iLen; i++)
				{
					job.bData[iNum, uiJob, i] = X.Data[i];
				}
				job.uiDataLen[iNum, uiJob] = (uint)iLen;
				job.ep[iNum, uiJob] = X.Sock.RemoteEndPoint;
				job.X[iNum, uiJob] = X;
				job.Job_in[iNum] = (uiJob + 1) % (uint)Global.iProcVirtualPackageJobSize;
			}
			ReceiveVirtual(X, iNum);
		}

		private static void CloseVirtual(Global.User X)
		{
			lock (oLock)
			{
				VirtualClients.Remove(X);
			}
			X.Sock.Close();
		}

		private static void CloseDevice(Global.User user, int iNum)
		{
			user.Sock.Close();
			if (iNum >= 0)
			{
				FreeSlot(iNum);
			}
		}

		/// <summary>
		/// Closes the slot's virtual servers and their clients, ends its thread and frees the
		/// slot, so the same virtual IP can register again.
		/// </summary>
		private static void FreeSlot(int iNum)
		{
			Global.RealUser ru = RealUsers[iNum];
			Socket[] listeners = { ru.sVirtualServerIO, ru.sVirtualServerCmd, ru.sVirtualServerCom1, ru.sVirtualServerCom2, ru.sVirtualServerCom3,
				ru.sVirtualServerCom4, ru.sVirtualServerCom5, ru.sVirtualServerCom6, ru.sVirtualServerCom7, ru.sVirtualServerCom8 };
			if (ru._ThreadProcVirtualData != null)
			{
				ru._ThreadProcVirtualData.Abort();
			}
			foreach (Socket s in listeners)
			{
				if (s != null)
				{
					s.Close();
				}
			}
			lock (oLock)
			{
				foreach (Global.User X in VirtualClients.FindAll(x => x.sRecordRealClientSocket == ru.sClientSocket))
				{
					X.Sock.Close();
				}
				VirtualClients.RemoveAll(x => x.sRecordRealClientSocket == ru.sClientSocket);
				Global.My_VirtualServerJob4ProcPackage.bManageFlag[iNum] = 0;
			}
		}
	}
}
