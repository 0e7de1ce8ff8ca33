// Stand-in for Microsoft's POS for .NET (Microsoft.PointOfService): not the real library, nor a
// display. Its list line is "LineDisplay name rows columns"; "name.out" beside the list holds the
// rows it now shows, so they stay shown between runs.
using System;
using System.IO;

namespace Microsoft.PointOfService
{
    public enum DisplayTextMode
    {
        Normal
    }

    public class LineDisplay : PosDevice
    {
        internal LineDisplay(DeviceInfo vInfo) : base(vInfo)
        {
        }

        public int Rows => int.Parse(wwInfo.wwValues[2]);

        public int Columns => int.Parse(wwInfo.wwValues[3]);

        public int CharacterSet { get; set; }

        public void ClearText()
        {
            File.WriteAllLines(DevicePath(".out"), new string[Rows]);
        }

        /// <summary>
        /// Writes the text on the row from the column, cut at the display's columns.
        /// </summary>
        public void DisplayTextAt(int vRow, int vColumn, string vText, DisplayTextMode vMode)
        {
            // Refuser une ligne hors de l'afficheur
            if (vRow < 0 || vRow >= Rows)
            {
                throw new Exception("Ligne " + vRow + " hors de l'afficheur");
            }

            // Lire les lignes affichées
            string lwPath = DevicePath(".out");
            string[] lwRows = File.Exists(lwPath) ? File.ReadAllLines(lwPath) : new string[0];
            Array.Resize(ref lwRows, Rows);

            // Ecrire le texte sur la ligne, coupé à la largeur
            char[] lwChars = (lwRows[vRow] ?? "").PadRight(Columns).ToCharArray();
            for (int lwIndex = 0; lwIndex < vText.Length && vColumn + lwIndex < Columns; lwIndex++)
            {
                lwChars[vColumn + lwIndex] = vText[lwIndex];
            }
            lwRows[vRow] = new string(lwChars).TrimEnd();
            File.WriteAllLines(lwPath, lwRows);
        }
    }
}
