using Microsoft.PointOfService;
using System;

namespace PrintToOpos
{
    /// <summary>
    /// Entry class for one command per run. The first argument picks the action, the second names
    /// the device and the third carries the text. Results and errors go to standard output without
    /// a trailing newline, so callers read the output text rather than the exit code.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Upper-cased action name taken from the first argument.
        /// </summary>
        private static string wwAction;
        /// <summary>
        /// Device name as known to the Point of Service explorer. It stays null when fewer than two
        /// arguments are given, and every action then throws its "non specifie" message.
        /// </summary>
        private static string wwNomPeripherique;
        /// <summary>
        /// Text to print or display. It stays null when fewer than three arguments are given.
        /// </summary>
        private static string wwText;

        /// <summary>
        /// Every failure, including a missing first argument (IndexOutOfRangeException), ends in
        /// the catch below and is printed with the "ERREUR - " prefix. An action name that matches
        /// no case prints nothing and returns normally.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // Récupérer le paramètre d'action à executer
                wwAction = args[0].ToUpper();

                // Récupérer le paramètre du nom de l'imprimante
                if (args.Length > 1)
                {
                    wwNomPeripherique = args[1];
                }

                // Récupérer le paramètre du texte à imprimer
                if (args.Length > 2)
                {
                    // "&nbsp;" lets a caller pass spaces without breaking the argument apart. For
                    // example "Total&nbsp;TTC" becomes "Total TTC".
                    wwText = args[2].Replace("&nbsp;", " ");
                }

