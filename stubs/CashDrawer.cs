// Stand-in for Microsoft's POS for .NET (Microsoft.PointOfService): not the real library, nor a
// drawer. Its list line is "CashDrawer name"; each opening is appended to "name.out" beside the list.
using System;
using System.IO;

namespace Microsoft.PointOfService
{
    public class CashDrawer : PosDevice
    {
        internal CashDrawer(DeviceInfo vInfo) : base(vInfo)
        {
        }

        public void OpenDrawer()
        {
            File.AppendAllLines(DevicePath(".out"), new[] { DateTime.Now.ToString("s") + " ouverture" });
        }
    }
}
