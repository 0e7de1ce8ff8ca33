// Tests of PrintToOpos: each starts the built program as its users do, one command a run, on a
// device list written to a temporary folder, and reads what it wrote and what the devices did.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.PointOfService;
using Xunit;

namespace PrintToOpos.Tests
{
    /// <summary>
    /// Each test runs the built program as a separate dotnet process and checks what it writes to
    /// standard output, then reads the files the stub devices write beside the list. xUnit builds a
    /// new instance for each test, so the constructor gives every test its own temporary folder and
    /// device list. POS_DEVICES is set in this process, and the child process inherits it. Dispose
    /// deletes the folder and everything the devices wrote there.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly string wwFolder = Directory.CreateTempSubdirectory().FullName;

        public ProgramTests()
        {
            // Une imprimante chèque, une imprimante ticket seul, un tiroir et un afficheur 2 x 20
            File.WriteAllLines(Path.Combine(wwFolder, "devices.txt"), new[] { "PosPrinter Imprimante true true", "PosPrinter Ticket false false", "CashDrawer Tiroir", "LineDisplay Afficheur 2 20" });
            Environment.SetEnvironmentVariable("POS_DEVICES", Path.Combine(wwFolder, "devices.txt"));
        }

        public void Dispose()
        {
            Directory.Delete(wwFolder, true);
        }

        /// <summary>
        /// Runs the program once and returns what it wrote to standard output.
        /// </summary>
        private static string Run(params string[] vArgs)
        {
            // Only standard output is captured, so errors are checked through the text the program
            // prints there.
            ProcessStartInfo lwStart = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            lwStart.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PrintToOpos.dll"));
            foreach (string lwArg in vArgs)
            {
                lwStart.ArgumentList.Add(lwArg);
            }
            using Process lwProcess = Process.Start(lwStart);
            // Output is read to its end before waiting, so the wait cannot stall on a full output
            // pipe.
            string lwOutput = lwProcess.StandardOutput.ReadToEnd();
            lwProcess.WaitForExit();
            return lwOutput;
        }

        /// <summary>
        /// What the device wrote beside the list, or "" when it wrote nothing.
        /// </summary>
        private string Device(string vName)
        {
            string lwPath = Path.Combine(wwFolder, vName + ".out");
            return File.Exists(lwPath) ? File.ReadAllText(lwPath) : "";
        }

        [Fact]
        public void TestFindsClaimsAndEnablesThePrinter()
        {
            Assert.Equal("", Run("test", "Imprimante"));
        }

        [Fact]
        public void TestChequeAcceptsAPrinterWithFullSlip()
        {
            Assert.Equal("", Run("TESTCHEQUE", "Imprimante"));
        }

        [Fact]
        public void ImprimeTicketPrintsOnTheReceiptStation()
        {
            Assert.Equal("", Run("IMPRIMETICKET", "Imprimante", "Total&nbsp;TTC"));
            // The stub appends the station, a colon and the text. The "&nbsp;" in the argument
            // arrives as a plain space.
            Assert.Equal("Receipt: Total TTC\n", Device("Imprimante"));
        }

        [Fact]
        public void ImprimeChequePrintsOnTheSlipTurnedLeft()
        {
            Assert.Equal("", Run("IMPRIMECHEQUE", "Imprimante", "Cent&nbsp;euros"));
            // The slip line carries Left90, the rotation recorded by RotatePrint before the text
            // is printed.
            Assert.Equal("Slip Left90: Cent euros\n", Device("Imprimante"));
        }

        [Fact]
        public void OuvreTiroirOpensTheDrawer()
        {
            Assert.Equal("", Run("OUVRETIROIR", "Tiroir"));
            // The line opens with the current time, so only its fixed ending is checked.
            Assert.EndsWith(" ouverture\n", Device("Tiroir"));
        }

