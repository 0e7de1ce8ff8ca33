// Stand-in for Microsoft's POS for .NET (Microsoft.PointOfService): not the real library. Devices
// come from the text file named by the environment variable POS_DEVICES, one device a line:
// its type, its logical name, then what the program reads of it.
using System;
using System.IO;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// Kinds of device that a line of the device list can name.
    /// </summary>
    public enum DeviceType
    {
        PosPrinter,
        CashDrawer,
        LineDisplay
    }

    /// <summary>
    /// One line of the device list, with the folder where the device writes what it does.
    /// </summary>
    public class DeviceInfo
    {
        internal DeviceType wwType;
        internal string wwFolder;
        internal string[] wwValues;
    }

    /// <summary>
    /// Finds devices in the list and creates the object that drives each.
    /// </summary>
    public class PosExplorer
    {
        /// <summary>
        /// Returns the device of that type and logical name, or null when no line has both.
        /// </summary>
        public DeviceInfo GetDevice(DeviceType vType, string vLogicalName)
        {
            // Récupérer la liste des périphériques
            string lwList = Environment.GetEnvironmentVariable("POS_DEVICES");
            if (string.IsNullOrEmpty(lwList))
            {
                throw new Exception("POS_DEVICES ne nomme aucune liste de périphériques");
            }

            // Chercher la ligne du type et du nom demandés, en sautant les lignes vides et les commentaires
            foreach (string lwLine in File.ReadAllLines(lwList))
            {
                string[] lwValues = lwLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (lwValues.Length > 1 && lwValues[0] == vType.ToString() && lwValues[1] == vLogicalName)
                {
                    return new DeviceInfo { wwType = vType, wwFolder = Path.GetDirectoryName(Path.GetFullPath(lwList)), wwValues = lwValues };
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the object of the device's type.
        /// </summary>
        public PosDevice CreateInstance(DeviceInfo vInfo)
        {
            switch (vInfo.wwType)
            {
                case DeviceType.PosPrinter:
                    return new PosPrinter(vInfo);
                case DeviceType.CashDrawer:
                    return new CashDrawer(vInfo);
                default:
                    return new LineDisplay(vInfo);
            }
        }
    }
}
