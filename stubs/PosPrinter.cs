// Stand-in for Microsoft's POS for .NET (Microsoft.PointOfService): not the real library, nor a
// printer. Its list line is "PosPrinter name slipStation fullSlip" (true or false); each text it
// prints is appended to "name.out" beside the list, after its station and rotation.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.PointOfService
{
    public enum PrinterStation
    {
        Receipt,
        Slip
    }

    public enum MapMode
    {
        Metric
    }

    public enum PrinterTransactionControl
    {
        Transaction,
        Normal
    }

    public enum PrintRotation
    {
        Left90
    }

    public class PosPrinter : PosDevice
    {
        // Rotation de chaque station, et textes retenus pendant une transaction
        private readonly Dictionary<PrinterStation, PrintRotation> wwRotations = new Dictionary<PrinterStation, PrintRotation>();
        private List<string> wwTransaction;

        internal PosPrinter(DeviceInfo vInfo) : base(vInfo)
        {
        }

        public bool CapSlpPresent => bool.Parse(wwInfo.wwValues[2]);

        public bool CapSlpFullSlip => bool.Parse(wwInfo.wwValues[3]);

        public bool SlpLetterQuality { get; set; }

        public MapMode MapMode { get; set; }

        public void PrintNormal(PrinterStation vStation, string vText)
        {
            // Noter la station et sa rotation devant le texte
            string lwLine = vStation + (wwRotations.TryGetValue(vStation, out PrintRotation lwRotation) ? " " + lwRotation : "") + ": " + vText;

            // Retenir le texte pendant une transaction, sinon l'imprimer
            if (wwTransaction != null)
            {
                wwTransaction.Add(lwLine);
            }
            else
            {
                File.AppendAllLines(DevicePath(".out"), new[] { lwLine });
            }
        }

        /// <summary>
        /// Transaction holds back what is printed; Normal prints it all at once.
        /// </summary>
        public void TransactionPrint(PrinterStation vStation, PrinterTransactionControl vControl)
        {
            if (vControl == PrinterTransactionControl.Transaction)
            {
                wwTransaction = new List<string>();
            }
            else if (wwTransaction != null)
            {
                File.AppendAllLines(DevicePath(".out"), wwTransaction);
                wwTransaction = null;
            }
        }

        public void RotatePrint(PrinterStation vStation, PrintRotation vRotation)
        {
            wwRotations[vStation] = vRotation;
        }

        /// <summary>
        /// No paper to wait for: the cheque counts as inserted, on a printer with a slip station.
        /// </summary>
        public void BeginInsertion(int vTimeout)
        {
            if (!CapSlpPresent)
            {
                throw new Exception("Pas de station chèque");
            }
        }

        public void EndInsertion()
        {
        }

        public void BeginRemoval(int vTimeout)
        {
        }

        public void EndRemoval()
        {
        }
    }
}