        [Fact]
        public void AfficheSplitsTheTextIntoTwoRows()
        {
            Assert.Equal("", Run("AFFICHE", "Afficheur", "Bonjour-&|&-Total&nbsp;12,50"));
            // "-&|&-" splits the argument into the display's two rows. Each row is saved as one
            // line of the file.
            Assert.Equal("Bonjour\nTotal 12,50\n", Device("Afficheur"));
        }

        [Fact]
        public void EffaceBlanksTheDisplay()
        {
            Run("AFFICHE", "Afficheur", "Bonjour");
            Assert.Equal("", Run("EFFACE", "Afficheur"));
            // ClearText writes one empty line for each of the 2 rows, which gives "\n\n".
            Assert.Equal("\n\n", Device("Afficheur"));
        }

        [Fact]
        public void GetAfficheurGivesRowsAndColumns()
        {
            // These come from the list line "LineDisplay Afficheur 2 20", printed with no line
            // break.
            Assert.Equal("2", Run("GETAFFICHEURLIGNES", "Afficheur"));
            Assert.Equal("20", Run("GETAFFICHEURCOLONNES", "Afficheur"));
        }

        [Fact]
        public void MissingArgumentsAndUnknownActions()
        {
            Assert.StartsWith("ERREUR - ", Run());
            Assert.Equal("", Run("IMPRIME", "Imprimante"));
            Assert.Equal("ERREUR - Nom de l'imprimante Opos non specifie", Run("TEST"));
        }

        [Fact]
        public void NamesOfAnotherKindAreUnknown()
        {
            // Tiroir is listed only as a CashDrawer, so a PosPrinter lookup returns null.
            Assert.Equal("ERREUR - Nom de l'imprimante Opos inconnue", Run("TEST", "Tiroir"));
            Assert.Equal("ERREUR - Nom du tiroir Opos inconnu", Run("OUVRETIROIR", "Imprimante"));
        }

        [Fact]
        public void DevicesClaimedByAnotherHolderFail()
        {
            // Réserver l'imprimante et le tiroir dans ce processus
            PosExplorer lwExplorer = new PosExplorer();
            PosDevice lwPrinter = lwExplorer.CreateInstance(lwExplorer.GetDevice(DeviceType.PosPrinter, "Imprimante"));
            PosDevice lwDrawer = lwExplorer.CreateInstance(lwExplorer.GetDevice(DeviceType.CashDrawer, "Tiroir"));
            // A timeout of 0 means one attempt. The open FileStream shares nothing, so the child's
            // claim fails on the same .claim file.
            lwPrinter.Claim(0);
            lwDrawer.Claim(0);

            Assert.Equal("ERREUR - Erreur : Le périphérique Imprimante est réservé par un autre détenteur", Run("TEST", "Imprimante"));
            Assert.Equal("ERREUR - Erreur à l'ouverture du tiroir", Run("OUVRETIROIR", "Tiroir"));
            // The drawer was never opened, so no .out file exists and Device returns "".
            Assert.Equal("", Device("Tiroir"));
            // Closing disposes the claim streams, which releases the .claim files in the folder
            // that Dispose deletes.
            lwPrinter.Close();
            lwDrawer.Close();
        }

        [Fact]
        public void PrinterWithoutSlipStationRefusesCheques()
        {
            // Ticket's list line says false for the slip station, so CapSlpPresent is false.
            Assert.Equal("ERREUR - Pas d'impression chèque sur cette imprimante", Run("TESTCHEQUE", "Ticket"));
            Assert.Equal("ERREUR - Erreur à l'impression, vérifier la présence du chèque", Run("IMPRIMECHEQUE", "Ticket", "Cent"));
            // Neither refused command reached the printer, so no .out file was written.
            Assert.Equal("", Device("Ticket"));
        }

        [Fact]
        public void EmptyTicketTextPrintsNothing()
        {
            Assert.Equal("", Run("IMPRIMETICKET", "Imprimante", ""));
            // An empty ticket text writes nothing, so Device finds no file and returns "".
            Assert.Equal("", Device("Imprimante"));
        }
    }
}
