/*
 * Runs Form1 end to end inside a temporary folder pair. SetUp builds an app folder and a spiro
 * folder holding the stub program and a recording, and starts a timer that closes every extra
 * window and records its caption. Each test seeds the registry and Inbox/imed.xml, then calls
 * Start to show a form whose private paths are redirected by reflection. It may then call Validate
 * to submit height and weight, and checks files and captions. Pump drives the message loop so the
 * form and the timer both run on the test thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;
using NUnit.Framework;

namespace BridaRen.Tests
{
    /// <summary>
    /// Drives Form1 as Program does, with its folder in a temporary directory, the spirometry
    /// program played by stubs/winspiroPRO.exe and the registry under MONO_REGISTRY_PATH.
    /// </summary>
    [TestFixture, RequiresSTA]
    public class Form1Tests
    {
        /// <summary>
        /// Template for Inbox/imed.xml: {0} fills FirstName and {1} fills the patient ID, so a test
        /// can break either field while the rest stays valid.
        /// </summary>
        const string PatientFile =
            "<Message><ID>1001</ID><Document>" +
            "<Patient><Name><FirstName>{0}</FirstName><LastName>Dupré</LastName></Name><ID>{1}</ID>" +
            "<DateOfBirth>1961-04-23</DateOfBirth><Sex>F</Sex></Patient>" +
            "<Transaction><DateTime><DateTimeBegin>2026-12-13T09:30:00</DateTimeBegin></DateTime>" +
            "<Origin>Cabinet</Origin></Transaction></Document></Message>";

        string app;
        string spiro;
        List<string> captions;
        System.Windows.Forms.Timer messageBoxCloser;

        [SetUp]
        public void SetUp()
        {
            // A random name under the temp folder keeps runs apart; TearDown deletes this root as
            // the parent of app.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            app = Path.Combine(root, "app");
            spiro = Path.Combine(root, "spiro");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(spiro);
            // The stubs are found three levels above the test binary's folder, so this depends on
            // the build output layout.
            string stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs");
            File.Copy(Path.Combine(stubs, "winspiroPRO.exe"), Path.Combine(spiro, "winspiroPRO.exe"));
            File.Copy(Path.Combine(stubs, "Recording.wsp"), Path.Combine(spiro, "Recording.wsp"));

            // A message box is modal: note its caption and close it, as the user's OK would.
            captions = new List<string>();
            // A Forms timer ticks on this thread only while messages are dispatched, either by
            // Pump or by a modal box's own loop.
            messageBoxCloser = new System.Windows.Forms.Timer { Interval = 100 };
            messageBoxCloser.Tick += delegate
            {
                // Form1 is excluded so only other windows are closed; ToList copies OpenForms
                // first because Close changes that collection.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                {
                    captions.Add(box.Text);
                    box.Close();
                }
            };
            messageBoxCloser.Start();
        }

        [TearDown]
        public void TearDown()
        {
            // Disposing the timer stops its ticks before the remaining forms are disposed.
            messageBoxCloser.Dispose();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            // The false argument lets teardown pass when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\WSP", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\SPIROCONNECT", false);
            Directory.Delete(Path.GetDirectoryName(app), true);
        }

        [Test]
        public void FirstStartConfiguresFromRegistry()
        {
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\WSP\\VERS").SetValue("Path", spiro);
            Assert.IsTrue(Start().IsDisposed);
            Assert.IsTrue(Directory.Exists(app + "/Inbox"));
            Assert.IsTrue(Directory.Exists(app + "/Outbox"));
            Assert.AreEqual("software=" + spiro + "\\winspiroPRO.exe", File.ReadAllText(app + "/config.ini"));
            CollectionAssert.AreEqual(new[] { "Application prête à être utilisée" }, captions);

            // Second start: only the SPIROCONNECT key and the renamed program remain, and deleting
            // config.ini makes Form1 configure again.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\WSP");
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\SPIROCONNECT\\VERS").SetValue("Path", spiro);
            File.Move(spiro + "/winspiroPRO.exe", spiro + "/spiroCONNECT.exe");
            File.Delete(app + "/config.ini");
            Start();
            Assert.AreEqual("software=" + spiro + "\\spiroCONNECT.exe", File.ReadAllText(app + "/config.ini"));
        }

        [Test]
        public void VisitWritesPatientFileAndResults()
        {
            Configure(string.Format(PatientFile, "Hélène", "4711"));
            // 172 and 68 are expected back as Height and Weight in Patient.SRV and as the second
            // and first output items.
            Validate(Start(), 172, 68);

            Assert.IsEmpty(captions);
            // Patient.SRV is read as ISO-8859-1 so the accented names compare correctly; Sex F is
            // expected as Gender=1.
            Assert.AreEqual("[Identification]\nID=4711\nLastName=Dupré\nFirstName=Hélène\nBirthDate=1961-04-23"
                + "\nGender=1\nEthnicGroup=1\nHeight=172\nWeight=68\n",
                File.ReadAllText(spiro + "/Patient.SRV", Encoding.GetEncoding("iso-8859-1")));

            string[] outputs = Directory.GetFiles(app + "/Outbox");
            Assert.AreEqual(1, outputs.Length);
            // The single output file is named by a date and time in the form yyyy-MM-dd_HH-mm-ss.
            StringAssert.IsMatch(@"/\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.xml$", outputs[0]);
            XmlDocument output = new XmlDocument();
            output.Load(outputs[0]);
            Assert.AreEqual("4711", output.SelectSingleNode("/Message/Patient/ID").InnerText);
            Assert.AreEqual("Hélène", output.SelectSingleNode("/Message/Patient/Name/FirstName").InnerText);
            Assert.AreEqual("Dupré", output.SelectSingleNode("/Message/Patient/Name/LastName").InnerText);
            Assert.AreEqual("1961-04-23", output.SelectSingleNode("/Message/Patient/DateOfBirth").InnerText);
            Assert.AreEqual("F", output.SelectSingleNode("/Message/Patient/Sex").InnerText);

            XmlNodeList items = output.SelectNodes("/Message/Item");
            CollectionAssert.AreEqual(new[] {
                "Body weight", "Body lenght", "Forced vital capacity (FVC)",
                "Forced expiratory volume in 1 second (FEV1)", "FEV1 / FVC Ratio (FEV1%)",
                "Expiratory peak flow (PEF)", "Spirometry conclusion" },
                items.Cast<XmlNode>().Select(item => item.SelectSingleNode("ItemType/Description").InnerText));
            Assert.AreEqual("68", items[0]["ItemContent"].InnerText);
            Assert.AreEqual("172", items[1]["ItemContent"].InnerText);
            XmlElement fev1 = items[3]["ItemContent"];
            // Joining Units, Minref, Maxref and content checks all four at once: L, 2.10, 3.60 and
            // 2.40.
            Assert.AreEqual("L 2.10 3.60 2.40", string.Join(" ", fev1.GetAttribute("Units"),
                fev1.GetAttribute("Minref"), fev1.GetAttribute("Maxref"), fev1.InnerText));
            Assert.AreEqual("Normal spirometry", items[6]["ItemContent"].InnerText);
        }

        [Test]
        public void InvalidPatientFileStartsNothing()
        {
            // An empty FirstName must produce exactly one box with this caption.
            Configure(string.Format(PatientFile, "", "4711"));
            Validate(Start(), 172, 68);
            Assert.AreEqual("XML corrompu", captions.Single());

            captions.Clear();
            // Inbox already exists from Configure, so only the file is replaced; a non-numeric ID
            // gives a different caption.
            File.WriteAllText(app + "/Inbox/imed.xml", string.Format(PatientFile, "Hélène", "A4711"));
            Validate(Start(), 172, 68);
            Assert.AreEqual("Schéma XML invalide", captions.Single());
            // Neither rejected file may lead to Patient.SRV being written.
            Assert.IsFalse(File.Exists(spiro + "/Patient.SRV"));
        }

        [Test]
        public void MissingSpirometryProgramIsNotUsed()
        {
            // With no registry key the start shows one box and writes no config.ini.
            Start();
            Assert.AreEqual("Programmes MIR Introuvables", captions.Single());
            Assert.IsFalse(File.Exists(app + "/config.ini"));

            captions.Clear();
            Configure(string.Format(PatientFile, "Hélène", "4711"));
            // The program is removed after configuration; Form1 is then expected to show no box
            // and write no Patient.SRV.
            File.Delete(spiro + "/winspiroPRO.exe");
            Validate(Start(), 172, 68);
            Assert.IsEmpty(captions);
            Assert.IsFalse(File.Exists(spiro + "/Patient.SRV"));
        }

        [Test]
        public void NoResultsFromSpirometryProgramWritesNoOutput()
        {
            // Without Recording.wsp the form still closes and writes the patient file, but nothing
            // reaches Outbox.
            File.Delete(spiro + "/Recording.wsp");
            Configure(string.Format(PatientFile, "Hélène", "4711"));
            Form1 form = Start();
            Validate(form, 172, 68);
            Assert.IsTrue(form.IsDisposed);
            Assert.IsTrue(File.Exists(spiro + "/Patient.SRV"));
            Assert.IsEmpty(Directory.GetFiles(app + "/Outbox"));
        }

        /// <summary>
        /// Registers the spirometry program, runs the configuring first start and puts the
        /// patient file into Inbox/.
        /// </summary>
        void Configure(string patientFile)
        {
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\WSP\\VERS").SetValue("Path", spiro);
            // This start configures from the registry and creates Inbox; its ready box is then
            // cleared from captions.
            Start();
            captions.Clear();
            File.WriteAllText(app + "/Inbox/imed.xml", patientFile);
        }

        Form1 Start()
        {
            Form1 form = new Form1();
            // The private paths are replaced before Show so Form1 reads and writes inside the temp
            // app folder; a renamed field would make GetField return null and this line throw.
            typeof(Form1).GetField("folderAppData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, app);
            typeof(Form1).GetField("filenameAppData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, app + "/config.ini");
            form.Show();
            // One second covers a start that closes by itself; a form still open afterwards is
            // returned for Validate.
            Pump(() => form.IsDisposed, 1);
            return form;
        }

        /// <summary>
        /// Enters height and weight, presses Valider, and waits for the form to close once the
        /// spirometry program has exited.
        /// </summary>
        static void Validate(Form1 form, int height, int weight)
        {
            // A form that already closed during Start, such as after a rejected file, has nothing
            // to fill in.
            if (form.IsDisposed)
                return;
            ((NumericUpDown)form.Controls["numHeightPatient"]).Value = height;
            ((NumericUpDown)form.Controls["numWeightPatient"]).Value = weight;
            ((Button)form.Controls["btnValidate"]).PerformClick();
            // Ten seconds allow the stub program to run and exit before the form closes.
            Pump(() => form.IsDisposed, 10);
        }

        static void Pump(Func<bool> done, int seconds)
        {
            // On timeout Pump returns silently, leaving the caller's asserts to report the
            // failure.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                // DoEvents lets the form's handlers and the timer run; Sleep keeps the loop from
                // spinning.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
