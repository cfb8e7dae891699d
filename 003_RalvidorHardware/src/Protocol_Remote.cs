/*
 * Provides remote access to a multichannel acquisition device. Protocol_Remote implements the
 * local protocol interfaces by passing each call to a RemoteProtocolController. The controller
 * passes it on to the IConnectable protocol it holds, first testing for each optional capability.
 * The controller derives from MarshalByRefObject so .NET remoting can reach it by reference; its
 * static path, port and service name say where it is published. Its GetSynchronized_ methods read
 * state straight from the shared description's Resource_MultiChannel.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Net.Sockets;
using Ralvidor.Hardware;
using Ralvidor.CommonData;

namespace Ralvidor.Hardware
{
	class Protocol_Remote : Protocol_Base,
		IConnectable,
		IPowerable,
		IDiscriminable,
		IConveyor,
		IStimulator
	{
		HttpChannel clientremotechannel = null;
		RemoteProtocolController Controller = null;
		/// <summary>
		/// One-shot flag, so the power-up warning is shown at most once per protocol instance.
		/// </summary>
		bool bPowerUpReported = false;
		public Protocol_Remote(DeviceDescription Description) : base(Description)
		{
			// Only multichannel resources get their buffer limit and their power-up and idle
			// intervals set here; other resource kinds keep their values.
			if(Description.Resource is Resource_MultiChannel)
			{
				(Description.Resource as Resource_MultiChannel).DataBuffer.BytesMax = 256000;
				(Description.Resource as Resource_MultiChannel).PowerUpInterval = 1000;
				(Description.Resource as Resource_MultiChannel).IdleInterval = 1000; // Увеличить таймаут метода в remoting
			}
		}
		/// <summary>
		/// Open checks this result before touching Controller; while it returns false, Open fails
		/// without calling the controller.
		/// </summary>
		bool OpenRemoteConnection()
		{
			bool bResult = false;
			return bResult;
		}
		bool CloseRemoteConnection()
		{
			return true;
		}
		#region Implimentation IProtocol members
		bool IConnectable.List(ref List<DeviceDescription> Descriptions)
		{
			return true;
		}
		bool IConnectable.Open()
		{
			if(!OpenRemoteConnection()) return false;
			return Controller.Open();
		}
		/// <summary>
		/// The controller is closed before the connection, and only the controller's result is
		/// returned.
		/// </summary>
		bool IConnectable.Close()                    
		{
			bool bResult = Controller.Close(); 
			CloseRemoteConnection();
			return bResult;
		}
		#endregion

		#region Implimentation IPowerable members
		bool IPowerable.PowerOn()
		{
			return Controller.PowerOn();
		}
		bool IPowerable.PowerOff()
		{
			return Controller.PowerOff();
		}
		bool IPowerable.PowerUp()
		{
			// Powering up is not supported remotely: a message box is shown once and true is still
			// returned.
			if(!bPowerUpReported)
			{
				bPowerUpReported = true;
				MessageBox.Show("FATAL ERROR: Remote trying to Power up");
			}
			return true;
		}
		bool IDiscriminable.Identify(DeviceDescription Description)
		{
			bool bResult = false;
			bResult = Controller.Identify();
			return bResult;
		}
		bool IConveyor.Start()
		{
			return Controller.Start();
		}
		bool IConveyor.Stop()
		{
			return Controller.Stop();
		}
		/// <summary>
		/// Setup is not forwarded to the controller and reports false.
		/// </summary>
		bool IConveyor.Setup()
		{
			bool bResult = false;
			return bResult;
		}
		void IStimulator.SetStimulationMode(byte Mode, byte Freq, byte Power, byte Mask)
		{
			Controller.SetSynchronized_StimulationMode(Mode, Freq, Power, Mask);
		}		
		bool IConveyor.Scan()
		{
			bool bResult = Controller.Scan();
			return bResult;
		}
		bool IConveyor.Grab()
		{
			bool bResult = Controller.Grab();
			return bResult;
		}

		void IConveyor.Clear()
		{
		}
		/// <summary>
		/// Unlike PowerUp, this shows the message box on every call, and still returns true.
		/// </summary>
		bool IConveyor.Transform()
		{
			MessageBox.Show("FATAL ERROR: Transform in remote. Remote does not know how to transform hardware data");
			return true;
		}
		#endregion
	}
	public class RemoteProtocolController : System.MarshalByRefObject
	{
		private IConnectable RemoteProtocol = null;
		static public string RemotePath = "http://workstation.example";
		static public int ConnectionPort = 32468;
		static public string ServiceName = "EEG9RemoteProtocolController.soap";

		/// <summary>
		/// Static, so every controller instance in the process shares one description; the instance
		/// Description property reads and writes this same field.
		/// </summary>
		static private DeviceDescription description = null;
		public DeviceDescription Description
		{
			get{return description;}
			set{description = value;}
		}

		/// <summary>
		/// Also static: a StoreMessage call on any instance replaces the text that every instance
		/// returns.
		/// </summary>
		static private string message = "...";
		public RemoteProtocolController()
		{
		}
		public bool IsAvailable()
		{
			return true;
		}
		public bool Open()
		{
			return RemoteProtocol.Open();
		}
		public bool Close()
		{
			return RemoteProtocol.Close();
		}
		/// <summary>
		/// When the held protocol lacks the optional interface, the forwarding methods report
		/// success (true); Identify instead reports false.
		/// </summary>
		public bool PowerOn()
		{
			if(RemoteProtocol is IPowerable)
			{
				return (RemoteProtocol as IPowerable).PowerOn();
			}
			return true;
		}
		public bool PowerOff()
		{
			if(RemoteProtocol is IPowerable)
			{
				return (RemoteProtocol as IPowerable).PowerOff();
			}
			return true;
		}
		public bool Identify()
		{
			bool bResult = false;
			if(RemoteProtocol is IDiscriminable)
			{
				return (RemoteProtocol as IDiscriminable).Identify(Description);
			}
			return bResult;
		}
		public bool Start()
		{
			if(RemoteProtocol is IConveyor)
			{
				return (RemoteProtocol as IConveyor).Start();
			}
			return true;
		}
		public bool Stop()
		{
			if(RemoteProtocol is IConveyor)
			{
				return (RemoteProtocol as IConveyor).Stop();
			}
			return true;
		}
		public bool Setup()
		{
			if(RemoteProtocol is IConveyor)
			{
				return (RemoteProtocol as IConveyor).Setup();
			}
			return true;
		}
		public bool Scan()
		{
			if(RemoteProtocol is IConveyor)
			{
				return (RemoteProtocol as IConveyor).Scan();
			}
			return true;
		}
		public bool Grab()
		{
			if(RemoteProtocol is IConveyor)
			{
				return (RemoteProtocol as IConveyor).Grab();
			}
			return true;
		}
		/// <summary>
		/// This has no capability check: description must already hold a Resource_MultiChannel,
		/// while the tick and data getters first require an IConveyor protocol.
		/// </summary>
		public void GetSynchronized_DeviceID(ref int Version, ref string SerialNumber) 
		{
			Resource_MultiChannel resource = description.Resource as Resource_MultiChannel;
			Version = resource.Version;
			SerialNumber = resource.SerialNumber;
		}
		public int GetSynchronized_TickReady()
		{
			if(RemoteProtocol is IConveyor)
			{
				Resource_MultiChannel resource = description.Resource as Resource_MultiChannel;
				return resource.DataBuffer.TicksReady;
			}
			return 0;
		}
		public int GetSynchronized_TickReceived()
		{
			if(RemoteProtocol is IConveyor)
			{
				Resource_MultiChannel resource = description.Resource as Resource_MultiChannel;
				return resource.DataBuffer.TicksReceived;
			}
			return 0;
		}


		/// <summary>
		/// Copies data.Length values from DataOut, so the caller sizes the array and DataOut must
		/// hold at least that many; an array of 8 receives DataOut[0] to DataOut[7].
		/// </summary>
		public void GetSynchronized_Data(ref int[] data)
		{
			if(RemoteProtocol is IConveyor)
			{
				Resource_MultiChannel resource = description.Resource as Resource_MultiChannel;
				for(int i = 0; i < data.Length; i++)
					data[i] = resource.DataBuffer.DataOut[i];
			}
		}
		/// <summary>
		/// Battery level is always reported as 0.
		/// </summary>
		public int GetSynchronized_BatteryLevel()
		{
			return 0;
		}

		public void SetSynchronized_InputMode(InputMode Mode)
		{
			description.Resource.Mode = Mode;
		}
		/// <summary>
		/// When the protocol is not an IConveyor, the ref arguments are left untouched and callers
		/// keep the values they passed in.
		/// </summary>
		public void GetSynchronized_InputConfiguration(ref int InputHardwareChannelCountInternal, ref int InputHardwareChannelCountExternal, ref int CarrierSamplingFrequency, ref int PracticalSamplingFrequency) 
		{
			if(RemoteProtocol is IConveyor)
			{
				Resource_MultiChannel resource = description.Resource as Resource_MultiChannel;
				InputHardwareChannelCountExternal = resource.InputHardwareChannelCountExternal;
				InputHardwareChannelCountInternal = resource.InputHardwareChannelCountInternal;
				CarrierSamplingFrequency = resource.CarrierSamplingFrequency;
				PracticalSamplingFrequency = resource.PracticalSamplingFrequency;
			}

		}
		public int GetSynchronized_EmitterDescriptionCount()
		{
			if(RemoteProtocol is IConveyor)
			{
				Resource_MultiChannel resource = description.Resource as Resource_MultiChannel;
				return resource.EmitterList.Count;
			}
			return 0;
		}
		public EmitterDescription GetSynchronized_EmitterDescription(int Index)
		{
			if(RemoteProtocol is IConveyor)
			{
				Resource_MultiChannel resource = description.Resource as Resource_MultiChannel;
				return resource.EmitterList.GetEmitterDescription(Index);
			}
			return null;
		}
		/// <summary>
		/// The settings reach an IStimulator protocol if one is held; the returned description is
		/// always null.
		/// </summary>
		public EmitterDescription SetSynchronized_StimulationMode(byte Mode, byte Freq, byte Power, byte Mask)
		{
			if(RemoteProtocol is IStimulator)
			{
				(RemoteProtocol as IStimulator).SetStimulationMode(Mode, Freq, Power, Mask);
			}
			return null;
		}
		public void GetSynchronized_HALError(ref HALErrorCode Code, ref DeviceDescription Description)
		{}
		public void StoreMessage(string inmessage) 
		{
			Console.WriteLine("Storing message " + inmessage);
			message = inmessage;
		}
		public string RetrieveMessage() 
		{
			// Returns the stored message wrapped in fixed text.
			return "Я есть " + message + " зло";
		}
	}
}
