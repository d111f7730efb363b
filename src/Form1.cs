/*
 * Relays one patient record between an Inbox XML file and an external program, then turns that
 * program's results into XML in Outbox. On load the form makes sure the Inbox and Outbox folders
 * exist and that config.ini names the program's executable; a setup run that has to create any of
 * these only reports readiness and closes. Later runs parse Inbox/imed.xml into an Imed object and
 * wait for the user to enter height and weight. Patient.SRV is then written beside the executable
 * and the program is started hidden. When its process exits, Results.wsp is read, converted into
 * items on the shared XmlDocument, and saved under a timestamped name before the form closes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;


namespace BridaRen
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Parameterless delegate used to move the results step from the process-exit thread back
        /// onto the form's UI thread through BeginInvoke.
        /// </summary>
        public delegate void InvokeDelegate();
        /// <summary>
        /// Folder holding the executable; the Inbox and Outbox folders are created and read beneath
        /// it.
        /// </summary>
        string folderAppData = System.Windows.Forms.Application.StartupPath;
        string filenameAppData = System.Windows.Forms.Application.StartupPath + "/config.ini"; //la config n'a jamais changée donc pas la peine de passer par l'appdata de l'utilisateur sinon on doit stocker le chemin vers l'appData
        /// <summary>
        /// Single output document shared by the constructor, readResultsFile and
        /// addItemNodeToOutput. Every node is appended under the Message root created in the
        /// constructor, so the document is built once per form instance.
        /// </summary>
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

        /// <summary>
        /// Install folders found in the registry by winspiroIsAvailable and
        /// spiroConnectIsAvailable; configFileIsAvailable reads them when it writes config.ini.
        /// </summary>
        string dirWinspiroPRO;
        string dirSpiroConnect;
        /// <summary>
        /// Full executable path read from config.ini by readConfigFile. The program's folder, where
        /// Patient.SRV is written and Results.wsp is read, comes from this path with the executable
        /// name removed.
        /// </summary>
        string pathAppToStart;

        /// <summary>
        /// Patient data parsed from the Inbox file. It stays null until parsing and validation
        /// succeed, and startMIRApplication does nothing while it is null.
        /// </summary>
        Imed imedInfosPatient;
        /// <summary>
        /// Set when createFolderNeeded creates a folder or configFileIsAvailable writes config.ini.
        /// It marks a setup run, which Form1_Load ends with a readiness message instead of
        /// processing a patient.
        /// </summary>
        bool appIsConfigured = false;
        /// <summary>
        /// When true, the registry and config checks are skipped, and Results.wsp is read from the
        /// executable's folder right after the Inbox file is parsed, without starting any program.
        /// </summary>
        bool inDebug = false;

        // Messages of the output file
        System.Xml.XmlElement message;
        
        /// <summary>
        /// Builds the controls, then creates the Message root with its Version attribute. The
        /// patient, transaction type and item nodes added later all sit under this root.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            message = doc.CreateElement("Message");
            message.SetAttribute("Version", "1.0");
            doc.AppendChild(message);
        }
        
        private void Form1_Load(object sender, EventArgs e)
        {
            // Folders are checked first, so appIsConfigured already marks a setup run before the
            // configuration step runs.
            if (!createFolderNeeded())
            {
                MessageBox.Show("Impossible de créer le dossier. Merci de vérifier que le dossier de l'application a les droits en lecture/écriture", "Erreurs de droits", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
            if (!inDebug)  // We check if we are in debug mode so there is no need of Winspiro or Spiroconnect
            {
                // When config.ini is absent, this call writes it and sets appIsConfigured.
                if (!configFileIsAvailable())
                {
                    MessageBox.Show("Impossible de trouver WinspiroPRO ou SpiroCONNECT sur votre OS", "Programmes MIR Introuvables", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                }
            }

            // File install is done
           bool mayHaveImedInfos = false;
           // Outside debug mode the Inbox is parsed only when config.ini yields an executable path
           // that exists on disk; readConfigFile sets pathAppToStart as a side effect.
           if (inDebug)
               mayHaveImedInfos = true;
           else
               if (readConfigFile() && pathAppToStart != null)
                    mayHaveImedInfos = true;
                

            if (mayHaveImedInfos)
            {

                // A run that has just created folders or config.ini stops here. The user is told
                // where the input and output files live before any patient is processed.
                if (appIsConfigured)
                {
                    MessageBox.Show("L'application a bien été configurée et est prête à être utilisée.\r\n\r\n"
                    + "Le fichier d'entrée est " + folderAppData + "/Inbox/Imed.xml\r\n\r\nLe fichier de sortie sera dans " + folderAppData
                    + "/Outbox/AAAA-MM-JJ_HH-MM-SS.xml", "Application prête à être utilisée", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Close();
                } 
                else
                {
                    // The existence check uses lower-case imed.xml while the message shows
                    // Imed.xml; Windows file names ignore case, so both name the same file.
                    if (System.IO.File.Exists(folderAppData + "/Inbox/imed.xml"))
                    {
                        try
                        {
                            // Encoding.Default decodes with the system's default code page. Any
                            // exception from here on, including XML syntax errors and non-numeric
                            // IDs, reaches the catch that reports a corrupt file.
                            using (StreamReader sr = new StreamReader(folderAppData + "/Inbox/imed.xml", Encoding.Default))
                            {
                                String line = sr.ReadToEnd();

                                if (line != null)
                                {
                                    Imed infosPatient = new Imed();

                                    System.Xml.XmlDocument xmlfile = new System.Xml.XmlDocument();
                                    // With no resolver, external DTDs and entities referenced by
                                    // the file are not fetched.
                                    xmlfile.XmlResolver = null;
                                    xmlfile.LoadXml(line);

                                    // Expected layout: root/ID, root/Document/Patient holding
                                    // Name/FirstName, Name/LastName, ID, DateOfBirth and Sex, and
                                    // root/Document/Transaction holding DateTime/DateTimeBegin and
                                    // Origin. Unknown elements are skipped, and a repeated element
                                    // overwrites the earlier value.
                                    foreach (System.Xml.XmlNode childNode in xmlfile.DocumentElement.ChildNodes)
                                    {
                                        if (childNode.Name == "ID")
                                        {
                                            // Int32.Parse throws on empty or non-numeric text, and
                                            // the outer catch reports that as a corrupt file.
                                            infosPatient.id = Int32.Parse(childNode.InnerText);
                                        }
                                        else if (childNode.Name == "Document")
                                        {
                                            // Navigating XML from the inner optional fields to the node 
                                            foreach (System.Xml.XmlNode grandChildNode in childNode.ChildNodes)
                                            {
                                                if (grandChildNode.Name == "Patient")
                                                {
                                                    foreach (System.Xml.XmlNode greatchildNode in grandChildNode.ChildNodes)
                                                    {
                                                        if (greatchildNode.Name == "Name")
                                                        {

                                                            foreach (System.Xml.XmlNode subnode in greatchildNode.ChildNodes)
                                                            {
                                                                if (subnode.Name == "FirstName")
                                                                {
                                                                    infosPatient.firstname = subnode.InnerText;
                                                                }
                                                                else if (subnode.Name == "LastName")
                                                                {
                                                                    infosPatient.lastname = subnode.InnerText;
                                                                }
                                                            }

                                                        }
                                                        else if (greatchildNode.Name == "ID")
                                                        {
                                                            infosPatient.idPatient = Int32.Parse(greatchildNode.InnerText);
                                                        }
                                                        else if (greatchildNode.Name == "DateOfBirth")
                                                        {
                                                            infosPatient.dateOfBirth = greatchildNode.InnerText;
                                                        }
                                                        else if (greatchildNode.Name == "Sex")
                                                        {
                                                            // Only the exact text "M" gives 0; any other text,
                                                            // including "m" or an empty element, gives 1.
                                                            // readResultsFile maps the value back to M or F, and
                                                            // Patient.SRV receives the number itself.
                                                            if (greatchildNode.InnerText == "M")
                                                                infosPatient.sex = 0;
                                                            else
                                                                infosPatient.sex = 1;
                                                        }

                                                    }
                                                    
                                                }
                                                else if (grandChildNode.Name == "Transaction")
                                                {
                                                    foreach (System.Xml.XmlNode greatchildNode in grandChildNode.ChildNodes)
                                                    {
                                                        if (greatchildNode.Name == "DateTime")
                                                        {
                                                            foreach (System.Xml.XmlNode subnode in greatchildNode.ChildNodes)
                                                            {
                                                                if (subnode.Name == "DateTimeBegin")
                                                                {
                                                                    infosPatient.dateTimeBegin = subnode.InnerText;
                                                                }
                                                            }

                                                        }
                                                        else if (greatchildNode.Name == "Origin")
                                                        {
                                                            infosPatient.origin = greatchildNode.InnerText;
                                                        }

                                                    }

                                                }
                                            }
                                        }
                                    }


                                    // The file is rejected when a required value was never set or
                                    // is empty. DateTimeBegin is only compared with the empty
                                    // string and Origin is not checked, so a file without either
                                    // one still passes.
                                    if (infosPatient.id == null ||
                                        infosPatient.firstname == null ||
                                        infosPatient.lastname == null ||
                                        infosPatient.dateOfBirth == null ||
                                        infosPatient.sex == null ||
                                        infosPatient.firstname == "" ||
                                        infosPatient.lastname == "" ||
                                        infosPatient.dateOfBirth == "" ||
                                        infosPatient.idPatient == null ||
                                        infosPatient.dateTimeBegin == "")
                                    {
                                        MessageBox.Show("Schéma XML invalide", "XML corrompu", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        Close();
                                    } else {
                                        // Only a validated record is stored, so later steps can
                                        // count on the name, birth date, sex and patient ID being
                                        // present.
                                        imedInfosPatient = infosPatient;
                                        if (inDebug)
                                        {
                                            // In debug mode no program is started, so the results
                                            // are read at once.
                                            readResultsWspFile();
                                        }
                                    }
                                } else {
                                    MessageBox.Show("Le fichier XML généré par Galvitix est vide", "Fichier vide", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    Close();
                                }

                            }
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Le fichier XML généré par Galvitix est corrompu", "Schéma XML invalide", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Close();
                        }
                    } else {
                        MessageBox.Show("Impossible de trouver le fichier Imed.xml dans " + folderAppData + "/Inbox", "Fichier introuvable", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Close();
                    }

                }

            }

        }

        /// <summary>
        /// Reads dir + "Results.wsp", so dir must end with a separator. It builds the output in
        /// this order: patient block, transaction type, weight and height items, then one item per
        /// recognised row. On success it saves the document to Outbox and closes the form; any read
        /// or build error closes the form with a message instead.
        /// </summary>
        void readResultsFile(String dir)
        {

            // Row i pairs a result code with the description written to the output. The code
            // column repeats wspCodeDesc, and the loop below uses the same index i for both
            // arrays, so the two must keep the same order and length.
            string[,] wspCodeLoinc = new string[13,2] {
                { "FVC", "Forced vital capacity (FVC)" },
                { "FEV1", "Forced expiratory volume in 1 second (FEV1)" },
                { "FEV1/FVC", "FEV1 / FVC Ratio (FEV1%)" },
                { "FEF2575", "Average flow at 25%-75% of FVC (FEF25-75)" },
                { "FEF25", "Maximum flow at 25% of FVC (FEF25)" }, 
                { "FEF50", "Maximum flow at 50% of FVC (FEF50)" }, 
                { "FEF75", "Maximum flow at 75% of FVC (FEF75)" }, 
                { "FET", "Forced expiratory time (FET)" }, 
                { "FIVC", "Inspiratory forced vital capacity (FIVC)" }, 
                { "FIV1", "Forced inspiratory volume in first second (FIV1)" }, 
                { "FIV1/FIVC", "FIV1 / FVC Ratio (FIV1%)" }, 
                { "PEF", "Expiratory peak flow (PEF)" },
                { "PIF", "Inspiratory peak flow (PIF)" }
            };

            String[] wspCodeDesc = new String[13] {
                "FVC",
                "FEV1",
                "FEV1/FVC",
                "FEF2575",
                "FEF25",
                "FEF50",
                "FEF75",
                "FET",
                "FIVC",
                "FIV1",
                "FIV1/FIVC",
                "PEF",
                "PIF"
            };

            try
            {
                // The outer catch handles a missing or unreadable Results.wsp and also any error
                // while building the XML, and reports both as a read failure.
                using (StreamReader sr = new StreamReader(dir + "Results.wsp", Encoding.Default))
                {

                    string resultsToShow = sr.ReadToEnd();

                    // Write first part of externalPatientMessage
                    System.Xml.XmlElement externalPatientMessage = doc.CreateElement("Patient");

                    // The ID written here is the Patient/ID value (idPatient), not the top-level
                    // ID of the Inbox file.
                    System.Xml.XmlElement idNode = doc.CreateElement("ID");
                    idNode.SetAttribute("Country","IT");
                    idNode.SetAttribute("IDSystem","MIR");
                    idNode.InnerText = imedInfosPatient.idPatient.ToString();
                    externalPatientMessage.AppendChild(idNode);

                    System.Xml.XmlElement fName = doc.CreateElement("Name");
                    System.Xml.XmlElement firstName = doc.CreateElement("FirstName");
                    System.Xml.XmlElement lastName = doc.CreateElement("LastName");
                    firstName.InnerText = imedInfosPatient.firstname;
                    lastName.InnerText = imedInfosPatient.lastname;
                    fName.AppendChild(firstName);
                    fName.AppendChild(lastName);

                    System.Xml.XmlElement dateOfBirth = doc.CreateElement("DateOfBirth");
                    System.Xml.XmlElement sex = doc.CreateElement("Sex");
                    dateOfBirth.InnerText = imedInfosPatient.dateOfBirth;
                    if (imedInfosPatient.sex == 0)
                        sex.InnerText = "M";
                    else
                        sex.InnerText = "F";

                    // Appending a node that already has this parent moves it to the end and does
                    // not copy it, so Patient ends up holding ID, Name, DateOfBirth and Sex in
                    // that order.
                    externalPatientMessage.AppendChild(idNode);
                    externalPatientMessage.AppendChild(fName);
                    externalPatientMessage.AppendChild(dateOfBirth);
                    externalPatientMessage.AppendChild(sex);

                    // Children of Message follow append order: patient, transaction type, then the
                    // items.
                    message.AppendChild(externalPatientMessage);

                    //ecrire l'output
                    System.Xml.XmlElement transactionType = doc.CreateElement("TransactionType");

                    System.Xml.XmlElement transactionTypeId = doc.CreateElement("ID");
                    transactionTypeId.SetAttribute("Country", "IT");
                    transactionTypeId.SetAttribute("IDSystem", "Imed");
                    transactionTypeId.InnerText = "1.7";

                    System.Xml.XmlElement transactionTypeDescription = doc.CreateElement("Description");
                    transactionTypeDescription.SetAttribute("Language","EN");
                    transactionTypeDescription.InnerText = "Spirometry";

                    transactionType.AppendChild(transactionTypeId);
                    transactionType.AppendChild(transactionTypeDescription);

                    message.AppendChild(transactionType);

                    //Creation des items du transactionType
                    System.Xml.XmlElement itemContentWeight = doc.CreateElement("ItemContent");
                    itemContentWeight.SetAttribute("DataType", "NM");
                    itemContentWeight.SetAttribute("Unit","Kg");
                    // Weight and height come from the form's controls, which hold whole numbers
                    // within the designer ranges of 0–300 kg and 10–200 cm.
                    itemContentWeight.InnerText = this.numWeightPatient.Value.ToString();

                    System.Xml.XmlElement itemContentHeight = doc.CreateElement("ItemContent");
                    itemContentHeight.SetAttribute("DataType", "NM");
                    itemContentHeight.SetAttribute("Unit","cm");
                    itemContentHeight.InnerText = this.numHeightPatient.Value.ToString();

                    // These two items come before any item taken from Results.wsp.
                    addItemNodeToOutput("Body weight", itemContentWeight);
                    addItemNodeToOutput("Body lenght", itemContentHeight);

                    //parcours des resultats de WSP
                    foreach (string resWsp in resultsToShow.Split(new String[] { "\n" }, StringSplitOptions.None)) {  // on split a chaque saut de ligne
                        // Measurement rows have five tab-separated fields: code, unit, value,
                        // lower reference and upper reference. The interpretation row has
                        // two: the INTERPRETATION key and its text. Rows with any other count are
                        // ignored. Trim also removes a trailing "\r" when the file uses CRLF line
                        // ends.
                        string[] splittedResult = resWsp.Split(new String[] { "\t" }, StringSplitOptions.None); // On split a chaque tabulation
                        if (splittedResult.Length == 2)
                        {
                            // Trim allows spaces around the key. Each matching row adds its own
                            // conclusion item.
                            if (splittedResult[0].Trim().Equals("INTERPRETATION"))
                            {
                                System.Xml.XmlElement itemContentInterpretation = doc.CreateElement("ItemContent");
                                itemContentInterpretation.SetAttribute("DataType", "ST");
                                itemContentInterpretation.InnerText = splittedResult[1].Trim();
                                addItemNodeToOutput("Spirometry conclusion", itemContentInterpretation);
                            }
                        }
                        else if (splittedResult.Length == 5)
                        {
                            // Continue the conversion for the remaining values

                            for (int i = 0; i < wspCodeDesc.Length; i++)
                            {
                                // Example: the row "FEV1\tL\t3.20\t2.80\t4.10" matches index 1 and
                                // gives an item with Units="L", Minref="2.80", Maxref="4.10",
                                // content 3.20 and the description "Forced expiratory volume in 1
                                // second (FEV1)". Values are copied as text without numeric
                                // parsing, and a five-field row with an unknown code adds nothing.
                                if (splittedResult[0].Trim().Equals(wspCodeDesc[i]))
                                {
                                    System.Xml.XmlElement itemContent = doc.CreateElement("ItemContent");
                                    itemContent.SetAttribute("DataType","NM");
                                    itemContent.SetAttribute("Units", splittedResult[1].Trim());
                                    itemContent.SetAttribute("Minref", splittedResult[3].Trim());
                                    itemContent.SetAttribute("Maxref", splittedResult[4].Trim());
                                    itemContent.InnerText = splittedResult[2].Trim();
                                    addItemNodeToOutput(wspCodeLoinc[i,1], itemContent);
                                }
                            }

                        }
                    }

                    // The save runs only after every row has been converted. The output name comes
                    // from the local clock.
                    if (resultsToShow!= null) {
                        try
                        {
                            DateTime localDate = DateTime.Now;
                            // The yyyy-MM-dd_HH-mm-ss pattern has one-second resolution, so two
                            // saves within the same second target the same path. XmlTextWriter
                            // creates or overwrites that file in UTF-8.
                            using (System.Xml.XmlTextWriter oXmlTextWriter = new System.Xml.XmlTextWriter(folderAppData + "/Outbox/" + localDate.ToString("yyyy-MM-dd_HH-mm-ss") + ".xml", Encoding.UTF8))
                            {
                                oXmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                                doc.Save(oXmlTextWriter);
                                
                            }
                            // Closing after a successful save ends the relay for this patient.
                            Close();
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Impossible d'écrire le fichier de sortie", "Erreur d'écriture", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Close();
                        }

                    }
                }//fin du using Stream reader
            }//fin du try
            catch(Exception e){
                Console.WriteLine(e.Message);
                MessageBox.Show("Impossible de lire le fichier Results.wsp", "Erreur de lecture", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        /// <summary>
        /// Wraps itemContent in an Item holding a fixed ID and an ItemType, where the ItemType
        /// carries a fixed type ID and the given English description. The Item is appended to the
        /// Message root, so items appear in call order. itemContent must come from doc, because
        /// nodes belonging to another document cannot be appended.
        /// </summary>
        private void addItemNodeToOutput(String description, System.Xml.XmlElement itemContent)
        {
            // Write second part of externalPatientMessage
            System.Xml.XmlElement itemNode = doc.CreateElement("Item"); 

            System.Xml.XmlElement itemId = doc.CreateElement("ID"); 
            itemId.SetAttribute("Country","BE");
            itemId.SetAttribute("IDSystem","Imed");
            itemId.InnerText = "IMed/1.8/07/06/2012 15:21:33";
            itemNode.AppendChild(itemId);

            System.Xml.XmlElement itemType = doc.CreateElement("ItemType"); 
            itemNode.AppendChild(itemType);

            System.Xml.XmlElement itemTypeId = doc.CreateElement("ID"); 
            itemTypeId.SetAttribute("Country","BE"); 
            itemTypeId.SetAttribute("IDSystem","Imed");
            itemTypeId.InnerText = "1.9";

            System.Xml.XmlElement itemTypeDescription = doc.CreateElement("Description"); 
            itemTypeDescription.SetAttribute("Language","EN");
            itemTypeDescription.InnerText = description;
            
            itemType.AppendChild(itemTypeId);
            itemType.AppendChild(itemTypeDescription);

            itemNode.AppendChild(itemContent);

            message.AppendChild(itemNode);
        }

        /// <summary>
        /// Writes the patient, height and weight to Patient.SRV in the program's folder, then
        /// starts the program with the /X argument and hides the form until the program exits. Does
        /// nothing when no validated patient has been loaded.
        /// </summary>
        void startMIRApplication(int height, int weight)
        {
            if (imedInfosPatient != null)
            {
                // Creating .srv file with infos about the patient
                String infosToWritePatientFile =
                    "[Identification]" +
                    "\nID=" + imedInfosPatient.idPatient +
                    "\nLastName=" + imedInfosPatient.lastname +
                    "\nFirstName=" + imedInfosPatient.firstname +
                    "\nBirthDate=" + imedInfosPatient.dateOfBirth +
                    "\nGender=" + imedInfosPatient.sex +
                    "\nEthnicGroup=1" +
                    "\nHeight=" + height +
                    "\nWeight=" + weight;

                // Removing the executable name leaves the folder with its trailing backslash,
                // because configFileIsAvailable stores the path as folder + "\\" + name. Replace
                // is case-sensitive, so a path whose name is spelled differently keeps the file
                // name.
                string dirAppToStart = pathAppToStart.Replace("winspiroPRO.exe", "");
                dirAppToStart = dirAppToStart.Replace("spiroCONNECT.exe","");

                try
                {
                    // FileMode.CreateNew fails if the file already exists, so any earlier file is
                    // deleted first.
                    if (System.IO.File.Exists(dirAppToStart + "Patient.SRV"))
                        System.IO.File.Delete(dirAppToStart + "Patient.SRV");

                    // ISO-8859-1 encoding cannot represent characters outside Latin-1 in the
                    // patient's names.
                    using (StreamWriter outfile = new StreamWriter(File.Open(dirAppToStart + "Patient.SRV", FileMode.CreateNew), Encoding.GetEncoding("iso-8859-1")))
                    {
                        outfile.WriteLine(infosToWritePatientFile);
                    }


                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    try{
                        proc.StartInfo.FileName = pathAppToStart;  //Winspiro ou SpiroConnect
                        proc.StartInfo.Arguments = "/X";
                        proc.StartInfo.CreateNoWindow = true; // Hiding WINSPRIRO interface

                        // Without EnableRaisingEvents the Exited event is never raised.
                        proc.EnableRaisingEvents = true; // To detect when WINSPRIRO is closed


                        // Exited fires on a thread-pool thread, not the UI thread, so the handler
                        // has to marshal back with BeginInvoke.
                        proc.Exited += new EventHandler(softwareMIRisClosed);

                        proc.Start(); // Launching WINSPRIRO

                        // The form is hidden rather than closed so that it is still alive to
                        // handle Exited; readResultsWspFile shows it again. Hide runs only after a
                        // successful Start, so after a start failure the form stays visible.
                        this.Hide(); // Hidding parent application window
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Could not start program " + e);
                    }
                }
                catch (Exception)
                {
                    // Any failure while deleting or writing Patient.SRV is reported as a
                    // permission problem and closes the form without starting the program.
                    MessageBox.Show("Une erreur est survenue durant la création du fichier Patient.SRV. Vous n'avez peut être pas les droits en lecture / écriture", "Erreur de permissions", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                }
            }

        }

        /// <summary>
        /// Queues readResultsWspFile on the UI thread without waiting, then disposes the Process
        /// that raised the event.
        /// </summary>
        private void softwareMIRisClosed(Object sender, EventArgs e)
        {
            this.BeginInvoke(new InvokeDelegate(readResultsWspFile));   
            ((System.Diagnostics.Process)sender).Dispose();
        }

        /// <summary>
        /// Shows the form again and looks for Results.wsp: beside this executable in debug mode,
        /// otherwise in the program's folder taken from pathAppToStart. If the file is missing, the
        /// form closes without writing any output.
        /// </summary>
        private void readResultsWspFile()
        {


            this.Show();
            bool hasFoundFile = false;
            if (inDebug)
            {
                if (System.IO.File.Exists(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "/Results.wsp"))
                {
                    readResultsFile(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "/");
                    hasFoundFile = true;
                } else {
                    MessageBox.Show("Mode DEBUG : Impossible de trouver le fichier Results.wsp dans le même dossier que l'executable", "Fichier de sortie introuvable", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    return;
                }
            } else {
                // Same folder derivation as startMIRApplication, so Results.wsp is looked for in
                // the folder where Patient.SRV was written.
                String dirAppToStart = pathAppToStart.Replace("winspiroPRO.exe", "");
                dirAppToStart = dirAppToStart.Replace("spiroCONNECT.exe", "");
                if (System.IO.File.Exists(dirAppToStart + "Results.wsp"))
                {
                    readResultsFile(dirAppToStart);
                    hasFoundFile = true;
                }
            }

            if (!hasFoundFile)
                Close();
        }

        /// <summary>
        /// Tries to create the necessary folders and return a boolean
        /// </summary>
        /// <returns></returns>
        private Boolean createFolderNeeded()
        {
            // Returns false if either folder could not be created; the second folder is still
            // attempted after the first one fails.
            Boolean hassuccess = true;
            // Creating Inbox and Outbox files for the relay application
            if (!System.IO.Directory.Exists(folderAppData + "/Inbox"))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(folderAppData + "/Inbox");
                    // Creating a folder marks a setup run, so Form1_Load reports readiness and
                    // exits instead of processing a patient.
                    appIsConfigured = true;
                }
                catch (Exception)
                {
                    hassuccess = false;
                }
            }            

            if (!System.IO.Directory.Exists(folderAppData + "/Outbox"))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(folderAppData + "/Outbox");
                    appIsConfigured = true;
                }
                catch (Exception)
                {
                    hassuccess = false;
                }
            }
            return hassuccess;
        }

        /// <summary>
        /// Returns true as soon as config.ini exists, without checking its content, which
        /// readConfigFile checks later. Otherwise it finds an installed program through the
        /// registry, checks that its executable exists, and writes config.ini as the single line
        /// software=&lt;full path&gt;.
        /// </summary>
        private Boolean configFileIsAvailable()
        {
            if (File.Exists(filenameAppData))
            {
                return true;
            } else {

                bool appIsConfigurable = false;
                string programmeMir = "";

                // The second registry lookup runs only when the first finds no Path value. If the
                // first lookup succeeds but its executable is missing, the method returns false
                // without trying the second program.
                if (winspiroIsAvailable())
                {
                    if (dirWinspiroPRO != null && File.Exists(dirWinspiroPRO + "/winspiroPRO.exe"))
                    {
                        appIsConfigurable = true;
                        // The existence check joins with '/' while the stored path uses '\\';
                        // Windows accepts both separators.
                        programmeMir = dirWinspiroPRO + "\\winspiroPRO.exe";
                    }
                }
                else if (spiroConnectIsAvailable())
                {
                    if (dirSpiroConnect != null && File.Exists(dirSpiroConnect + "/spiroCONNECT.exe"))
                    {
                        appIsConfigurable = true;
                        programmeMir = dirSpiroConnect + "\\spiroCONNECT.exe";
                    }

                } else //Winspiro and Connect are not available we cannot use plugin to start one of those
                    return false;

                if (appIsConfigurable) {
                    try{
                        if (File.Exists(filenameAppData))
                        {
                            File.Delete(filenameAppData);
                        }

                        using (FileStream fs = File.Create(filenameAppData))
                        {
                                // UTF8Encoding(true) writes a byte order mark before the text.
                                // File.OpenText in readConfigFile detects and skips it, so the
                                // text read back still begins with software=.
                                byte[] content = new UTF8Encoding(true).GetBytes("software=" + programmeMir);
                                fs.Write(content, 0, content.Length);
                                fs.Close();
                        }
                        appIsConfigured = true;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        return false;
                    }
                }else{
                    return false;
                }
            }
             
        }

        /**
        * Read Config file, return false if we did not find a Winspiro or SpirdoConnect Path
        */
        private Boolean readConfigFile()
        {
            try
            {
                // Any exception, including a missing or locked file, makes the method return
                // false.
                using (StreamReader sr = File.OpenText(filenameAppData))
                {
                    String str = "";
                    String line = "";
                    // ReadLine strips line ends, so the loop joins all lines into one string and
                    // values[0] holds the whole text. The single line written by
                    // configFileIsAvailable comes back unchanged.
                    while ((line = sr.ReadLine()) != null)
                    {
                        str += line;
                    }

                    String[] values = str.Split(new String[] { "\n" }, StringSplitOptions.None);
                    if (values != null)
                    {
                        // The text must start with software=. Text shorter than nine characters
                        // makes Substring throw, and the catch turns that into false. For example,
                        // software=D\prog.exe leaves pathAppToStart as D\prog.exe.
                        if (values[0].Substring(0, 8) == "software" && values[0].Substring(8, 1) == "=")
                        {
                            values[0] = values[0].Replace("software=", "");
                            pathAppToStart = values[0];
                            // The executable must exist now, not only when config.ini was written;
                            // otherwise Form1_Load skips patient processing.
                            if (System.IO.File.Exists(pathAppToStart))
                            {

                                // WSP configuration successfull
                                return true;
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
                // file not readable or doesn't exist
                return false;
            }
            //inbox file or winspro not readable
            return false;
        }

        /// <summary>
        /// Find the path to Winspiro, return false if we cannot find it into the register
        /// </summary>
        /// <returns></returns>
        private Boolean winspiroIsAvailable() {
            // OpenSubKey returns null when the key is absent. The plain key is tried first, then
            // the Wow6432Node key, where 32-bit registry entries appear to a 64-bit process.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WSP\\VERS");

            if (regKey != null)
            {
                String path = (String)regKey.GetValue("Path");
                if (path != null)
                {
                    dirWinspiroPRO = path;
                    return true;

                }
            }

            RegistryKey regKey2 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\WSP\\VERS");
            if (regKey2 != null)
            {
                String path = (String)regKey2.GetValue("Path");
                if (path != null)
                {
                    dirWinspiroPRO = path;
                    return true;

                }
            }

            return false;

        }

        /// <summary>
        /// Find the path to SPIROCONNECT, return false if we cannot find it into the register
        /// </summary>
        /// <returns></returns>
        private Boolean spiroConnectIsAvailable()
        {
            // Same two-step lookup as winspiroIsAvailable, under the SPIROCONNECT key; it sets
            // dirSpiroConnect on success.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SPIROCONNECT\\VERS");
            
            if (regKey != null)
            {
                String path = (String)regKey.GetValue("Path");
                if (path != null)
                {
                    dirSpiroConnect = path;
                    return true;

                }
            }

            RegistryKey regKey2 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\SPIROCONNECT\\VERS");
            
            if (regKey2 != null)
            {
                String path = (String)regKey2.GetValue("Path");
                if (path != null)
                {
                    dirSpiroConnect = path;
                    return true;

                }
            }

            return false;
        }

        /// <summary>
        /// The controls hold decimal values; the int cast drops any fraction, though with the
        /// default of zero decimal places the values are already whole.
        /// </summary>
        private void btnValidate_Click(object sender, EventArgs e)
        {
            startMIRApplication((int)numHeightPatient.Value, (int)numWeightPatient.Value);
        }

    
    }
}
