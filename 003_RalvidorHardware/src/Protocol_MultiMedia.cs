/*
 * Plays audio through a SoundPlayer. Send copies the caller's bytes into a new MemoryStream and
 * loads it into the player. Play later starts that clip, but only if loading has completed and the
 * description's resource is a Resource_Audio. Close stops playback; Open, Select and List do no
 * device work.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Media;
using Ralvidor.CommonData;

namespace Ralvidor.Hardware
{
	class Protocol_MultiMedia : Protocol_Base,
		IConnectable, 
		IDiscriminable, 
		IPlayer,
		ITransmitter
	{
		// Внутренние ресурсы
		SoundPlayer player = new SoundPlayer();
		int volleft = -1;
		int volright = -1;
		#region Implimentation IProtocol members

		public Protocol_MultiMedia(DeviceDescription Description) : base(Description)
		{
		}

		#endregion

		#region Implimentation IDiscriminate members
		bool IDiscriminable.Identify(DeviceDescription Description)
		{
			Description.Resource.Vendor = (VendorID)VendorID.MULTIMEDIA;
			if(true)
			{
				Description.Resource.Version = 999;
			}
			return true;
		}
		#endregion

		#region Implimentation IConnectable members
		bool IConnectable.Open() 
		{
			return true;
		}
		bool IConnectable.Close()
		{
			player.Stop();
			return true;
		}
		bool IConnectable.List(ref List<DeviceDescription> Descriptions) 
		{
			Descriptions.Clear();
			return true;
		}
		#endregion

		#region Implimentation IPlayer members
		public bool Select(int Index)
		{
			return true;
		}
		public bool SetVolume(int VolumeLeft, int VolumeRight)
		{
			// Only bits 10 to 17 of each level are kept. For example, 65535 >> 10 is 63, so 63 is
			// stored; 262144 >> 10 is 256, which wraps to 0 on the byte cast; anything below 1024
			// gives 0.
			volleft = ((byte)(VolumeLeft >> 10) & 0xFF);
			volright = ((byte)(VolumeRight >> 10) & 0xFF);
			return true;
		}
		public bool Play() 
		{
			// Exceptions from the player are written to the console and dropped, so Play reports
			// true even when nothing was played.
			try
			{
				if(player.IsLoadCompleted)
				{
					Resource_Audio resource = Description.Resource as Resource_Audio;
					if(resource is Resource_Audio)
					{
						player.Play();
					}
				}

			}
			catch(Exception e) 
			{
				Console.WriteLine(e.Message);
			}
			
			return true;
		}
		#endregion

		#region Implimentation ITransmitter members
		bool ITransmitter.Send(byte[] buffer, int Count, int Index)
		{
			MemoryStream stream = new MemoryStream();
			stream.Write(buffer, 0, Count);
			// Write leaves the position at the end of the stream, so it is rewound for the player
			// to read from the start.
			stream.Position = 0;
			player.Stream = stream;
			player.Load();
			return true;
		}

		bool ITransmitter.Receive(ref byte[] buffer, int Count, int Index)
		{
			return true;
		}
		#endregion
	}
}
