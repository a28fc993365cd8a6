/*
 * Wraps the service control manager for one named service at a time. Each public method opens the
 * manager with connect access, opens the service with only the right its call needs, makes that
 * one call and closes both handles. Only a failure to open the manager throws; a service that
 * can't be opened is skipped without error. Nothing here waits for a state change, so callers poll
 * GetServiceStatus after StopService.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VxServer
{
	/// <summary>
	/// Queries, stops and starts a service through the service control manager (advapi32.dll).
	/// </summary>
	public static class RestartDrvClass
	{
		private const uint SC_MANAGER_CONNECT = 0x0001;
		private const uint SERVICE_QUERY_STATUS = 0x0004;
		private const uint SERVICE_START = 0x0010;
		private const uint SERVICE_STOP = 0x0020;
		/// <summary>
		/// A control code passed to ControlService, not an access right, so it can share the value
		/// 1 with SC_MANAGER_CONNECT.
		/// </summary>
		private const uint SERVICE_CONTROL_STOP = 0x0001;

		/// <summary>
		/// Mirrors the native SERVICE_STATUS as seven 32-bit fields in this order; ServiceState has
		/// an int base, so its values 1 to 7 line up with the native state codes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SERVICE_STATUS
		{
			public int dwServiceType;
			public ServiceState dwCurrentState;
			public int dwControlsAccepted;
			public int dwWin32ExitCode;
			public int dwServiceSpecificExitCode;
			public int dwCheckPoint;
			public int dwWaitHint;
		}

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool QueryServiceStatus(IntPtr hService, ref SERVICE_STATUS lpServiceStatus);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool ControlService(IntPtr hService, uint dwControl, ref SERVICE_STATUS lpServiceStatus);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool StartService(IntPtr hService, int dwNumServiceArgs, string[] lpServiceArgVectors);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CloseServiceHandle(IntPtr hSCObject);

		/// <summary>
		/// A service that isn't installed gives NotFound rather than an exception.
		/// </summary>
		public static ServiceState GetServiceStatus(string serviceName)
		{
			SERVICE_STATUS status = new SERVICE_STATUS();
			IntPtr hSCManager;
			IntPtr hService = OpenService(serviceName, SERVICE_QUERY_STATUS, out hSCManager);
			if (hService != IntPtr.Zero)
			{
				// If the query fails, the zeroed status is kept and the result is NotFound, as it
				// is when the service can't be opened.
				QueryServiceStatus(hService, ref status);
				CloseServiceHandle(hService);
			}
			CloseServiceHandle(hSCManager);
			return status.dwCurrentState;
		}

		public static void StopService(string serviceName)
		{
			SERVICE_STATUS status = new SERVICE_STATUS();
			IntPtr hSCManager;
			IntPtr hService = OpenService(serviceName, SERVICE_STOP, out hSCManager);
			if (hService != IntPtr.Zero)
			{
				ControlService(hService, SERVICE_CONTROL_STOP, ref status);
				CloseServiceHandle(hService);
			}
			CloseServiceHandle(hSCManager);
		}

		public static void StartService(string serviceName)
		{
			IntPtr hSCManager;
			IntPtr hService = OpenService(serviceName, SERVICE_START, out hSCManager);
			if (hService != IntPtr.Zero)
			{
				// Three arguments select the extern StartService, not the public method; no start
				// arguments are passed.
				StartService(hService, 0, null);
				CloseServiceHandle(hService);
			}
			CloseServiceHandle(hSCManager);
		}

		/// <summary>
		/// Returns IntPtr.Zero when the service can't be opened; the manager handle is always
		/// returned for the caller to close.
		/// </summary>
		private static IntPtr OpenService(string serviceName, uint dwDesiredAccess, out IntPtr hSCManager)
		{
			hSCManager = OpenSCManager(null, null, SC_MANAGER_CONNECT);
			if (hSCManager == IntPtr.Zero)
			{
				// Win32Exception reads the error OpenSCManager left, which SetLastError keeps;
				// each public method passes it on to its caller.
				throw new Win32Exception();
			}
			return OpenService(hSCManager, serviceName, dwDesiredAccess);
		}
	}
}
