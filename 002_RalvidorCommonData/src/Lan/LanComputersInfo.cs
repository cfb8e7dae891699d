using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralvidor.CommonData.Lan
{
	public class LanComputersInfo
	{
		/// <summary>
		/// Returned by NetServerEnum when the buffer holds only part of the list.
		/// </summary>
		public const UInt32 ERROR_MORE_DATA = 234;
		public const UInt32 ERROR_SUCCESS = 0;

		#region Define API Functions
		[DllImport("netapi32.dll")]
		public static extern int NetApiBufferFree(IntPtr buffer);

		[DllImport("netapi32.dll")]
		public static extern int NetServerEnum(
									[MarshalAs(UnmanagedType.LPWStr)] string servername,
									int level,
									out IntPtr bufptr,
									int prefmaxlen,
									ref int entriesread,
									ref int totalentries,
									SV_101_TYPES servertype,
									[MarshalAs(UnmanagedType.LPWStr)] string domain,
									IntPtr resume_handle
									);

		[DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetMessageBufferSend(
									string servername,     //domain
									string msgname,        //Target 
									string fromname,       //Sender 
									string buf,
									int buflen
									);
		#endregion
		#region Registry functions
		/// <summary>
		/// Returns empty when the key is missing or reading fails. A non-string value throws
		/// InvalidCastException, which is caught and also gives empty.
		/// </summary>
		public static string HKLM_GetString(string path, string key)
		{
			try
			{
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
				if (rk == null) return string.Empty;
				return (string)rk.GetValue(key);
			}
			catch { return string.Empty; }
		}
		#endregion

		#region Public static methods
		/// <summary>
		/// The result has the form "MACHINE(Owner), ProductName", with the service pack appended
		/// when present. For example, "PC1(Admin), Windows 7 Professional Service Pack 1" once
		/// "Microsoft " is stripped.
		/// </summary>
		public static string GetPCFriendlyName()
		{
			string OSFriendlyName = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
			string OsCsd = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion"); //Service Pack version
			string OsOwner = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "RegisteredOwner");
			if (OSFriendlyName != string.Empty)
				return Environment.MachineName + "(" + OsOwner + ")" + ", " + OSFriendlyName.Replace("Microsoft ", string.Empty) + (OsCsd != string.Empty ? " " + OsCsd : string.Empty);
			else
				return string.Empty;
		}

		/// <summary>
		/// Lists computers of the given type known to the local browse list.
		/// </summary>
		public static List<SERVER_INFO_101> GetServerList(SV_101_TYPES ServerType)
		{
			Int32 dwEntriesread = 0;
			Int32 dwTotalentries = 0;
			int ret = 0;
			List<SERVER_INFO_101> list = new List<SERVER_INFO_101>();
			// Clears IpAdressHelper's cache before each listing.
			IpAdressHelper.ClearCash();
			try
			{
				do
				{
					IntPtr pUnmanagedAddresses = new IntPtr();
					// Level 101 matches SERVER_INFO_101, and prefmaxlen -1 lets the API allocate
					// as much as the whole list needs.
					ret = NetServerEnum(null, 101, out pUnmanagedAddresses, -1, ref dwEntriesread, ref dwTotalentries, ServerType, null, IntPtr.Zero);
					// Entries are read on any return code when some were returned.
					if (ret == 0 || ret == ERROR_MORE_DATA || dwEntriesread > 0)
					{
						IntPtr Current = pUnmanagedAddresses;
						for (int I = 0; I < dwEntriesread; I++)
						{
							SERVER_INFO_101 serverInfo = (SERVER_INFO_101)
																			Marshal.PtrToStructure(Current,
																				typeof(SERVER_INFO_101));
							// Entries are contiguous, so step by the marshalled struct size: 24
							// bytes in a 32-bit process, 40 in a 64-bit one.
							Current += (Marshal.SizeOf(serverInfo));
							list.Add(serverInfo);
						}
					}
					// Freed on every pass. PtrToStructure has already copied the strings into
					// managed memory.
					NetApiBufferFree(pUnmanagedAddresses);
				// The resume handle of NetServerEnum is reserved, so a repeated call would return
				// the same first entries; one call with prefmaxlen -1 gives all that is available.
				} while (false);
			}
			catch
			{
				// On any exception, the entries collected so far are returned.
				return list;
			}
			return list;
		}

		/// <summary>
		/// The NetMessageBufferSend function is used to send a message buffer to a message-alias on 
		/// a specified computer.The computer that receives the message buffer sees the file named by the 
		/// target message-alias displayed on its screen. NetMessageBufferSend is only for use when sending 
		/// messages to computers running versions of Microsoft Windows 95 that are configured in user-level 
		/// security mode. For information about user-level security, see the Microsoft Windows 95 resource kit.
		/// </summary>
		/// <param name="serverName">Pointer to a constant string that specifies the DNS or NetBIOS name of the 
		/// remote server on which the function is to execute. If this parameter is NULL, the local computer 
		/// is used.</param>
		/// <param name="messageName">Pointer to a constant string that specifies the message alias to which 
		/// the message buffer should be sent.</param>
		/// <param name="fromName">Pointer to a constant string that specifies the message alias from which 
		/// the message buffer is being sent. If the msg_name string is sent to a computer running Windows NT or 
		/// Windows 95, the computer sees msg_ name as the name of the sender. 
		/// This parameter is ignored when the message is sent to a computer running LAN Manager.</param>
		/// <param name="strMsgBuffer">The message buffer being sent is obtained from the message buffer.</param>
		/// <param name="iMsgBufferLen">Specifies the length, in characters, of the msg_buffer parameter.</param>
		/// <returns>If the function succeeds, the return value is NERR_Success. Otherwise, use FormatMessage 
		/// function to get the error</returns>
		public static int NetMessageSend(string serverName, string messageName, string fromName, string strMsgBuffer, int iMsgBufferLen)
		{
			// The caller gives the length in characters, but the API takes bytes. Doubling for
			// UTF-16 turns 10 characters into 20 bytes.
			return
			NetMessageBufferSend(serverName, messageName, fromName, strMsgBuffer, iMsgBufferLen * 2);
		}

		#endregion

		/// <summary>
		/// Flag values combine bitwise, and sv101_type usually holds several at once.
		/// </summary>
		[Flags]
		public enum SV_101_TYPES : uint
		{
			/// <summary>
			/// All workstations .
			/// </summary>
			SV_TYPE_WORKSTATION = 0x00000001,
			/// <summary>
			/// All computers running server programs. This value indicates that any server is present, 
			/// regardless of what other server types are present. 
			/// </summary>
			SV_TYPE_SERVER = 0x00000002,
			/// <summary>
			/// SQL enabled servers.
			/// </summary>
			SV_TYPE_SQLSERVER = 0x00000004,
			/// <summary>
			/// Domain controllers.
			/// </summary>
			SV_TYPE_DOMAIN_CTRL = 0x00000008,
			/// <summary>
			/// Backup domain controllers.
			/// </summary>
			SV_TYPE_DOMAIN_BAKCTRL = 0x00000010,
			/// <summary>
			/// Server running the Timesource service.
			/// </summary>
			SV_TYPE_TIME_SOURCE = 0x00000020,
			/// <summary>
			/// Apple File Protocol servers. This is deprecated, because Macintosh is 
			/// no longer supported on Microsoft Windows NT Server 3.1 and later versions of the operating system.
			/// </summary>
			SV_TYPE_AFP = 0x00000040,
			/// <summary>
			/// Novell servers (reserved). 
			/// </summary>
			SV_TYPE_NOVELL = 0x00000080,
			/// <summary>
			/// Domain Member (reserved, not implemented).
			/// </summary>
			SV_TYPE_DOMAIN_MEMBER = 0x00000100,

			/// <summary>
			/// Server sharing print queue.
			/// </summary>
			SV_TYPE_PRINTQ_SERVER = 0x00000200,
			/// <summary>
			/// Server running dial-in service.
			/// </summary>
			SV_TYPE_DIALIN_SERVER = 0x00000400,
			/// <summary>
			/// Xenix/Unix servers.
			/// </summary>
			SV_TYPE_XENIX_SERVER = 0x00000800,
			/// <summary>
			/// Xenix/Unix servers.
			/// </summary>
			SV_TYPE_SERVER_UNIX = SV_TYPE_XENIX_SERVER,
			/// <summary>
			/// Windows NT.
			/// </summary>
			SV_TYPE_NT = 0x00001000,
			/// <summary>
			/// Windows for Workgroups.
			/// </summary>
			SV_TYPE_WFW = 0x00002000,

			/// <summary>
			/// Microsoft File and Print for NetWare.
			/// </summary>
			SV_TYPE_SERVER_MFPN = 0x00004000,

			/// <summary>
			/// Server running Windows NT Server or Windows NT Workstation.
			/// </summary>
			SV_TYPE_SERVER_NT = 0x00008000,
			/// <summary>
			/// Server that may become a browser server.
			/// </summary>
			SV_TYPE_POTENTIAL_BROWSER = 0x00010000,
			/// <summary>
			/// Server that is a browser server but not a master browser server. 
			/// </summary>
			SV_TYPE_BACKUP_BROWSER = 0x00020000,
			/// <summary>
			/// Server that is a browser server and also contains the master list for the domain, 
			/// which is a list of computers between domains. 
			/// </summary>
			SV_TYPE_MASTER_BROWSER = 0x00040000,
			SV_TYPE_DOMAIN_MASTER = 0x00080000,

			/// <summary>
			/// OSF/1 servers.
			/// </summary>
			SV_TYPE_SERVER_OSF = 0x00100000,

			/// <summary>
			/// OpenVMS servers.
			/// </summary>
			SV_TYPE_SERVER_VMS = 0x00200000,

			/// <summary>
			/// Windows computers (Windows for Workgroups, Windows 95, Windows NT, and later versions).
			/// </summary>
			SV_TYPE_WINDOWS = 0x00400000,

			/// <summary>
			/// Root of a DFS (distributed file system) tree. 
			/// </summary>
			SV_TYPE_DFS = 0x00800000,

			/// <summary>
			/// Microsoft cluster server.
			/// </summary>
			SV_TYPE_CLUSTER_NT = 0x01000000,

			/// <summary>
			/// Terminal Server.
			/// </summary>
			SV_TYPE_TERMINALSERVER = 0x02000000,

			/// <summary>
			/// Cluster virtual servers available in the domain.
			/// </summary>
			SV_TYPE_CLUSTER_VS_NT = 0x04000000,
			SV_TYPE_DCE = 0x10000000,
			SV_TYPE_ALTERNATE_XPORT = 0x20000000,
			SV_TYPE_LOCAL_LIST_ONLY = 0x40000000,
			SV_TYPE_DOMAIN_ENUM = 0x80000000,

			/// <summary>
			/// All bits set, matching every server type.
			/// </summary>
			SV_TYPE_ALL = 0xFFFFFFFF
		}

		/// <summary>
		/// Values of sv101_platform_id as returned in SERVER_INFO_101.
		/// </summary>
		public enum PLATFORM_ID
		{
			PLATFORM_ID_DOS = 300,
			PLATFORM_ID_OS2 = 400,
			PLATFORM_ID_NT = 500,
			PLATFORM_ID_OSF = 600,
			PLATFORM_ID_VMS = 700
		};

		/// <summary>
		/// Field order and types mirror the native layout. Reordering or retyping fields breaks
		/// PtrToStructure.
		/// </summary>
		public struct SERVER_INFO_101
		{
			[MarshalAs(UnmanagedType.U4)]
			public PLATFORM_ID sv101_platform_id;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string sv101_name;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 sv101_version_major;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 sv101_version_minor;
			[MarshalAs(UnmanagedType.U4)]
			public SV_101_TYPES sv101_type;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string sv101_comment;
			public string Comment
			{
				get { return sv101_comment; }
			}
			public string Version
			{
				get
				{
					// Computed once because several branches below depend on the server role.
					bool IsServer = this.IsServer();
					switch (sv101_platform_id)
					{
						case PLATFORM_ID.PLATFORM_ID_DOS:
							return string.Format("MS-DOS {0}.{1}", sv101_version_major, sv101_version_minor);
						case PLATFORM_ID.PLATFORM_ID_OS2:
							switch (sv101_version_major)
							{
								case 3:
									return "Windows NT 3.51";
								case 4:
									switch (sv101_version_minor)
									{
										case 0:
											return "Windows 95";
										case 10:
											return "Windows 98";
										case 90:
											return "Windows ME";
										default:
											return "Windows 9x";
									}
								default:
									return string.Format("Windows NT {0}.{1}", sv101_version_major, sv101_version_minor);
							}
						case PLATFORM_ID.PLATFORM_ID_NT:
							// On the NT platform, entries with the Xenix/Unix bit are reported as
							// Linux servers.
							if ((sv101_type & SV_101_TYPES.SV_TYPE_XENIX_SERVER) != 0)
								return string.Format("Linux Server {0}.{1}", sv101_version_major, sv101_version_minor);
							switch (sv101_version_major)
							{
								case 3:
									return "Windows NT 3.51";
								case 4:
									switch (sv101_version_minor)
									{
										case 0:
											return "Windows 95";
										case 10:
											return "Windows 98";
										case 90:
											return "Windows ME";
										default:
											return string.Format("Windows NT {0}.{1}", sv101_version_major, sv101_version_minor);
									}
								case 5:
									switch (sv101_version_minor)
									{
										case 0:
											return IsServer ? "Windows Server 2000" : "Windows 2000";
										case 1:
											return "Windows XP";
										case 2:
											return "Windows Server 2003 R2";
										default:
											return string.Format("Windows NT {0}.{1}", sv101_version_major, sv101_version_minor);
									}
								case 6:
									switch (sv101_version_minor)
									{
										case 0:
											return IsServer ? "Windows Server 2008" : "Windows Vista";
										case 1:
											return IsServer ? "Windows Server 2008 R2" : "Windows 7";
										case 2:
											return IsServer ? "Windows 8 Server" : "Windows 8";
										default:
											return string.Format("Windows NT {0}.{1}", sv101_version_major, sv101_version_minor);
									}
								default:
									return string.Format("Windows NT {0}.{1}", sv101_version_major, sv101_version_minor);
							}
						case PLATFORM_ID.PLATFORM_ID_OSF:
							return string.Format("OSF {0}.{1}", sv101_version_major, sv101_version_minor);
						case PLATFORM_ID.PLATFORM_ID_VMS:
							return string.Format("VMS {0}.{1}", sv101_version_major, sv101_version_minor);
					}
					// An unlisted platform id prints its enum name or its number.
					return string.Format("{0} {1}.{2}", sv101_platform_id, sv101_version_major, sv101_version_minor);
				}
			}
			public bool IsDomainController()
			{
				UInt32 dc = (uint)(
									SV_101_TYPES.SV_TYPE_DOMAIN_CTRL |
									SV_101_TYPES.SV_TYPE_DOMAIN_BAKCTRL);
				return ((uint)sv101_type & dc) != 0;
			}

			public bool IsServer()
			{
				UInt32 server = (uint)SV_101_TYPES.SV_TYPE_SERVER;
				UInt32 dc = (uint)(SV_101_TYPES.SV_TYPE_DOMAIN_CTRL | SV_101_TYPES.SV_TYPE_DOMAIN_BAKCTRL);
				UInt32 serverNT = (uint)SV_101_TYPES.SV_TYPE_SERVER_NT;
				// Needs the server bit together with a domain controller or NT server bit. Type
				// 0x8002 gives true, while 0x0002 alone gives false.
				return ((uint)sv101_type & server) != 0
				   && ((uint)sv101_type & (dc | serverNT)) != 0;
			}

			public bool IsSQLServer
			{
				get
				{
					return (sv101_type & SV_101_TYPES.SV_TYPE_SQLSERVER) != 0;
				}
			}
			public string IpAddress
			{
				get
				{
					try
					{
						// Does the lookup on every read, and errors become an empty string.
						return IpAdressHelper.GetReverseDNS(sv101_name, 300, true);
					}
					catch (Exception )
					{
						return string.Empty;
					}
				}
			}
			public bool IsPrintServer
			{
				get
				{
					return (sv101_type & SV_101_TYPES.SV_TYPE_PRINTQ_SERVER) != 0;
				}
			}

			public override string ToString()
			{
				// Each call performs the address lookup through IpAddress.
				return string.Format("{0}, {1}, {2}", sv101_name, Version, IpAddress);
			}
		}


	}
}
