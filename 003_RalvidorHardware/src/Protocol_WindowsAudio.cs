/*
 * Plays wave audio through a System.Media.SoundPlayer and presents it as a multimedia device
 * protocol. Sound data arrives through ITransmitter.Send, which copies the bytes into a memory
 * stream and loads that stream into the player. Play then starts playback, synchronous or
 * asynchronous according to the Resource_Audio setting, but only after loading has completed.
 * Identify and List report a single Microsoft multimedia device. Open, Select and Receive return
 * true without doing anything, and Close stops playback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using Ralvidor.Essentials;
using System.IO;


namespace Ralvidor.Hardware
{
    class Protocol_WindowsAudio : Protocol_Base, IDiscriminable, IConnectable, IPlayer, ITransmitter
    {
        private System.Media.SoundPlayer player = new System.Media.SoundPlayer();

        public Protocol_WindowsAudio(DeviceDescription Description): base(Description)
        {
        }


        bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
        {
            // This fills in the description that was passed in, not this instance's own
            // Description.
            Description.Resource.Vendor = VendorID.Microsoft;
            bool RC = true;
            if (true)
            {
                Description.Resource.Version = 999;
            }
            return RC;
        }

        bool IConnectable.Open()
        { 
            return true; 
        }

        bool IConnectable.Close(bool ShutDown)
        {
            player.Stop();
            return true;
        }

        bool IConnectable.List(ref List<DeviceDescription> Descriptions)
        { 
            // The caller's list is emptied and always ends up holding exactly one entry. That
            // entry's protocol class is copied from this instance's description.
            Descriptions.Clear();

            DeviceDescription DD = new DeviceDescription(HardwareClassID.MultiMedia, Description.ProtocolClass);
            DD.Resource.Vendor = VendorID.Microsoft;
            DD.Resource.ReservedVersion = 999;
            DD.DriverName = "MultiMedia System";
            DD.DriverSerialNumber = "none";

            Descriptions.Add(DD);

            return true; 
        }

        public bool Select(int Index)
        {
            return true; 
        }

        private int volleft = -1;
        private int volright = -1;


        public bool SetVolume(int VolumeLeft, int VolumeRight)
        {
            // Only bits 10 to 17 of each input are kept. For example, 65535 >> 10 gives 63, and
            // 262143 >> 10 gives 255.
            volleft = (byte)((VolumeLeft >> 10) & 0xFF);
            volright = (byte)((VolumeRight >> 10) & 0xFF);

            return true;
        }

        public bool Play()
        {
            try
            { 
                 // Before any Send, the load is not complete, so Play does nothing and still
                 // returns true. Nothing plays either when the resource is not a Resource_Audio.
                 if (player.IsLoadCompleted )
                 {
                     Resource_Audio RAudio = Description.Resource as Resource_Audio;
                     if (RAudio != null)
                     {
                         // PlaySync blocks the calling thread until the sound ends, while Play
                         // returns at once.
                         if (RAudio.PlaySync )
                             player.PlaySync();
                         else
                             player.Play();
                     }
                 }
            }
            catch (Exception)
            {
            }

            // True is returned in every case, because any exception thrown by the player is caught
            // and discarded.
            return true;
        }

        bool ITransmitter.Init()
        {
            return false; 
        }

        bool ITransmitter.Send(Byte[] buffer, int Count, int Index)
        {
            MemoryStream MStream = new MemoryStream();
            MStream.Write(buffer, 0, Count);
            // Rewinding is needed because the Write call left the position at the end, where the
            // player would find no data.
            MStream.Position = 0;

            // Only the first Count bytes of the buffer reach the player. Load reads the stream
            // synchronously, so a later Play sees IsLoadCompleted as true.
            player.Stream = MStream;
            player.Load();

            return true; 
        }

        bool ITransmitter.Receive(ref Byte[] buffer, int Count, int Index)
        {
            return true; 
        }

    }
}