                // Executer l'action en fonction du paramètre reçu
                switch (wwAction)
                {
                    case "TEST":
                        // Test de disponibilité
                        TestDisponibilite();
                        
                        break;

                    case "TESTCHEQUE":
                        // Test de disponible cheque
                        TestDisponibiliteCheque();

                        break;

                    case "IMPRIMETICKET":
                        // Impression d'un ticket papier
                        ImprimeTicket();
                        break;

                    case "IMPRIMECHEQUE":
                        // Impression d'un chèque
                        ImprimeCheque();

                        break;

                    case "OUVRETIROIR":
                        // Envoyer le signal d'ouverture du tiroir
                        OuvreTiroir();
                        break;

                    case "AFFICHE":
                        // Afficher un message
                        Affiche();
                        break;

                    case "EFFACE":
                        // Effacer l'affichage
                        EffaceAffichage();
                        break;

                    case "GETAFFICHEURLIGNES":
                        // Renvoyer le nombre de lignes de l'afficheur
                        System.Console.Write(GetAfficheur("LIGNES"));
                        break;

                    case "GETAFFICHEURCOLONNES":
                        // Renvoyer le nombre de colonnes de l'afficheur
                        System.Console.Write(GetAfficheur("COLONNES"));
                        break;
                }

            }
            catch (Exception ex)
            {
                // Only the message is written, so callers must test for the "ERREUR - " prefix to
                // detect a failure.
                System.Console.Write("ERREUR - " + ex.Message);
            }
        }

        /// <summary>
        /// When the text is empty the method returns without touching the printer and without any
        /// error, so the caller sees no output either way.
        /// </summary>
        private static void ImprimeTicket()
        {
            // Controler le nom de l'imprimante
            if (!string.IsNullOrEmpty(wwNomPeripherique))
            {
                // Controler que le texte est renseigné
                if (!string.IsNullOrEmpty(wwText))
                {
                    // Variables
                    PosExplorer explorer = new PosExplorer();

                    // Récupérer l'imprimante Opos
                    DeviceInfo posPrinterInfo = explorer.GetDevice(DeviceType.PosPrinter, wwNomPeripherique);

                    // Controler que le lecteur est trouvé
                    if (posPrinterInfo != null)
                    {
                        // Créer l'objet Opos
                        PosPrinter posPrinter = (PosPrinter)explorer.CreateInstance(posPrinterInfo);

                        // Ouvrir le matériel
                        posPrinter.Open();

                        // The sequence Open, Claim, enable, use is repeated in every method. Claim
                        // waits at most 1000 ms for exclusive access before it throws.
                        try
                        {
                            // Acquérir le périphérique en accès exlusif
                            posPrinter.Claim(1000);

                            // Rendre le périphérique actif
                            posPrinter.DeviceEnabled = true;

                            // Envoyer le texte a imprimer
                            posPrinter.PrintNormal(PrinterStation.Receipt, wwText);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Erreur à l'impression du ticket : " + ex.Message);
                        }
                        finally
                        {
                            // Release and Close stay in finally so that a failed print does not
                            // leave the printer claimed by this process. When Claim itself failed
                            // only Close runs, so the error from the catch is the one reported.
                            if (posPrinter.Claimed)
                            {
                                posPrinter.DeviceEnabled = false;
                                posPrinter.Release();
                            }
                            posPrinter.Close();
                        }
                    }
                    else
                    {
                        throw new Exception("Nom de l'imprimante Opos inconnue");
                    }
                }
            }
            else
            {
                throw new Exception("Nom de l'imprimante Opos non specifie");
            }
        }

        /// <summary>
        /// Prints on the slip station. The cheque must be inserted within the insertion wait, and
        /// the caller must remove it within the removal wait. An empty text returns silently, as it
        /// does for receipts.
        /// </summary>
        private static void ImprimeCheque()
        {
            // Controler le nom de l'imprimante
            if (!string.IsNullOrEmpty(wwNomPeripherique))
            {
                // Controler que le texte est renseigné
                if (!string.IsNullOrEmpty(wwText))
                {
                    // Variables
                    PosExplorer explorer = new PosExplorer();

                    // Récupérer l'imprimante Opos
                    DeviceInfo posPrinterInfo = explorer.GetDevice(DeviceType.PosPrinter, wwNomPeripherique);

                    // Controler que le lecteur est trouvé
                    if (posPrinterInfo != null)
                    {
                        // Créer l'objet Opos
                        PosPrinter posPrinter = (PosPrinter)explorer.CreateInstance(posPrinterInfo);

                        // Ouvrir le matériel
                        posPrinter.Open();

                        try
                        {
                            // Acquérir le périphérique en accès exlusif
                            posPrinter.Claim(1000);

                            // Rendre le périphérique actif
                            posPrinter.DeviceEnabled = true;

                            // This is set before any slip output so that it applies to the whole
                            // cheque.
                            posPrinter.SlpLetterQuality = true; //can be true or false
                            // Metric units apply to any positions and sizes that later calls give
                            // to this printer.
                            posPrinter.MapMode = MapMode.Metric;

                            //Begin Insertion
                            posPrinter.BeginInsertion(1000);

                            //End Insertion
                            posPrinter.EndInsertion();

                            //Start Transaction
                            posPrinter.TransactionPrint(PrinterStation.Slip, PrinterTransactionControl.Transaction);

                            //Rotate Print
                            posPrinter.RotatePrint(PrinterStation.Slip, PrintRotation.Left90);

                            // Envoyer le texte a imprimer
                            posPrinter.PrintNormal(PrinterStation.Slip, wwText);

                            //End Transaction
                            posPrinter.TransactionPrint(PrinterStation.Slip, PrinterTransactionControl.Normal);

                            //Begin Removal
                            posPrinter.BeginRemoval(10000);

                            //End Removal
                            posPrinter.EndRemoval();

                        }
                        catch (Exception)
                        {
                            // The original exception message is dropped here. Any failure,
                            // including a claim timeout, is reported as a missing cheque.
                            throw new Exception("Erreur à l'impression, vérifier la présence du chèque");
                        }
                        finally
                        {
                            // Désactiver et libérer le périphérique seulement s'il a été acquis
                            if (posPrinter.Claimed)
                            {
                                posPrinter.DeviceEnabled = false;
                                posPrinter.Release();
                            }
                            posPrinter.Close();
                        }
                    }
                    else
                    {
                        throw new Exception("Nom de l'imprimante Opos inconnue");
                    }
                }
            }
            else
            {
                throw new Exception("Nom de l'imprimante Opos non specifie");
            }
        }

        /// <summary>
        /// The drawer is opened as a single call. Nothing here waits for the drawer to be closed
        /// again.
        /// </summary>
        private static void OuvreTiroir()
        {
            // Controler le nom du lecteur
            if (!string.IsNullOrEmpty(wwNomPeripherique))
            {
                // This outer catch rethrows only the message. The "inconnu" error and the inner
                // "Erreur à l'ouverture" error therefore reach Main with the same text.
                try
                {
                    // Variables
                    PosExplorer explorer = new PosExplorer();

                    // Récupérer le lecteur Opos
                    DeviceInfo cashdrwInfo = explorer.GetDevice(DeviceType.CashDrawer, wwNomPeripherique);

                    // Controler que le lecteur est trouvé
                    if (cashdrwInfo != null)
                    {
                        // Créer l'objet Opos
                        CashDrawer cashdrw = (CashDrawer)explorer.CreateInstance(cashdrwInfo);

                        // Ouvrir le matériel
                        cashdrw.Open();
                        try
                        {
                            // Acquérir le périphérique en accès exlusif
                            cashdrw.Claim(1000);

                            // Rendre le périphérique actif
                            cashdrw.DeviceEnabled = true;

                            // Ouvrir le tiroir
                            cashdrw.OpenDrawer();
                        }
                        catch (Exception)
                        {
                            // The cause from the device is not kept in this message.
                            throw new Exception("Erreur à l'ouverture du tiroir");
                        }
                        finally
                        {
                            // Désactiver et libérer le périphérique seulement s'il a été acquis
                            if (cashdrw.Claimed)
                            {
                                cashdrw.DeviceEnabled = false;
                                cashdrw.Release();
                            }
                            cashdrw.Close();
                        }
                    }
                    else
                    {
                        throw new Exception("Nom du tiroir Opos inconnu");
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            else
            {
                throw new Exception("Nom du tiroir Opos non specifie");
            }
        }

        /// <summary>
        /// The customer display shows at most two lines, with the separator "-&amp;|&amp;-"
        /// splitting them in the text. For example "Total-&amp;|&amp;-12,50" shows "Total" on row 0
        /// and "12,50" on row 1.
        /// </summary>
        private static void Affiche()
        {
            // Controler le nom du lecteur
            if (!string.IsNullOrEmpty(wwNomPeripherique))
            {
                // Controler que le texte est renseigné
                if (!string.IsNullOrEmpty(wwText))
                {
                    // Variables
                    PosExplorer explorer = new PosExplorer();

                    // Récupérer le lecteur Opos
                    DeviceInfo lineDisplayInfo = explorer.GetDevice(DeviceType.LineDisplay, wwNomPeripherique);

                    // Controler que le lecteur est trouvé
                    if (lineDisplayInfo != null)
                    {
                        // Créer l'objet Opos
                        LineDisplay lineDisplay = (LineDisplay)explorer.CreateInstance(lineDisplayInfo);

                        // Ouvrir le matériel
                        lineDisplay.Open();
                        // Clearing happens before writing, so text left over from an earlier call
                        // never mixes with the new lines.
                        try
                        {
                            // Acquérir le périphérique en accès exlusif
                            lineDisplay.Claim(1000);

                            // Rendre le périphérique actif
                            lineDisplay.DeviceEnabled = true;

                            // The code page is set after enabling and before any text is sent, so
                            // accented characters in the text are mapped through it.
                            lineDisplay.CharacterSet = 1252;

                            // Effacer l'affichage existant
                            lineDisplay.ClearText();

                            // Découper les 2 lignes
                            string[] lwLines = wwText.Split(new[] { "-&|&-" }, 2, StringSplitOptions.RemoveEmptyEntries);

                            // Controler la presence de la ligne 0
                            if (lwLines.Length > 0)
                            {
                                // Afficher le premier message
                                lineDisplay.DisplayTextAt(0, 0, lwLines[0], DisplayTextMode.Normal);
                            }

                            // Controler la presence de la ligne 1
                            if (lwLines.Length > 1)
                            {
                                // Afficher le deuxième message
                                lineDisplay.DisplayTextAt(1, 0, lwLines[1].Replace("-&|&-", ""), DisplayTextMode.Normal);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Text longer than the display width is handled by the device itself.
                            // Nothing here cuts the text down.
                            throw new Exception("Erreur à l'affichage du message : " + ex.Message);
                        }
                        finally
                        {
                            // The display keeps showing the text after Close. Only ClearText (the
                            // EFFACE action) removes it.
                            // Désactiver et libérer le périphérique seulement s'il a été acquis
                            if (lineDisplay.Claimed)
                            {
                                lineDisplay.DeviceEnabled = false;
                                lineDisplay.Release();
                            }
                            lineDisplay.Close();
                        }
                    }
                    else
                    {
                        throw new Exception("Nom de l'afficheur Opos inconnue");
                    }
                }
            }
            else
            {
                throw new Exception("Nom de l'afficheur Opos non specifie");
            }
        }

        /// <summary>
        /// Blanks the customer display. No text argument is needed.
        /// </summary>
        private static void EffaceAffichage()
        {
            // Controler le nom du lecteur
            if (!string.IsNullOrEmpty(wwNomPeripherique))
            {
                // Variables
                PosExplorer explorer = new PosExplorer();

                // Récupérer le lecteur Opos
                DeviceInfo lineDisplayInfo = explorer.GetDevice(DeviceType.LineDisplay, wwNomPeripherique);

                // Controler que le lecteur est trouvé
                if (lineDisplayInfo != null)
                {
                    // Créer l'objet Opos
                    LineDisplay lineDisplay = (LineDisplay)explorer.CreateInstance(lineDisplayInfo);

                    // Ouvrir le matériel
                    lineDisplay.Open();
                    try
                    {
                        // Acquérir le périphérique en accès exlusif
                        lineDisplay.Claim(1000);

                        // Rendre le périphérique actif
                        lineDisplay.DeviceEnabled = true;

                        // Kept the same as in Affiche.
                        lineDisplay.CharacterSet = 1252;

                        // Effacer l'affichage existant
                        lineDisplay.ClearText();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Erreur à l'effacement de l'afficheur : " + ex.Message);
                    }
                    finally
                    {
                        // Désactiver et libérer le périphérique seulement s'il a été acquis
                        if (lineDisplay.Claimed)
                        {
                            lineDisplay.DeviceEnabled = false;
                            lineDisplay.Release();
                        }
                        lineDisplay.Close();
                    }
                }
                else
                {
                    throw new Exception("Nom de l'afficheur Opos inconnue");
                }
            }
            else
            {
                throw new Exception("Nom de l'afficheur Opos non specifie");
            }
        }

        /// <summary>
        /// Availability means the printer can be found, claimed within 1000 ms and enabled. Success
        /// produces no output, and any failure is reported as an exception.
        /// </summary>
        private static void TestDisponibilite()
        {
            // Controler le nom de l'imprimante
            if (!string.IsNullOrEmpty(wwNomPeripherique))
            {
                // Variables
                PosExplorer explorer = new PosExplorer();

                // Récupérer l'imprimante Opos
                DeviceInfo posPrinterInfo = explorer.GetDevice(DeviceType.PosPrinter, wwNomPeripherique);

                // Controler que le lecteur est trouvé
                if (posPrinterInfo != null)
                {
                    // Créer l'objet Opos
                    PosPrinter posPrinter = (PosPrinter)explorer.CreateInstance(posPrinterInfo);

                    // Ouvrir le matériel
                    posPrinter.Open();

                    // Enabling is the last step, so a successful pass proves the printer accepts
                    // the claim but does not prove that paper is present.
                    try
                    {
                        // Acquérir le périphérique en accès exlusif
                        posPrinter.Claim(1000);

                        // Rendre le périphérique actif
                        posPrinter.DeviceEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        // Claim or enable failures keep the device's message after the "Erreur : "
                        // prefix.
                        throw new Exception("Erreur : " + ex.Message);
                    }
                    finally
                    {
                        // Désactiver et libérer le périphérique seulement s'il a été acquis
                        if (posPrinter.Claimed)
                        {
                            posPrinter.DeviceEnabled = false;
                            posPrinter.Release();
                        }
                        posPrinter.Close();
                    }
                }
                else
                {
                    throw new Exception("Nom de l'imprimante Opos inconnue");
                }
            }
            else
            {
                throw new Exception("Nom de l'imprimante Opos non specifie");
            }
        }

        /// <summary>
        /// Cheque support requires both a slip station and full-slip capability. The result is
        /// decided while the printer is claimed, but it is reported only after the printer has been
        /// released.
        /// </summary>
        private static void TestDisponibiliteCheque()
        {
            // Support is assumed until a capability check fails.
            bool lwSup = true;

            // Controler le nom de l'imprimante
            if (!string.IsNullOrEmpty(wwNomPeripherique))
            {
                // Variables
                PosExplorer explorer = new PosExplorer();

                // Récupérer l'imprimante Opos
                DeviceInfo posPrinterInfo = explorer.GetDevice(DeviceType.PosPrinter, wwNomPeripherique);

                // Controler que le lecteur est trouvé
                if (posPrinterInfo != null)
                {
                    // Créer l'objet Opos
                    PosPrinter posPrinter = (PosPrinter)explorer.CreateInstance(posPrinterInfo);

                    // Ouvrir le matériel
                    posPrinter.Open();

                    try
                    {
                        // Acquérir le périphérique en accès exlusif
                        posPrinter.Claim(1000);

                        // Rendre le périphérique actif
                        posPrinter.DeviceEnabled = true;

                        // Vérifier si l'imprimante interne gère les chèque
                        if (posPrinter.CapSlpPresent == false | posPrinter.CapSlpFullSlip == false)
                        {
                            // The single "|" evaluates both capability properties, so each is
                            // always read.
                            lwSup = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Erreur : " + ex.Message);
                    }
                    finally
                    {
                        // Désactiver et libérer le périphérique seulement s'il a été acquis
                        if (posPrinter.Claimed)
                        {
                            posPrinter.DeviceEnabled = false;
                            posPrinter.Release();
                        }
                        posPrinter.Close();
                    }

                    // This check runs after finally so that the printer is already released and
                    // closed when the "no cheque" error is thrown.
                    if (!lwSup)
                    {
                        throw new Exception("Pas d'impression chèque sur cette imprimante");
                    }
                }
                else
                {
                    throw new Exception("Nom de l'imprimante Opos inconnue");
                }
            }
            else
            {
                throw new Exception("Nom de l'imprimante Opos non specifie");
            }
        }

        /// <summary>
        /// Returns the display's row or column count as text for Main to print. Any vType other
        /// than "LIGNES" or "COLONNES" returns an empty string.
        /// </summary>
        private static string GetAfficheur(string vType)
        {
            // Déclarer des variables
            string result = string.Empty;

            // Controler le nom du lecteur
            if (!string.IsNullOrEmpty(wwNomPeripherique))
            {
                // Variables
                PosExplorer explorer = new PosExplorer();

                // Récupérer le lecteur Opos
                DeviceInfo lineDisplayInfo = explorer.GetDevice(DeviceType.LineDisplay, wwNomPeripherique);

                // Controler que le lecteur est trouvé
                if (lineDisplayInfo != null)
                {
                    // Créer l'objet Opos
                    LineDisplay lineDisplay = (LineDisplay)explorer.CreateInstance(lineDisplayInfo);

                    // Ouvrir le matériel
                    lineDisplay.Open();
                    try
                    {
                        // Acquérir le périphérique en accès exlusif
                        lineDisplay.Claim(1000);

                        // Rendre le périphérique actif
                        lineDisplay.DeviceEnabled = true;

                        // Récupération du nombre de lignes ou de colonnes
                        switch (vType)
                        {
                            // Rows and Columns are read while the device is claimed and enabled.
                            case "LIGNES":
                                result = lineDisplay.Rows.ToString();
                                break;
                            case "COLONNES":
                                result = lineDisplay.Columns.ToString();
                                break;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Erreur : " + ex.Message);
                    }
                    finally
                    {
                        // Désactiver et libérer le périphérique seulement s'il a été acquis
                        if (lineDisplay.Claimed)
                        {
                            lineDisplay.DeviceEnabled = false;
                            lineDisplay.Release();
                        }
                        lineDisplay.Close();
                    }
                }
                else
                {
                    throw new Exception("Nom de l'afficheur Opos inconnue");
                }
            }
            else
            {
                throw new Exception("Nom de l'afficheur Opos non specifie");
            }

            // This stays empty only for an unmatched vType, because every other path either sets
            // the value or throws.
            return result;
        }
    }
}
