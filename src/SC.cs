/*
 * Wraps the Win32 service control manager in two static calls: InstallService registers a service
 * that runs in its own process, and UninstallService stops and deletes a service by name. Each
 * call opens the manager with full access, then gets a service handle, then closes both handles
 * before returning. A zero handle from opening the manager, or from creating or opening the
 * service, raises a plain Exception naming that step and the service.
 */
using System;
using System.Runtime.InteropServices;

namespace SimInst
{
	/// <summary>
	/// Installs and removes Windows services through the service control manager in advapi32.
	/// </summary>
	public class SC
	{
		/// <summary>
		/// These are the access masks and codes of the advapi32 service API.
		/// SERVICE_WIN32_OWN_PROCESS gives the service a process of its own, and
		/// SERVICE_ERROR_NORMAL logs a failed start and lets boot go on.
		/// </summary>
		private const int SC_MANAGER_ALL_ACCESS = 0xF003F;
		private const int SERVICE_ALL_ACCESS = 0xF01FF;
		private const int SERVICE_WIN32_OWN_PROCESS = 0x10;
		private const int SERVICE_ERROR_NORMAL = 1;
		private const int SERVICE_CONTROL_STOP = 1;

		[DllImport("advapi32.dll")]
		private static extern IntPtr OpenSCManager(string machineName, string databaseName, int desiredAccess);

		[DllImport("advapi32.dll")]
		private static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, int desiredAccess, int serviceType, int startType, int errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

		[DllImport("advapi32.dll")]
		private static extern IntPtr OpenService(IntPtr scManager, string serviceName, int desiredAccess);

		[DllImport("advapi32.dll")]
		private static extern bool ControlService(IntPtr service, int control, ref ServiceStatus status);

		[DllImport("advapi32.dll")]
		private static extern bool DeleteService(IntPtr service);

		[DllImport("advapi32.dll")]
		private static extern bool CloseServiceHandle(IntPtr handle);

		/// <summary>
		/// startType is 2 for automatic start and 3 for demand start.
		/// </summary>
		public static void InstallService(string serviceName, string displayName, int startType, string path, string dependencies)
		{
			// Null machine and database names select the active service database on the local
			// machine.
			IntPtr scManager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
			if(scManager == IntPtr.Zero)
				throw new Exception("Open service manager failed!");

			// A null start name and password run the service as LocalSystem, and a null load order
			// group puts it in no group. The dependencies string is passed through unchanged.
			IntPtr service = CreateService(scManager, serviceName, displayName, SERVICE_ALL_ACCESS, 
				SERVICE_WIN32_OWN_PROCESS, startType, SERVICE_ERROR_NORMAL, path, null, IntPtr.Zero, 
				dependencies, null, null);
			if(service == IntPtr.Zero)
			{
				// The manager handle is closed before the throw, so a failed create does not leave
				// it open.
				CloseServiceHandle(scManager);
				throw new Exception(string.Format("Create service \"{0}\" failed!", serviceName));
			}

			CloseServiceHandle(service);
			CloseServiceHandle(scManager);
		}

		/// <summary>
		/// The service is stopped before it is deleted. A service that is already stopped fails
		/// the stop, which is ignored.
		/// </summary>
		public static void UninstallService(string serviceName)
		{
			IntPtr scManager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
			if(scManager == IntPtr.Zero)
				throw new Exception("Open service manager failed!");

			IntPtr service = OpenService(scManager, serviceName, SERVICE_ALL_ACCESS);
			if(service == IntPtr.Zero)
			{
				CloseServiceHandle(scManager);
				throw new Exception(string.Format("Open service \"{0}\" failed!", serviceName));
			}

			ServiceStatus status = new ServiceStatus();
			// Stopping first lets the service end before the delete. The status buffer receives
			// the stop call's report, and nothing reads it.
			ControlService(service, SERVICE_CONTROL_STOP, ref status);
			DeleteService(service);

			CloseServiceHandle(service);
			CloseServiceHandle(scManager);
		}
	}
}
