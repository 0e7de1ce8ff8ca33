// Stand-in for Microsoft's POS for .NET (Microsoft.PointOfService): not the real library. What every
// device of the stand-in shares: a claim that one holder takes across processes, and the file beside
// the device list, named after the device, where it writes what it does.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// A device from the list. The claim is an exclusive lock on the file "name.claim" beside the
    /// list, so it holds against other processes and ends with the process that took it.
    /// </summary>
    public abstract class PosDevice
    {
        protected readonly DeviceInfo wwInfo;
        private FileStream wwClaim;

        protected PosDevice(DeviceInfo vInfo)
        {
            wwInfo = vInfo;
        }

        private bool wwEnabled;

        public bool Claimed => wwClaim != null;

        /// <summary>
        /// Only this device's holder can enable or disable it.
        /// </summary>
        public bool DeviceEnabled
        {
            get
            {
                return wwEnabled;
            }
            set
            {
                NotClaimed();
                wwEnabled = value;
            }
        }

        /// <summary>
        /// Nothing to connect to: the device is the file it writes.
        /// </summary>
        public void Open()
        {
        }

        /// <summary>
        /// Takes the device for this holder, waiting at most vTimeout ms for another holder to give it back.
        /// </summary>
        public void Claim(int vTimeout)
        {
            // Réessayer le verrou exclusif jusqu'à la fin du délai
            Stopwatch lwWatch = Stopwatch.StartNew();
            while (wwClaim == null)
            {
                try
                {
                    wwClaim = new FileStream(DevicePath(".claim"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    if (lwWatch.ElapsedMilliseconds >= vTimeout)
                    {
                        throw new Exception("Le périphérique " + wwInfo.wwValues[1] + " est réservé par un autre détenteur");
                    }
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Gives the claim back; only its holder can.
        /// </summary>
        public void Release()
        {
            NotClaimed();
            Close();
        }

        public void Close()
        {
            wwClaim?.Dispose();
            wwClaim = null;
        }

        /// <summary>
        /// Throws when this holder has not claimed the device.
        /// </summary>
        private void NotClaimed()
        {
            if (!Claimed)
            {
                throw new Exception("Le périphérique " + wwInfo.wwValues[1] + " n'est pas réservé");
            }
        }

        /// <summary>
        /// The file beside the device list named after the device, with that extension.
        /// </summary>
        protected string DevicePath(string vExtension)
        {
            return Path.Combine(wwInfo.wwFolder, wwInfo.wwValues[1] + vExtension);
        }
    }
}
