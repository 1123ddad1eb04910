/*
 * Runs a tabbed Windows Forms demo for SAML v2.0 that builds, signs, encrypts, decrypts, reads and
 * verifies SAML XML, and writes progress and XML to one shared colored output box. Each tab's
 * button handler follows the same path: it reads paths and passwords from its text boxes, loads a
 * certificate into a per-tab field, parses the file with LoadXmlDocument, hands the root element
 * to a SAML library type, then logs or saves the result. Each tab's settings are restored through
 * Util when the form loads and saved back when it closes. Default paths are rooted at a data
 * folder that is located relative to the application's base directory. Exceptions from the
 * handlers are caught and shown in a message box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using Quatezo.Licensing.Saml;
using Quatezo.Saml2;
using Quatezo.Saml2.Metadata;
using Quatezo.Licensing;

namespace Saml2Demo
{
    /// <summary>
    /// Single form that owns every control plus the certificates each tab loads; each certificate
    /// field is filled by its tab's Load...Certificate method just before the later steps of that
    /// same handler use it.
    /// </summary>
    public class Saml2Demo : Form
    {
        /// <summary>
        /// Text colors passed to WriteLine for plain progress lines, XML dumps and error lines
        /// respectively.
        /// </summary>
        private readonly Color InformationColor = Color.White;
        private readonly Color XmlColor = Color.FromArgb(254, 213, 98);
        private readonly Color ErrorColor = Color.Red;

        /// <summary>
        /// Password for the assertion tab's PFX, also offered as the default password for the
        /// decrypt and sign tabs when their settings are read.
        /// </summary>
        private const string AssertionCertificateFilePassword = "password";

        /// <summary>
        /// Cached result of AssertionDataDir; null means the folder has not been resolved yet.
        /// </summary>
        private string _assertionDataDir;
        /// <summary>
        /// Assigned by btnTestAssertion_Click immediately before LoadTestCertificateAndKey reads
        /// it.
        /// </summary>
        private string _assertionCertificateFileName;
        /// <summary>
        /// One key pair serves the whole assertion round trip: it signs, encrypts, decrypts and is
        /// the certificate in play during verification, so it must be loaded with its private key.
        /// </summary>
        private X509Certificate2 _assertionX509Certificate;
        /// <summary>
        /// Set by LoadDecryptCertificate from the keystore and password boxes; DecryptAssertion
        /// takes its private key.
        /// </summary>
        private X509Certificate2 _decryptX509Certificate;
        private string _decryptDataDir;

        /// <summary>
        /// Readonly, so it can only be set in the constructor, which does so when
        /// InitializeComponent throws a licensing exception; OnLoad reads it.
        /// </summary>
        private readonly bool _exception;

        /// <summary>
        /// Lazily built by WorkingDir and always ends with a backslash once set.
        /// </summary>
        private string _workingDir;

        /// <summary>
        /// Component container that Dispose releases when it is non-null.
        /// </summary>
        private IContainer components;

        private Label lblKeystore;
        private TextBox txtDecryptKeystore;
        private Button btnDecryptBrowseKeystore;
        private Button btnDecryptBrowseSamlAssertion;
        private TextBox txtDecryptFile;
        private Label lblSamlAssertion;
        private TextBox txtDecryptPassword;
        private Label lblPassword;
        private Button btnDecrypt;
        private Label label2;
        private RichTextBox txtOutput;
        /// <summary>
        /// Public certificate loaded by LoadEncryptCertificate; it is only replaced when the
        /// certificate box is non-blank, so a blank box leaves the previous value in place.
        /// </summary>
        private X509Certificate2 _encryptX509Certificate;
        private Label lblAlgorithm;
        private Button btnOutput;
        private TextBox txtDecryptFileOut;
        private Label lblOutput;
        private ComboBox cbxDecryptType;
        private TabControl tabControl;
        private TabPage tabPageDecrypt;
        private TabPage tabPageAssertion;
        private TabPage tabPageEncrypting;
        private TabPage tabPageMetadata;
        private TabPage tabPageSign;
        private TabPage tabPageVerify;
        private Label label1;
        private Label label3;
        private Button btnTestAssertion;
        private ComboBox cbxEncryptType;
        private Button btnEncryptOutput;
        private TextBox txtEncryptOutput;
        private Label label4;
        private Label label5;
        private Label label6;
        private Button btnEncrypt;
        private Button btnEncryptXmlFileBrowse;
        private TextBox txtEncryptXmlFile;
        private Label label7;
        private Button btnEncryptCertBrowse;
        private TextBox txtEncryptCert;
        private Label label8;
        private Label label9;
        private Button btnMetadataRead;
        private Button btnMetadataBrowseFile;
        private TextBox txtMetadataFile;
        private Label lblFile;
        private Button btnSignBrowseOutput;
        private TextBox txtSignOutput;
        private Label label10;
        private Label label11;
        private Button btnSign;
        private TextBox txtSignPassword;
        private Label label12;
        private Button btnSignBrowseFile;
        private TextBox txtSignFile;
        private Label label13;
        private Button btnSignFileBrowse;
        private TextBox txtSignCert;
        private Label label14;
        private Label label15;
        private Button btnVerify;
        private Button txtVerifyBrowseFile;
        private TextBox txtVerifyFile;
        private Label label16;
        private Button btnVerifyBrowseCert;
        private TextBox txtVerifyCert;
        private Label label17;
        /// <summary>
        /// Cached data folders for the encrypt, metadata, sign and verify tabs, each resolved once
        /// by its matching DataDir property.
        /// </summary>
        private string _encryptDataDir;
        private string _metadataDataDir;
        /// <summary>
        /// Loaded with the typed password by LoadSignKeyAndCertificate; its private key signs
        /// whatever root element btnSign_Click dispatches.
        /// </summary>
        private X509Certificate2 _signX509Certificate;
        private string _signDataDir;
        /// <summary>
        /// Set to null by LoadVerifyCertificate when the certificate box is blank, and in that case
        /// the Validate calls receive null.
        /// </summary>
        private X509Certificate2 _verifyX509Certificate;
        private string _verifyDataDir;
       

        /// <summary>
        /// A licensing exception from InitializeComponent is shown to the user and recorded in
        /// _exception instead of propagating, so construction still completes.
        /// </summary>
        public Saml2Demo()
        {
            try
            {
                InitializeComponent();
            }
            catch (UltimateLicenseException e)
            {
                MessageBox.Show(e.Message, "Error");
                _exception = true;
            }
        }

#region Working Directory
        /// <summary>
        /// Application base directory with a guaranteed trailing backslash, computed once and
        /// cached. The DataDir properties append relative segments to it directly, which depends on
        /// that separator. Example: a base of C:\App\bin becomes C:\App\bin\, while C:\App\bin\ is
        /// kept as is.
        /// </summary>
        public string WorkingDir
        {
            get
            {
                if (_workingDir == null)
                {
                    _workingDir = AppDomain.CurrentDomain.BaseDirectory.EndsWith("\\")
                        ? AppDomain.CurrentDomain.BaseDirectory
                        : AppDomain.CurrentDomain.BaseDirectory + '\\';
                }
                return _workingDir;
            }
        }
        #endregion

        #region Form Override Methods

        /// <summary>
        /// Called when the form has loaded
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // The base call runs first, so Load subscribers run before the license flag check and
            // the config restore.
            base.OnLoad(e);
            if (_exception)
            {
                Close();
            }
            // Each Load...Config call touches only its own tab's controls and data folder, so
            // these five calls are independent of one another.
            LoadDecryptConfig();
            LoadEncryptConfig();
            LoadMetadataConfig();
            LoadSignConfig();
            LoadVerifyConfig();
        }

        /// <summary>
        /// Called when click on the form close button
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // Persists every tab's current inputs before the base handler runs, mirroring the five
            // Load calls in OnLoad.
            SaveDecryptConfig();
            SaveEncryptConfig();
            SaveMetadataConfig();
            SaveSignConfig();
            SaveVerifyConfig();
            base.OnClosed(e);
        }

        #endregion

        #region Protected & Private Methods

        /// <summary>
        /// Standard dispose pattern: managed components are released only when called with
        /// disposing true, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Appends one line in the given color. It moves the caret to the end, then replaces the
        /// empty selection, so earlier text keeps its own colors; finally it scrolls the new line
        /// into view.
        /// </summary>
        private void WriteLine(string str, Color color)
        {
            var line = str + "\r\n";
            txtOutput.SelectionColor = color;
            // Setting SelectionStart to the text length leaves a zero-length selection after the
            // last character, so the assignment below inserts text instead of overwriting it.
            txtOutput.SelectionStart = txtOutput.Text.Length;
            txtOutput.SelectedText = line;
            txtOutput.ScrollToCaret();
        }

        /// <summary>
        /// Parses an XML file for the handlers and logs only its file name, not the full path.
        /// </summary>
        private XmlDocument LoadXmlDocument(string fileName)
        {
            WriteLine("Loading " + Path.GetFileName(fileName), InformationColor);
            // read xml file
            XmlDocument xmlDocument = new XmlDocument();
            // A null resolver stops the document from fetching DTDs or external entities that the
            // file references.
            xmlDocument.XmlResolver = null;
            // Whitespace is kept because XML signatures are computed over exact content;
            // reformatting on load could change digests and make a later signature check fail.
            xmlDocument.PreserveWhitespace = true;
            xmlDocument.Load(fileName);
            return xmlDocument;
        }

        /// <summary>
        /// Writes the whole document to the path, replacing any existing file, and logs the file
        /// name only once Save has returned.
        /// </summary>
        private void SaveXmlDocument(XmlDocument xmlDocument, string fileName)
        {
            // save xml file
            xmlDocument.Save(fileName);
            WriteLine("Saved " + Path.GetFileName(fileName), InformationColor);
        }

        #endregion


        #region Initializing Code

        /// <summary>
        /// Builds all controls and the six tab pages in designer style. The Click wiring here is
        /// the only link between buttons and their handlers, and some buttons carry text-box-like
        /// names (txtVerifyBrowseFile), so check the wiring before renaming a handler. The decrypt
        /// algorithm list starts with an Auto Detect entry that the encrypt list lacks, which
        /// shifts the index mapping used by DecryptAssertion and EncryptAssertion. AcceptButton is
        /// btnDecrypt, so Enter triggers decrypt on any tab.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Saml2Demo));
            this.lblKeystore = new System.Windows.Forms.Label();
            this.txtDecryptKeystore = new System.Windows.Forms.TextBox();
            this.btnDecryptBrowseKeystore = new System.Windows.Forms.Button();
            this.btnDecryptBrowseSamlAssertion = new System.Windows.Forms.Button();
            this.txtDecryptFile = new System.Windows.Forms.TextBox();
            this.lblSamlAssertion = new System.Windows.Forms.Label();
            this.txtDecryptPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.btnDecrypt = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtOutput = new System.Windows.Forms.RichTextBox();
            this.lblAlgorithm = new System.Windows.Forms.Label();
            this.btnOutput = new System.Windows.Forms.Button();
            this.txtDecryptFileOut = new System.Windows.Forms.TextBox();
            this.lblOutput = new System.Windows.Forms.Label();
            this.cbxDecryptType = new System.Windows.Forms.ComboBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageVerify = new System.Windows.Forms.TabPage();
            this.label15 = new System.Windows.Forms.Label();
            this.btnVerify = new System.Windows.Forms.Button();
            this.txtVerifyBrowseFile = new System.Windows.Forms.Button();
            this.txtVerifyFile = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.btnVerifyBrowseCert = new System.Windows.Forms.Button();
            this.txtVerifyCert = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.tabPageAssertion = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnTestAssertion = new System.Windows.Forms.Button();
            this.tabPageEncrypting = new System.Windows.Forms.TabPage();
            this.cbxEncryptType = new System.Windows.Forms.ComboBox();
            this.btnEncryptOutput = new System.Windows.Forms.Button();
            this.txtEncryptOutput = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnEncrypt = new System.Windows.Forms.Button();
            this.btnEncryptXmlFileBrowse = new System.Windows.Forms.Button();
            this.txtEncryptXmlFile = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.btnEncryptCertBrowse = new System.Windows.Forms.Button();
            this.txtEncryptCert = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tabPageDecrypt = new System.Windows.Forms.TabPage();
            this.tabPageMetadata = new System.Windows.Forms.TabPage();
            this.label9 = new System.Windows.Forms.Label();
            this.btnMetadataRead = new System.Windows.Forms.Button();
            this.btnMetadataBrowseFile = new System.Windows.Forms.Button();
            this.txtMetadataFile = new System.Windows.Forms.TextBox();
            this.lblFile = new System.Windows.Forms.Label();
            this.tabPageSign = new System.Windows.Forms.TabPage();
            this.btnSignBrowseOutput = new System.Windows.Forms.Button();
            this.txtSignOutput = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.btnSign = new System.Windows.Forms.Button();
            this.txtSignPassword = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.btnSignBrowseFile = new System.Windows.Forms.Button();
            this.txtSignFile = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.btnSignFileBrowse = new System.Windows.Forms.Button();
            this.txtSignCert = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.tabPageVerify.SuspendLayout();
            this.tabPageAssertion.SuspendLayout();
            this.tabPageEncrypting.SuspendLayout();
            this.tabPageDecrypt.SuspendLayout();
            this.tabPageMetadata.SuspendLayout();
            this.tabPageSign.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblKeystore
            // 
            this.lblKeystore.AutoSize = true;
            this.lblKeystore.Location = new System.Drawing.Point(12, 32);
            this.lblKeystore.Name = "lblKeystore";
            this.lblKeystore.Size = new System.Drawing.Size(70, 13);
            this.lblKeystore.TabIndex = 0;
            this.lblKeystore.Text = "Keystore File:";
            // 
            // txtDecryptKeystore
            // 
            this.txtDecryptKeystore.Location = new System.Drawing.Point(104, 29);
            this.txtDecryptKeystore.Name = "txtDecryptKeystore";
            this.txtDecryptKeystore.Size = new System.Drawing.Size(248, 20);
            this.txtDecryptKeystore.TabIndex = 1;
            // 
            // btnDecryptBrowseKeystore
            // 
            this.btnDecryptBrowseKeystore.Location = new System.Drawing.Point(359, 28);
            this.btnDecryptBrowseKeystore.Name = "btnDecryptBrowseKeystore";
            this.btnDecryptBrowseKeystore.Size = new System.Drawing.Size(29, 21);
            this.btnDecryptBrowseKeystore.TabIndex = 2;
            this.btnDecryptBrowseKeystore.Text = "...";
            this.btnDecryptBrowseKeystore.Click += new System.EventHandler(this.btnDecryptBrowseKeystore_Click);
            // 
            // btnDecryptBrowseSamlAssertion
            // 
            this.btnDecryptBrowseSamlAssertion.Location = new System.Drawing.Point(576, 54);
            this.btnDecryptBrowseSamlAssertion.Name = "btnDecryptBrowseSamlAssertion";
            this.btnDecryptBrowseSamlAssertion.Size = new System.Drawing.Size(29, 21);
            this.btnDecryptBrowseSamlAssertion.TabIndex = 5;
            this.btnDecryptBrowseSamlAssertion.Text = "...";
            this.btnDecryptBrowseSamlAssertion.Click += new System.EventHandler(this.btnDecryptBrowseSamlAssertion_Click);
            // 
            // txtDecryptFile
            // 
            this.txtDecryptFile.Location = new System.Drawing.Point(104, 55);
            this.txtDecryptFile.Name = "txtDecryptFile";
            this.txtDecryptFile.Size = new System.Drawing.Size(466, 20);
            this.txtDecryptFile.TabIndex = 4;
            // 
            // lblSamlAssertion
            // 
            this.lblSamlAssertion.AutoSize = true;
            this.lblSamlAssertion.Location = new System.Drawing.Point(12, 53);
            this.lblSamlAssertion.Name = "lblSamlAssertion";
            this.lblSamlAssertion.Size = new System.Drawing.Size(82, 26);
            this.lblSamlAssertion.TabIndex = 3;
            this.lblSamlAssertion.Text = "SAML Assertion\r\nXML file:";
            // 
            // txtDecryptPassword
            // 
            this.txtDecryptPassword.Location = new System.Drawing.Point(460, 29);
            this.txtDecryptPassword.Name = "txtDecryptPassword";
            this.txtDecryptPassword.PasswordChar = '*';
            this.txtDecryptPassword.Size = new System.Drawing.Size(143, 20);
            this.txtDecryptPassword.TabIndex = 3;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(398, 32);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(56, 13);
            this.lblPassword.TabIndex = 6;
            this.lblPassword.Text = "Password:";
            // 
            // btnDecrypt
            // 
            this.btnDecrypt.Location = new System.Drawing.Point(530, 135);
            this.btnDecrypt.Name = "btnDecrypt";
            this.btnDecrypt.Size = new System.Drawing.Size(75, 23);
            this.btnDecrypt.TabIndex = 20;
            this.btnDecrypt.Text = "Decrypt";
            this.btnDecrypt.Click += new System.EventHandler(this.btnDecrypt_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(9, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(397, 17);
            this.label2.TabIndex = 22;
            this.label2.Text = "This sample demonstrates decrypting SAML v2.0 assertions.";
            // 
            // txtOutput
            // 
            this.txtOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOutput.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(141)))), ((int)(((byte)(147)))), ((int)(((byte)(156)))));
            this.txtOutput.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtOutput.Location = new System.Drawing.Point(8, 207);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.Size = new System.Drawing.Size(618, 165);
            this.txtOutput.TabIndex = 9;
            this.txtOutput.Text = "";
            // 
            // lblAlgorithm
            // 
            this.lblAlgorithm.AutoSize = true;
            this.lblAlgorithm.Location = new System.Drawing.Point(12, 83);
            this.lblAlgorithm.Name = "lblAlgorithm";
            this.lblAlgorithm.Size = new System.Drawing.Size(53, 13);
            this.lblAlgorithm.TabIndex = 29;
            this.lblAlgorithm.Text = "Algorithm:";
            // 
            // btnOutput
            // 
            this.btnOutput.Location = new System.Drawing.Point(576, 105);
            this.btnOutput.Name = "btnOutput";
            this.btnOutput.Size = new System.Drawing.Size(29, 21);
            this.btnOutput.TabIndex = 8;
            this.btnOutput.Text = "...";
            this.btnOutput.Click += new System.EventHandler(this.btnDecryptOutput_Click);
            // 
            // txtDecryptFileOut
            // 
            this.txtDecryptFileOut.Location = new System.Drawing.Point(104, 106);
            this.txtDecryptFileOut.Name = "txtDecryptFileOut";
            this.txtDecryptFileOut.Size = new System.Drawing.Size(466, 20);
            this.txtDecryptFileOut.TabIndex = 7;
            // 
            // lblOutput
            // 
            this.lblOutput.AutoSize = true;
            this.lblOutput.Location = new System.Drawing.Point(12, 108);
            this.lblOutput.Name = "lblOutput";
            this.lblOutput.Size = new System.Drawing.Size(83, 13);
            this.lblOutput.TabIndex = 33;
            this.lblOutput.Text = "Output XML file:";
            // 
            // cbxDecryptType
            // 
            this.cbxDecryptType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxDecryptType.FormattingEnabled = true;
            this.cbxDecryptType.Items.AddRange(new object[] {
            "Auto Detect",
            "TripleDesCbc",
            "KwTripleDes",
            "Aes128Cbc",
            "KwAes128",
            "Aes192Cbc",
            "KwAes192",
            "Aes256Cbc",
            "KwAes256"});
            this.cbxDecryptType.Location = new System.Drawing.Point(104, 79);
            this.cbxDecryptType.Name = "cbxDecryptType";
            this.cbxDecryptType.Size = new System.Drawing.Size(143, 21);
            this.cbxDecryptType.TabIndex = 6;
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabPageAssertion);
            this.tabControl.Controls.Add(this.tabPageEncrypting);
            this.tabControl.Controls.Add(this.tabPageDecrypt);
            this.tabControl.Controls.Add(this.tabPageMetadata);
            this.tabControl.Controls.Add(this.tabPageSign);
            this.tabControl.Controls.Add(this.tabPageVerify);
            this.tabControl.Location = new System.Drawing.Point(8, 9);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(618, 192);
            this.tabControl.TabIndex = 34;
            this.tabControl.Text = "tabControl1";
            // 
            // tabPageVerify
            // 
            this.tabPageVerify.Controls.Add(this.label15);
            this.tabPageVerify.Controls.Add(this.btnVerify);
            this.tabPageVerify.Controls.Add(this.txtVerifyBrowseFile);
            this.tabPageVerify.Controls.Add(this.txtVerifyFile);
            this.tabPageVerify.Controls.Add(this.label16);
            this.tabPageVerify.Controls.Add(this.btnVerifyBrowseCert);
            this.tabPageVerify.Controls.Add(this.txtVerifyCert);
            this.tabPageVerify.Controls.Add(this.label17);
            this.tabPageVerify.Location = new System.Drawing.Point(0, 0);
            this.tabPageVerify.Name = "tabPageVerify";
            this.tabPageVerify.Size = new System.Drawing.Size(0, 0);
            this.tabPageVerify.TabIndex = 5;
            this.tabPageVerify.Text = "Verifying SAML";
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(12, 14);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(587, 30);
            this.label15.TabIndex = 30;
            this.label15.Text = "This sample demonstrates verifying SAML assertions, requests and responses using " +
    "XML digital signatures.";
            // 
            // btnVerify
            // 
            this.btnVerify.Location = new System.Drawing.Point(524, 105);
            this.btnVerify.Name = "btnVerify";
            this.btnVerify.Size = new System.Drawing.Size(75, 23);
            this.btnVerify.TabIndex = 29;
            this.btnVerify.Text = "Verify";
            this.btnVerify.Click += new System.EventHandler(this.btnVerify_Click);
            // 
            // txtVerifyBrowseFile
            // 
            this.txtVerifyBrowseFile.Location = new System.Drawing.Point(570, 76);
            this.txtVerifyBrowseFile.Name = "txtVerifyBrowseFile";
            this.txtVerifyBrowseFile.Size = new System.Drawing.Size(29, 21);
            this.txtVerifyBrowseFile.TabIndex = 28;
            this.txtVerifyBrowseFile.Text = "...";
            this.txtVerifyBrowseFile.Click += new System.EventHandler(this.btnVerifyBrowseSamlAssertion_Click);
            // 
            // txtVerifyFile
            // 
            this.txtVerifyFile.Location = new System.Drawing.Point(107, 77);
            this.txtVerifyFile.Name = "txtVerifyFile";
            this.txtVerifyFile.Size = new System.Drawing.Size(457, 20);
            this.txtVerifyFile.TabIndex = 27;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(15, 75);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(82, 26);
            this.label16.TabIndex = 26;
            this.label16.Text = "SAML Assertion\r\nXML file:";
            // 
            // btnVerifyBrowseCert
            // 
            this.btnVerifyBrowseCert.Location = new System.Drawing.Point(570, 51);
            this.btnVerifyBrowseCert.Name = "btnVerifyBrowseCert";
            this.btnVerifyBrowseCert.Size = new System.Drawing.Size(29, 21);
            this.btnVerifyBrowseCert.TabIndex = 25;
            this.btnVerifyBrowseCert.Text = "...";
            this.btnVerifyBrowseCert.Click += new System.EventHandler(this.btnVerifyBrowseKeystore_Click);
            // 
            // txtVerifyCert
            // 
            this.txtVerifyCert.Location = new System.Drawing.Point(107, 52);
            this.txtVerifyCert.Name = "txtVerifyCert";
            this.txtVerifyCert.Size = new System.Drawing.Size(457, 20);
            this.txtVerifyCert.TabIndex = 24;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(15, 55);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(76, 13);
            this.label17.TabIndex = 23;
            this.label17.Text = "Certificate File:";
            // 
            // tabPageAssertion
            // 
            this.tabPageAssertion.Controls.Add(this.label1);
            this.tabPageAssertion.Controls.Add(this.label3);
            this.tabPageAssertion.Controls.Add(this.btnTestAssertion);
            this.tabPageAssertion.Location = new System.Drawing.Point(1, 1);
            this.tabPageAssertion.Name = "tabPageAssertion";
            this.tabPageAssertion.Size = new System.Drawing.Size(616, 171);
            this.tabPageAssertion.TabIndex = 1;
            this.tabPageAssertion.Text = "Assertion";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(287, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(278, 62);
            this.label1.TabIndex = 27;
            this.label1.Text = "   5. Generating an XML signature over a SAML assertion\r\n   6. Verifying an XML " +
    "signature over a SAML assertion.";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(11, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(278, 75);
            this.label3.TabIndex = 26;
            this.label3.Text = resources.GetString("label3.Text");
            // 
            // btnTestAssertion
            // 
            this.btnTestAssertion.Location = new System.Drawing.Point(11, 86);
            this.btnTestAssertion.Name = "btnTestAssertion";
            this.btnTestAssertion.Size = new System.Drawing.Size(119, 23);
            this.btnTestAssertion.TabIndex = 25;
            this.btnTestAssertion.Text = "Test SAML Assertion";
            this.btnTestAssertion.Click += new System.EventHandler(this.btnTestAssertion_Click);
            // 
            // tabPageEncrypting
            // 
            this.tabPageEncrypting.Controls.Add(this.cbxEncryptType);
            this.tabPageEncrypting.Controls.Add(this.btnEncryptOutput);
            this.tabPageEncrypting.Controls.Add(this.txtEncryptOutput);
            this.tabPageEncrypting.Controls.Add(this.label4);
            this.tabPageEncrypting.Controls.Add(this.label5);
            this.tabPageEncrypting.Controls.Add(this.label6);
            this.tabPageEncrypting.Controls.Add(this.btnEncrypt);
            this.tabPageEncrypting.Controls.Add(this.btnEncryptXmlFileBrowse);
            this.tabPageEncrypting.Controls.Add(this.txtEncryptXmlFile);
            this.tabPageEncrypting.Controls.Add(this.label7);
            this.tabPageEncrypting.Controls.Add(this.btnEncryptCertBrowse);
            this.tabPageEncrypting.Controls.Add(this.txtEncryptCert);
            this.tabPageEncrypting.Controls.Add(this.label8);
            this.tabPageEncrypting.Location = new System.Drawing.Point(0, 0);
            this.tabPageEncrypting.Name = "tabPageEncrypting";
            this.tabPageEncrypting.Size = new System.Drawing.Size(0, 0);
            this.tabPageEncrypting.TabIndex = 2;
            this.tabPageEncrypting.Text = "Encrypting SAML";
            // 
            // cbxEncryptType
            // 
            this.cbxEncryptType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxEncryptType.FormattingEnabled = true;
            this.cbxEncryptType.Items.AddRange(new object[] {
            "TripleDesCbc",
            "KwTripleDes",
            "Aes128Cbc",
            "KwAes128",
            "Aes192Cbc",
            "KwAes192",
            "Aes256Cbc",
            "KwAes256"});
            this.cbxEncryptType.Location = new System.Drawing.Point(106, 85);
            this.cbxEncryptType.Name = "cbxEncryptType";
            this.cbxEncryptType.Size = new System.Drawing.Size(143, 21);
            this.cbxEncryptType.TabIndex = 37;
            // 
            // btnEncryptOutput
            // 
            this.btnEncryptOutput.Location = new System.Drawing.Point(578, 109);
            this.btnEncryptOutput.Name = "btnEncryptOutput";
            this.btnEncryptOutput.Size = new System.Drawing.Size(29, 21);
            this.btnEncryptOutput.TabIndex = 39;
            this.btnEncryptOutput.Text = "...";
            this.btnEncryptOutput.Click += new System.EventHandler(this.btnEncryptOutput_Click);
            // 
            // txtEncryptOutput
            // 
            this.txtEncryptOutput.Location = new System.Drawing.Point(106, 110);
            this.txtEncryptOutput.Name = "txtEncryptOutput";
            this.txtEncryptOutput.Size = new System.Drawing.Size(466, 20);
            this.txtEncryptOutput.TabIndex = 38;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(14, 112);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(83, 13);
            this.label4.TabIndex = 43;
            this.label4.Text = "Output XML file:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(14, 87);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(53, 13);
            this.label5.TabIndex = 42;
            this.label5.Text = "Algorithm:";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(11, 14);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(397, 17);
            this.label6.TabIndex = 41;
            this.label6.Text = "This sample demonstrates encrypting SAML v2.0 assertions.";
            // 
            // btnEncrypt
            // 
            this.btnEncrypt.Location = new System.Drawing.Point(532, 136);
            this.btnEncrypt.Name = "btnEncrypt";
            this.btnEncrypt.Size = new System.Drawing.Size(75, 23);
            this.btnEncrypt.TabIndex = 40;
            this.btnEncrypt.Text = "Encrypt";
            this.btnEncrypt.Click += new System.EventHandler(this.btnEncrypt_Click);
            // 
            // btnEncryptXmlFileBrowse
            // 
            this.btnEncryptXmlFileBrowse.Location = new System.Drawing.Point(578, 58);
            this.btnEncryptXmlFileBrowse.Name = "btnEncryptXmlFileBrowse";
            this.btnEncryptXmlFileBrowse.Size = new System.Drawing.Size(29, 21);
            this.btnEncryptXmlFileBrowse.TabIndex = 36;
            this.btnEncryptXmlFileBrowse.Text = "...";
            this.btnEncryptXmlFileBrowse.Click += new System.EventHandler(this.btnEncryptBrowseSamlAssertion_Click);
            // 
            // txtEncryptXmlFile
            // 
            this.txtEncryptXmlFile.Location = new System.Drawing.Point(106, 59);
            this.txtEncryptXmlFile.Name = "txtEncryptXmlFile";
            this.txtEncryptXmlFile.Size = new System.Drawing.Size(466, 20);
            this.txtEncryptXmlFile.TabIndex = 35;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(14, 57);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(82, 26);
            this.label7.TabIndex = 34;
            this.label7.Text = "SAML Assertion\r\nXML file:";
            // 
            // btnEncryptCertBrowse
            // 
            this.btnEncryptCertBrowse.Location = new System.Drawing.Point(578, 34);
            this.btnEncryptCertBrowse.Name = "btnEncryptCertBrowse";
            this.btnEncryptCertBrowse.Size = new System.Drawing.Size(29, 21);
            this.btnEncryptCertBrowse.TabIndex = 2;
            this.btnEncryptCertBrowse.Text = "...";
            this.btnEncryptCertBrowse.Click += new System.EventHandler(this.btnEncryptBrowseKeystore_Click);
            // 
            // txtEncryptCert
            // 
            this.txtEncryptCert.Location = new System.Drawing.Point(106, 35);
            this.txtEncryptCert.Name = "txtEncryptCert";
            this.txtEncryptCert.Size = new System.Drawing.Size(466, 20);
            this.txtEncryptCert.TabIndex = 1;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(14, 38);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(70, 13);
            this.label8.TabIndex = 31;
            this.label8.Text = "Keystore File:";
            // 
            // tabPageDecrypt
            // 
            this.tabPageDecrypt.Controls.Add(this.label2);
            this.tabPageDecrypt.Controls.Add(this.cbxDecryptType);
            this.tabPageDecrypt.Controls.Add(this.lblKeystore);
            this.tabPageDecrypt.Controls.Add(this.btnDecrypt);
            this.tabPageDecrypt.Controls.Add(this.btnOutput);
            this.tabPageDecrypt.Controls.Add(this.txtDecryptKeystore);
            this.tabPageDecrypt.Controls.Add(this.txtDecryptFileOut);
            this.tabPageDecrypt.Controls.Add(this.btnDecryptBrowseKeystore);
            this.tabPageDecrypt.Controls.Add(this.lblOutput);
            this.tabPageDecrypt.Controls.Add(this.lblSamlAssertion);
            this.tabPageDecrypt.Controls.Add(this.lblAlgorithm);
            this.tabPageDecrypt.Controls.Add(this.txtDecryptFile);
            this.tabPageDecrypt.Controls.Add(this.btnDecryptBrowseSamlAssertion);
            this.tabPageDecrypt.Controls.Add(this.lblPassword);
            this.tabPageDecrypt.Controls.Add(this.txtDecryptPassword);
            this.tabPageDecrypt.Location = new System.Drawing.Point(0, 0);
            this.tabPageDecrypt.Name = "tabPageDecrypt";
            this.tabPageDecrypt.Size = new System.Drawing.Size(0, 0);
            this.tabPageDecrypt.TabIndex = 0;
            this.tabPageDecrypt.Text = "Decrypting SAML";
            // 
            // tabPageMetadata
            // 
            this.tabPageMetadata.Controls.Add(this.label9);
            this.tabPageMetadata.Controls.Add(this.btnMetadataRead);
            this.tabPageMetadata.Controls.Add(this.btnMetadataBrowseFile);
            this.tabPageMetadata.Controls.Add(this.txtMetadataFile);
            this.tabPageMetadata.Controls.Add(this.lblFile);
            this.tabPageMetadata.Location = new System.Drawing.Point(0, 0);
            this.tabPageMetadata.Name = "tabPageMetadata";
            this.tabPageMetadata.Size = new System.Drawing.Size(0, 0);
            this.tabPageMetadata.TabIndex = 3;
            this.tabPageMetadata.Text = "SAML Metadata";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(11, 11);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(397, 20);
            this.label9.TabIndex = 27;
            this.label9.Text = "This sample demonstrates reading the SAML v2.0 metadata.";
            // 
            // btnMetadataRead
            // 
            this.btnMetadataRead.Location = new System.Drawing.Point(527, 60);
            this.btnMetadataRead.Name = "btnMetadataRead";
            this.btnMetadataRead.Size = new System.Drawing.Size(75, 23);
            this.btnMetadataRead.TabIndex = 26;
            this.btnMetadataRead.Text = "Read";
            this.btnMetadataRead.Click += new System.EventHandler(this.btnMetadataRead_Click);
            // 
            // btnMetadataBrowseFile
            // 
            this.btnMetadataBrowseFile.Location = new System.Drawing.Point(573, 32);
            this.btnMetadataBrowseFile.Name = "btnMetadataBrowseFile";
            this.btnMetadataBrowseFile.Size = new System.Drawing.Size(29, 21);
            this.btnMetadataBrowseFile.TabIndex = 25;
            this.btnMetadataBrowseFile.Text = "...";
            this.btnMetadataBrowseFile.Click += new System.EventHandler(this.btnMetadataBrowseFile_Click);
            // 
            // txtMetadataFile
            // 
            this.txtMetadataFile.Location = new System.Drawing.Point(104, 33);
            this.txtMetadataFile.Name = "txtMetadataFile";
            this.txtMetadataFile.Size = new System.Drawing.Size(463, 20);
            this.txtMetadataFile.TabIndex = 24;
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(12, 36);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(74, 13);
            this.lblFile.TabIndex = 23;
            this.lblFile.Text = "Metadata File:";
            // 
            // tabPageSign
            // 
            this.tabPageSign.Controls.Add(this.btnSignBrowseOutput);
            this.tabPageSign.Controls.Add(this.txtSignOutput);
            this.tabPageSign.Controls.Add(this.label10);
            this.tabPageSign.Controls.Add(this.label11);
            this.tabPageSign.Controls.Add(this.btnSign);
            this.tabPageSign.Controls.Add(this.txtSignPassword);
            this.tabPageSign.Controls.Add(this.label12);
            this.tabPageSign.Controls.Add(this.btnSignBrowseFile);
            this.tabPageSign.Controls.Add(this.txtSignFile);
            this.tabPageSign.Controls.Add(this.label13);
            this.tabPageSign.Controls.Add(this.btnSignFileBrowse);
            this.tabPageSign.Controls.Add(this.txtSignCert);
            this.tabPageSign.Controls.Add(this.label14);
            this.tabPageSign.Location = new System.Drawing.Point(0, 0);
            this.tabPageSign.Name = "tabPageSign";
            this.tabPageSign.Size = new System.Drawing.Size(0, 0);
            this.tabPageSign.TabIndex = 4;
            this.tabPageSign.Text = "Signing SAML";
            // 
            // btnSignBrowseOutput
            // 
            this.btnSignBrowseOutput.Location = new System.Drawing.Point(575, 104);
            this.btnSignBrowseOutput.Name = "btnSignBrowseOutput";
            this.btnSignBrowseOutput.Size = new System.Drawing.Size(29, 21);
            this.btnSignBrowseOutput.TabIndex = 38;
            this.btnSignBrowseOutput.Text = "...";
            this.btnSignBrowseOutput.Click += new System.EventHandler(this.btnSignOutput_Click);
            // 
            // txtSignOutput
            // 
            this.txtSignOutput.Location = new System.Drawing.Point(108, 104);
            this.txtSignOutput.Name = "txtSignOutput";
            this.txtSignOutput.Size = new System.Drawing.Size(463, 20);
            this.txtSignOutput.TabIndex = 37;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(16, 106);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(83, 13);
            this.label10.TabIndex = 36;
            this.label10.Text = "Output XML file:";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(13, 13);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(591, 30);
            this.label11.TabIndex = 35;
            this.label11.Text = "This sample demonstrates signing SAML assertions, requests and responses using X" +
    "ML digital signatures.";
            // 
            // btnSign
            // 
            this.btnSign.Location = new System.Drawing.Point(529, 131);
            this.btnSign.Name = "btnSign";
            this.btnSign.Size = new System.Drawing.Size(75, 23);
            this.btnSign.TabIndex = 34;
            this.btnSign.Text = "Sign";
            this.btnSign.Click += new System.EventHandler(this.btnSign_Click);
            // 
            // txtSignPassword
            // 
            this.txtSignPassword.Location = new System.Drawing.Point(495, 51);
            this.txtSignPassword.Name = "txtSignPassword";
            this.txtSignPassword.PasswordChar = '*';
            this.txtSignPassword.Size = new System.Drawing.Size(109, 20);
            this.txtSignPassword.TabIndex = 29;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(433, 55);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(56, 13);
            this.label12.TabIndex = 33;
            this.label12.Text = "Password:";
            // 
            // btnSignBrowseFile
            // 
            this.btnSignBrowseFile.Location = new System.Drawing.Point(575, 77);
            this.btnSignBrowseFile.Name = "btnSignBrowseFile";
            this.btnSignBrowseFile.Size = new System.Drawing.Size(29, 21);
            this.btnSignBrowseFile.TabIndex = 32;
            this.btnSignBrowseFile.Text = "...";
            this.btnSignBrowseFile.Click += new System.EventHandler(this.btnSignBrowseSamlAssertion_Click);
            // 
            // txtSignFile
            // 
            this.txtSignFile.Location = new System.Drawing.Point(108, 78);
            this.txtSignFile.Name = "txtSignFile";
            this.txtSignFile.Size = new System.Drawing.Size(463, 20);
            this.txtSignFile.TabIndex = 31;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(16, 81);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(80, 13);
            this.label13.TabIndex = 30;
            this.label13.Text = "SAML XML file:";
            // 
            // btnSignFileBrowse
            // 
            this.btnSignFileBrowse.Location = new System.Drawing.Point(396, 50);
            this.btnSignFileBrowse.Name = "btnSignFileBrowse";
            this.btnSignFileBrowse.Size = new System.Drawing.Size(29, 21);
            this.btnSignFileBrowse.TabIndex = 28;
            this.btnSignFileBrowse.Text = "...";
            this.btnSignFileBrowse.Click += new System.EventHandler(this.btnSignBrowseKeystore_Click);
            // 
            // txtSignCert
            // 
            this.txtSignCert.Location = new System.Drawing.Point(108, 51);
            this.txtSignCert.Name = "txtSignCert";
            this.txtSignCert.Size = new System.Drawing.Size(282, 20);
            this.txtSignCert.TabIndex = 27;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(16, 54);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(70, 13);
            this.label14.TabIndex = 26;
            this.label14.Text = "Keystore File:";
            // 
            // Saml2Demo
            // 
            this.AcceptButton = this.btnDecrypt;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(633, 380);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.txtOutput);
            this.Name = "Saml2Demo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UltimateSaml SAML v2.0 Demo";
            this.tabPageVerify.ResumeLayout(false);
            this.tabPageVerify.PerformLayout();
            this.tabPageAssertion.ResumeLayout(false);
            this.tabPageEncrypting.ResumeLayout(false);
            this.tabPageEncrypting.PerformLayout();
            this.tabPageDecrypt.ResumeLayout(false);
            this.tabPageDecrypt.PerformLayout();
            this.tabPageMetadata.ResumeLayout(false);
            this.tabPageMetadata.PerformLayout();
            this.tabPageSign.ResumeLayout(false);
            this.tabPageSign.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #region Assertion
        /// <summary>
        /// Resolves the assertion tab's data folder once. It prefers Data\Saml2Assertion two levels
        /// above the base directory and otherwise falls back to Data\Saml2Assertion beside the
        /// executable, without checking that the fallback exists. Example: with base
        /// C:\App\bin\Debug\ it checks C:\App\bin\Debug\..\..\Data\Saml2Assertion; if that exists,
        /// the path is kept with its .. segments unresolved.
        /// </summary>
        public string AssertionDataDir
        {
            get
            {
                if (_assertionDataDir == null)
                {
                    _assertionDataDir = WorkingDir;
                    if (!Directory.Exists(_assertionDataDir + @"..\..\Data\Saml2Assertion"))
                    {
                        _assertionDataDir = _assertionDataDir + @"Data\Saml2Assertion";
                    }
                    else
                    {
                        _assertionDataDir = _assertionDataDir + @"..\..\Data\Saml2Assertion";
                    }
                }
                return _assertionDataDir;
    }
}

        /// <summary>
        /// Opens the PFX named by _assertionCertificateFileName with the fixed assertion password.
        /// It throws ArgumentException first when the file is missing, so the message box shows a
        /// readable path instead of a certificate loading error.
        /// </summary>
        private void LoadTestCertificateAndKey()
        {
            if (!File.Exists(_assertionCertificateFileName))
            {
                throw new ArgumentException("The certificate file " + _assertionCertificateFileName + " doesn't exist.");
            }
            _assertionX509Certificate = new X509Certificate2(_assertionCertificateFileName,
                                                             AssertionCertificateFilePassword);
        }

        /// <summary>
        /// Builds an unsigned sample assertion in memory: issuer and subject name IDs using the
        /// entity and email formats, a one-hour Conditions span, one authentication statement, and
        /// two separate attribute statements that each hold one basic-format attribute.
        /// </summary>
        private static Quatezo.Saml2.Assertion CreateAssertion()
        {
            var samlAssertion = new Quatezo.Saml2.Assertion();
            samlAssertion.Issuer = new Issuer("http://idp.domain.org", null, null,
                                              "urn:oasis:names:tc:SAML:2.0:nameid-format:entity", null);
            samlAssertion.Subject = new Subject(new NameId("alex.morgan@mail.example", null, null,
                                                           "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress", null));
            // A one-hour TimeSpan is given to Conditions; ProcessAssertion stops when
            // IsWithinTimePeriod reports the assertion outside its window.
            samlAssertion.Conditions = new Conditions(new TimeSpan(1, 0, 0));
            var authStatement = new AuthnStatement();
            authStatement.AuthnContext = new AuthnContext();
            authStatement.AuthnContext.AuthnContextClassRef =
                new AuthnContextClassRef("urn:oasis:names:tc:SAML:2.0:ac:classes:InternetProtocolPassword");
            // Authentication and attribute statements share the Statements collection;
            // ProcessAssertion reads them back through AuthenticationStatements and
            // AttributeStatements.
            samlAssertion.Statements.Add(authStatement);
            var attributeStatement = new AttributeStatement();
            attributeStatement.Attributes.Add(new Quatezo.Saml2.Attribute("FirstName", "urn:oasis:names:tc:SAML:2.0:attrname-format:basic",
                                                                      null, "Alex"));
            samlAssertion.Statements.Add(attributeStatement);
            attributeStatement = new AttributeStatement();
            attributeStatement.Attributes.Add(new Quatezo.Saml2.Attribute("LastName", "urn:oasis:names:tc:SAML:2.0:attrname-format:basic",
                                                                      null, "Morgan"));
            samlAssertion.Statements.Add(attributeStatement);
            return samlAssertion;
        }

        /// <summary>
        /// Logs an assertion's issuer, subject, authentication contexts and unencrypted attribute
        /// values. An out-of-window Conditions stops processing right after the issuer line, while
        /// a missing issuer, conditions, subject or name ID is simply skipped.
        /// </summary>
        private void ProcessAssertion(Quatezo.Saml2.Assertion samlAssertion)
        {
            if (samlAssertion.Issuer != null)
            {
                WriteLine("Issuer: " + samlAssertion.Issuer.NameIdentifier, InformationColor);
            }
            // Missing Conditions counts as valid; only a present condition set whose time check
            // fails aborts processing.
            if (samlAssertion.Conditions != null && !samlAssertion.Conditions.IsWithinTimePeriod())
            {
                WriteLine("Assertion is no longer valid", ErrorColor);
                return;
            }
            if (samlAssertion.Subject != null && samlAssertion.Subject.NameId != null)
            {
                WriteLine("Subject name ID: " + samlAssertion.Subject.NameId.NameIdentifier,
                          InformationColor);
            }
            foreach (AuthnStatement authnStatement in samlAssertion.AuthenticationStatements)
            {
                if (authnStatement.AuthnContext != null)
                {
                    WriteLine("Authentication context: " + authnStatement.AuthnContext.AuthnContextClassRef.Uri,
                              InformationColor);
                }
            }
            foreach (AttributeStatement attrStatement in samlAssertion.AttributeStatements)
            {
                // Only unencrypted attributes are listed, so encrypted attributes in a statement
                // produce no output here.
                foreach (Quatezo.Saml2.Attribute attr in attrStatement.UnencryptedAttributes)
                {
                    WriteLine("Attribute name: " + attr.Name, InformationColor);
                    foreach (AttributeValue value in attr.Values)
                    {
                        // The value is turned into text by string concatenation, so what is
                        // printed depends on AttributeValue's ToString.
                        WriteLine("Attribute value: " + value, InformationColor);
                    }
                }
            }
        }

        /// <summary>
        /// Produces the demo response XML. It signs the sample assertion, encrypts it under
        /// AES-256-CBC with the same certificate, and puts both the clear signed assertion and the
        /// encrypted one into a signed Success response. Using one certificate for both signing and
        /// encryption lets ProcessResponse decrypt with that certificate's private key.
        /// </summary>
        private XmlElement CreateResponse()
        {
            WriteLine("Creating SAML assertion", InformationColor);
            var samlAssertion = CreateAssertion();
            WriteLine("Signing SAML assertion", InformationColor);
            // Signing comes before encryption, so the assertion recovered by
            // ProcessEncryptedAssertion still carries a signature that can be validated.
            samlAssertion.Sign(_assertionX509Certificate);
            WriteLine(samlAssertion.GetXml().OuterXml, XmlColor);
            WriteLine("Encrypting signed SAML assertion", InformationColor);
            var encryptedAssertion = new EncryptedAssertion(samlAssertion, _assertionX509Certificate,
                                                            new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#aes256-cbc"));
            WriteLine(encryptedAssertion.GetXml().OuterXml, XmlColor);
            WriteLine("Creating SAML response", InformationColor);
            var samlResponse = new Response();
            samlResponse.Issuer = new Issuer("http://idp.example.org");
            samlResponse.Status = new Status("urn:oasis:names:tc:SAML:2.0:status:Success", null);
            // The response holds the assertion twice, once in clear and once encrypted, so that
            // ProcessResponse exercises both of its loops.
            samlResponse.Assertions.Add(samlAssertion);
            samlResponse.Assertions.Add(encryptedAssertion);
            // The response is signed only after both assertions are added; content added after
            // signing would not be covered by the signature.
            samlResponse.Sign(_assertionX509Certificate);
            WriteLine("Signing SAML response", InformationColor);
            var samlResponseElement = samlResponse.GetXml();
            WriteLine(samlResponseElement.OuterXml, XmlColor);
            return samlResponseElement;
        }

        /// <summary>
        /// Decrypts with the assertion certificate's private key, passing null as the method
        /// argument. It then validates the inner signature before showing the contents; a failed
        /// check logs an error and skips the contents.
        /// </summary>
        private void ProcessEncryptedAssertion(EncryptedAssertion encryptedAssertion)
        {
            WriteLine("Decrypting signed SAML assertion", InformationColor);
            // The private key comes from the same PFX that LoadTestCertificateAndKey loaded for
            // signing and encryption.
            var samlAssertion = encryptedAssertion.Decrypt(_assertionX509Certificate.PrivateKey, null);
            WriteLine(samlAssertion.GetXml().OuterXml, XmlColor);
            WriteLine("Verifying signed SAML assertion signature", InformationColor);
            if (!samlAssertion.Validate())
                // can optionally pass in a X509 certificate, otherwise a key in the XML signature is used
            {
                WriteLine("Failed to verify signature", ErrorColor);
                return;
            }
            WriteLine("Signature verified", InformationColor);
            WriteLine("Accessing SAML assertion contents", InformationColor);
            ProcessAssertion(samlAssertion);
        }

        /// <summary>
        /// Validates the response signature, stops on a non-success status, then processes every
        /// clear assertion followed by every encrypted assertion. Each clear assertion is only
        /// logged through ProcessAssertion; its own signature is not checked here.
        /// </summary>
        private void ProcessResponse(XmlElement xmlSamlResponse)
        {
            WriteLine("Verifying signed SAML response signature", InformationColor);
            WriteLine(xmlSamlResponse.OuterXml, XmlColor);
            // Rebuilding a Response from the element, instead of reusing the object built in
            // CreateResponse, makes verification run over the serialised XML.
            var samlResponse = new Response(xmlSamlResponse);
            if (!samlResponse.Validate())
                // can optionally pass in a X509 certificate, otherwise a key in the XML signature is used
            {
                WriteLine("Failed to verify signature", ErrorColor);
                return;
            }
            WriteLine("Signature verified", InformationColor);
            WriteLine("Accessing SAML response contents", InformationColor);
            // Returns before any assertion is read when the status is not success.
            if (!samlResponse.IsSuccess())
            {
                WriteLine("SAML response returned error", ErrorColor);
                return;
            }
            foreach (Quatezo.Saml2.Assertion samlAssertion in samlResponse.GetAssertions())
            {
                ProcessAssertion(samlAssertion);
            }
            foreach (EncryptedAssertion encryptedAssertion in samlResponse.GetEncryptedAssertions())
            {
                ProcessEncryptedAssertion(encryptedAssertion);
            }
        }

        /// <summary>
        /// Runs the whole in-memory round trip: clear the output, load the PFX from the assertion
        /// data folder, build the signed and encrypted response, then parse and verify it. An
        /// exception from any step goes to a message box, and the output written before the failure
        /// stays visible.
        /// </summary>
        private void btnTestAssertion_Click(object sender, EventArgs e)
        {
            try
            {
                txtOutput.Clear();
                // AssertionDataDir has no trailing separator, hence the leading backslash on the
                // file name.
                _assertionCertificateFileName = AssertionDataDir + "\\Pkey.pfx";
                WriteLine("Loading Certificate file", InformationColor);
                LoadTestCertificateAndKey();
                var xmlSamlResponse = CreateResponse();
                ProcessResponse(xmlSamlResponse);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Error");
            }
        }
        #endregion

        #region Decrypt
        /// <summary>
        /// Fills the decrypt tab from saved settings; each Util.GetProperty call gets a default
        /// path under DecryptDataDir or the fixed password.
        /// </summary>
        private void LoadDecryptConfig()
        {
            txtDecryptKeystore.Text = (string)Util.GetProperty("DecryptCert", DecryptDataDir + @"\Pkey.pfx");
            txtDecryptFile.Text = (string)Util.GetProperty("DecryptFile", DecryptDataDir + @"\EncryptedSamlResponse.xml");
            txtDecryptFileOut.Text = (string)Util.GetProperty("DecryptFileOut", DecryptDataDir + @"\DecryptedSamlResponse.xml");
            txtDecryptPassword.Text = (string)Util.GetProperty("DecryptPassword", AssertionCertificateFilePassword);
            // The default index 0 selects Auto Detect; the list holds nine entries, so valid
            // indexes run from 0 to 8.
            cbxDecryptType.SelectedIndex = Util.GetIntProperty("DecryptType", 0);
        }

        /// <summary>
        /// Stores the current decrypt inputs under the same keys that LoadDecryptConfig reads,
        /// including the password text as typed.
        /// </summary>
        private void SaveDecryptConfig()
        {
            Util.SaveProperty("DecryptCert", txtDecryptKeystore.Text);
            Util.SaveProperty("DecryptFile", txtDecryptFile.Text);
            Util.SaveProperty("DecryptFileOut", txtDecryptFileOut.Text);
            Util.SaveProperty("DecryptPassword", txtDecryptPassword.Text);
            Util.SaveProperty("DecryptType", cbxDecryptType.SelectedIndex);
        }

        /// <summary>
        /// Same two-level lookup as AssertionDataDir, using Data\Saml2Decrypt and keeping any ..
        /// segments unresolved.
        /// </summary>
        public string DecryptDataDir
        {
            get
            {
                if (_decryptDataDir == null)
                {
                    _decryptDataDir = WorkingDir;
                    if (!Directory.Exists(_decryptDataDir + @"..\..\Data\Saml2Decrypt"))
                    {
                        _decryptDataDir = _decryptDataDir + @"Data\Saml2Decrypt";
                    }
                    else
                    {
                        _decryptDataDir = _decryptDataDir + @"..\..\Data\Saml2Decrypt";
                    }
                }
                return _decryptDataDir;
            }
        }

        /// <summary>
        /// Loads the keystore, parses the input file, decrypts its root element, then logs the
        /// result and saves it. The whole body sits inside try, so a failure at any step goes to a
        /// message box and nothing is saved.
        /// </summary>
        private void btnDecrypt_Click(object sender, EventArgs e)
        {
            txtOutput.Clear();
            try
            {
                LoadDecryptCertificate();
                var xmlDocument = LoadXmlDocument(txtDecryptFile.Text);
                var xmlDecrypted = DecryptAssertion(xmlDocument.DocumentElement);
                WriteLine(xmlDecrypted.OuterXml, XmlColor);
                // Saves the document that owns the decrypted element, not the loaded input
                // document.
                SaveXmlDocument(xmlDecrypted.OwnerDocument, txtDecryptFileOut.Text);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Like every browse handler below, it starts the dialog at the current text box path and
        /// writes back only on OK, so cancelling keeps the old value.
        /// </summary>
        private void btnDecryptBrowseKeystore_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Keystore File";
            openFileDialog.FileName = txtDecryptKeystore.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtDecryptKeystore.Text = openFileDialog.FileName;
            }
        }

        private void btnDecryptBrowseSamlAssertion_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select SAML XML File";
            openFileDialog.FileName = txtDecryptFile.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtDecryptFile.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Opens the decrypt PFX with the typed password. Unlike the encrypt and verify loaders it
        /// has no blank-path branch, so an empty box fails File.Exists and throws
        /// ArgumentException.
        /// </summary>
        private void LoadDecryptCertificate()
        {
            WriteLine("Loading certificate " + Path.GetFileName(txtDecryptKeystore.Text), InformationColor);
            // open certificate key file
            if (!File.Exists(txtDecryptKeystore.Text))
            {
                throw new ArgumentException("The certificate file " + txtDecryptKeystore.Text +
                                            " doesn't exist.");
            }
            // Path and password come straight from the text boxes; a wrong password makes the
            // X509Certificate2 constructor throw, and btnDecrypt_Click reports it.
            _decryptX509Certificate = new X509Certificate2(txtDecryptKeystore.Text,
                                                           txtDecryptPassword.Text);
        }

        /// <summary>
        /// Builds an EncryptedAssertion from the element and decrypts it with the loaded private
        /// key. The combo index maps to an XML Encryption algorithm URI; index 0 (Auto Detect)
        /// leaves the URI null, so a null method is passed. Example: index 3 is Aes128Cbc in the
        /// list and selects the aes128-cbc URI. Progress goes to Console.Error, not the output box.
        /// </summary>
        private XmlElement DecryptAssertion(XmlElement xmlElement)
        {
            Console.Error.WriteLine("Decrypting SAML assertion");
            var encryptedAssertion = new EncryptedAssertion(xmlElement);
            EncryptionMethod encryptionMethod = null;
            string encryptionMethodUri = null;
            // Each index is one higher than in EncryptAssertion because this list starts with Auto
            // Detect.
            switch (cbxDecryptType.SelectedIndex)
            {
                case 1:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
                    break;
                case 2:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-tripledes";
                    break;
                case 3:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
                    break;
                case 4:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes128";
                    break;
                case 5:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
                    break;
                case 6:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes192";
                    break;
                case 7:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
                    break;
                case 8:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes256";
                    break;
            }
            // Only a non-empty URI becomes an EncryptionMethod; otherwise encryptionMethod stays
            // null.
            if (!String.IsNullOrEmpty(encryptionMethodUri))
            {
                encryptionMethod = new EncryptionMethod(encryptionMethodUri);
            }
            // Depends on LoadDecryptCertificate having just set _decryptX509Certificate, which
            // btnDecrypt_Click does first.
            return encryptedAssertion.DecryptToXmlElement(_decryptX509Certificate.PrivateKey, encryptionMethod);
        }

        private void btnDecryptOutput_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.Title = "Save SAML XML File";
            saveFileDialog.FileName = txtDecryptFileOut.Text;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtDecryptFileOut.Text = saveFileDialog.FileName;
            }
        }
        #endregion

        #region Encrypt
        /// <summary>
        /// Restores the encrypt tab. The default certificate is a .cer file loaded without a
        /// password, and index 0 selects TripleDesCbc because this list has no Auto Detect entry.
        /// </summary>
        private void LoadEncryptConfig()
        {
            txtEncryptCert.Text = (string)Util.GetProperty("EncryptCert", EncryptDataDir + @"\selfcert.cer");
            txtEncryptXmlFile.Text = (string)Util.GetProperty("EncryptFile", EncryptDataDir + @"\SignedSamlResponse.xml");
            txtEncryptOutput.Text = (string)Util.GetProperty("EncryptFileOut", EncryptDataDir + @"\EncryptedSamlResponse.xml");
            cbxEncryptType.SelectedIndex = Util.GetIntProperty("EncryptType", 0);
        }

        private void SaveEncryptConfig()
        {
            Util.SaveProperty("EncryptCert", txtEncryptCert.Text);
            Util.SaveProperty("EncryptFile", txtEncryptXmlFile.Text);
            Util.SaveProperty("EncryptFileOut", txtEncryptOutput.Text);
            Util.SaveProperty("EncryptType", cbxEncryptType.SelectedIndex);
        }

        /// <summary>
        /// Same two-level lookup as AssertionDataDir, using Data\Saml2Encrypt and keeping any ..
        /// segments unresolved.
        /// </summary>
        public string EncryptDataDir
        {
            get
            {
                if (_encryptDataDir == null)
                {
                    _encryptDataDir = WorkingDir;
                    if (!Directory.Exists(_encryptDataDir + @"..\..\Data\Saml2Encrypt"))
                    {
                        _encryptDataDir = _encryptDataDir + @"Data\Saml2Encrypt";
                    }
                    else
                    {
                        _encryptDataDir = _encryptDataDir + @"..\..\Data\Saml2Encrypt";
                    }
                }
                return _encryptDataDir;
            }
        }

        /// <summary>
        /// Same shape as btnDecrypt_Click: load the recipient certificate, parse the input, encrypt
        /// the root element, then log it and save its owner document.
        /// </summary>
        private void btnEncrypt_Click(object sender, EventArgs e)
        {
            txtOutput.Clear();
            try
            {
                LoadEncryptCertificate();
                var xmlDocument = LoadXmlDocument(txtEncryptXmlFile.Text);
                var xmlEncrypted = EncryptAssertion(xmlDocument.DocumentElement);
                WriteLine(xmlEncrypted.OuterXml, XmlColor);
                SaveXmlDocument(xmlEncrypted.OwnerDocument, txtEncryptOutput.Text);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnEncryptBrowseKeystore_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Keystore File";
            openFileDialog.FileName = txtEncryptCert.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtEncryptCert.Text = openFileDialog.FileName;
            }
        }

        private void btnEncryptBrowseSamlAssertion_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select SAML XML File";
            openFileDialog.FileName = txtEncryptXmlFile.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtEncryptXmlFile.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Loads a certificate without a password. A blank or whitespace-only box skips loading
        /// entirely and keeps whatever _encryptX509Certificate already held, which is null on first
        /// use.
        /// </summary>
        private void LoadEncryptCertificate()
        {
            if (txtEncryptCert.Text.Trim().Length != 0)
            {
                WriteLine("Loading certificate " + Path.GetFileName(txtEncryptCert.Text), InformationColor);
                // open certificate key file
                if (!File.Exists(txtEncryptCert.Text))
                {
                    throw new ArgumentException("The certificate file " + txtEncryptCert.Text +
                                                " doesn't exist.");
                }
                // The one-argument constructor reads the certificate file with no password.
                _encryptX509Certificate = new X509Certificate2(txtEncryptCert.Text);
            }
        }

        /// <summary>
        /// Maps the combo index to an algorithm URI in list order and encrypts the whole element
        /// for the loaded certificate. Example: index 6 is Aes256Cbc in the list and selects the
        /// aes256-cbc URI; index 0 selects tripledes-cbc.
        /// </summary>
        private XmlElement EncryptAssertion(XmlElement xmlElement)
        {
            WriteLine("Encrypting SAML assertion", InformationColor);
            string encryptionMethodUri = null;
            switch (cbxEncryptType.SelectedIndex)
            {
                case 0:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
                    break;
                case 1:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-tripledes";
                    break;
                case 2:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
                    break;
                case 3:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes128";
                    break;
                case 4:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
                    break;
                case 5:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes192";
                    break;
                case 6:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
                    break;
                case 7:
                    encryptionMethodUri = "http://www.w3.org/2001/04/xmlenc#kw-aes256";
                    break;
            }
            var encryptedAssertion = new Quatezo.Saml2.EncryptedAssertion(xmlElement, _encryptX509Certificate,
                                                                      new EncryptionMethod(encryptionMethodUri));
            // Returns the EncryptedAssertion's XML element; btnEncrypt_Click saves that element's
            // owner document.
            return encryptedAssertion.GetXml();
        }

        private void btnEncryptOutput_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.Title = "Save SAML XML File";
            saveFileDialog.FileName = txtEncryptOutput.Text;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtEncryptOutput.Text = saveFileDialog.FileName;
            }
        }
        #endregion

        #region Metadata
        /// <summary>
        /// The metadata tab persists only the metadata file path.
        /// </summary>
        private void LoadMetadataConfig()
        {
            txtMetadataFile.Text = (string)Util.GetProperty("MetadataFile", MetadataDataDir + @"\Metadata.xml");
        }

        private void SaveMetadataConfig()
        {
            Util.SaveProperty("MetadataFile", txtMetadataFile.Text);
        }

        /// <summary>
        /// Unlike the decrypt, encrypt and verify folders, the two-levels-up branch here goes
        /// through Path.GetFullPath, so the cached path has its .. segments resolved. Example: with
        /// base C:\App\bin\Debug\ the result is C:\App\Data\Saml2Metadata.
        /// </summary>
        public string MetadataDataDir
        {
            get
            {
                if (_metadataDataDir == null)
                {
                    _metadataDataDir = WorkingDir;
                    if (!Directory.Exists(_metadataDataDir + @"..\..\Data\Saml2Metadata"))
                    {
                        _metadataDataDir = _metadataDataDir + @"Data\Saml2Metadata";
                    }
                    else
                    {
                        _metadataDataDir = Path.GetFullPath(_metadataDataDir + @"..\..\Data\Saml2Metadata");
                    }
                }
                return _metadataDataDir;
            }
        }

        /// <summary>
        /// Parses and echoes a metadata document. Completed is logged even after an error, because
        /// the catch block does not return.
        /// </summary>
        private void btnMetadataRead_Click(object sender, EventArgs e)
        {
            txtOutput.Clear();
            try
            {
                var xmlDocument = LoadXmlDocument(txtMetadataFile.Text);
                ReadSamlMetadata(xmlDocument.DocumentElement);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            WriteLine("Completed", InformationColor);
        }


        private void btnMetadataBrowseFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Metadata File";
            openFileDialog.FileName = txtMetadataFile.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtMetadataFile.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Tries the entities descriptor check first, then the single entity descriptor; any other
        /// root throws, and the handler shows the error. The output is the library's GetXml
        /// serialisation of the parsed object, not the raw file text.
        /// </summary>
        private void ReadSamlMetadata(XmlElement xmlElement)
        {
            if (EntitiesDescriptor.IsValid(xmlElement))
            {
                WriteLine("Reading SAML entities descriptor metadata", InformationColor);
                var metadata = new EntitiesDescriptor(xmlElement);
                WriteLine(metadata.GetXml().OuterXml, XmlColor);
            }
            else if (EntityDescriptor.IsValid(xmlElement))
            {
                WriteLine("Reading SAML entity descriptor metadata", InformationColor);
                var metadata = new EntityDescriptor(xmlElement);
                WriteLine(metadata.GetXml().OuterXml, XmlColor);
            }
            else
            {
                throw new ArgumentException("Expecting entities descriptor or entity descriptor");
            }
        }
        #endregion

        #region Sign
        /// <summary>
        /// Restores the sign tab; the default is a PFX plus password because signing needs the
        /// private key.
        /// </summary>
        private void LoadSignConfig()
        {
            txtSignCert.Text = (string)Util.GetProperty("SignCert", SignDataDir + @"\Pkey.pfx");
            txtSignFile.Text = (string)Util.GetProperty("SignFile", SignDataDir + @"\UnsignedSamlResponse.xml");
            txtSignOutput.Text = (string)Util.GetProperty("SignFileOut", SignDataDir + @"\Out_SignedSamlResponse.xml");
            txtSignPassword.Text = (string)Util.GetProperty("SignPassword", AssertionCertificateFilePassword);
        }

        private void SaveSignConfig()
        {
            Util.SaveProperty("SignCert", txtSignCert.Text);
            Util.SaveProperty("SignFile", txtSignFile.Text);
            Util.SaveProperty("SignFileOut", txtSignOutput.Text);
            Util.SaveProperty("SignPassword", txtSignPassword.Text);
        }


        /// <summary>
        /// The parent-folder branch is resolved with Path.GetFullPath, as in MetadataDataDir.
        /// </summary>
        public string SignDataDir
        {
            get
            {
                if (_signDataDir == null)
                {
                    _signDataDir = WorkingDir;
                    if (!Directory.Exists(_signDataDir + @"..\..\Data\Saml2Sign"))
                    {
                        _signDataDir = _signDataDir + @"Data\Saml2Sign";
                    }
                    else
                    {
                        _signDataDir = Path.GetFullPath(_signDataDir + @"..\..\Data\Saml2Sign");
                    }
                }
                return _signDataDir;
            }
        }

        /// <summary>
        /// Loads the signing key, then dispatches on the root element's namespace: the assertion,
        /// protocol and metadata namespaces each get their own wrapper type, and any other
        /// namespace throws before anything is saved. The signature is exported into the loaded
        /// document, so saving xmlDocument writes the signed result. Completed is logged even after
        /// a failure.
        /// </summary>
        private void btnSign_Click(object sender, EventArgs e)
        {
            txtOutput.Clear();
            try
            {
                LoadSignKeyAndCertificate();
                var xmlDocument = LoadXmlDocument(txtSignFile.Text);
                // Only the namespace URI is compared, not the element's local name, so every root
                // in the protocol namespace goes to SignProtocolMessage.
                switch(xmlDocument.DocumentElement.NamespaceURI)
                {
                    case "urn:oasis:names:tc:SAML:2.0:assertion":
                        SignAssertionMessage(xmlDocument.DocumentElement);
                        break;
                    case "urn:oasis:names:tc:SAML:2.0:protocol":
                        SignProtocolMessage(xmlDocument.DocumentElement);
                        break;
                    case "urn:oasis:names:tc:SAML:2.0:metadata":
                        SignMetadataMessage(xmlDocument.DocumentElement);
                        break;
                    default:
                        throw new ArgumentException("Unexpected namespace URI " 
                            + xmlDocument.DocumentElement.NamespaceURI);
                }
                SaveXmlDocument(xmlDocument, txtSignOutput.Text);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            WriteLine("Completed", InformationColor);
        }

        private void btnSignBrowseKeystore_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Keystore File";
            openFileDialog.FileName = txtSignCert.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtSignCert.Text = openFileDialog.FileName;
            }
        }

        private void btnSignBrowseSamlAssertion_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select SAML XML File";
            openFileDialog.FileName = txtSignFile.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtSignFile.Text = openFileDialog.FileName;
            }
        }

        private void btnSignOutput_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.Title = "Select Output SAML XML File";
            saveFileDialog.FileName = txtSignOutput.Text;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtSignOutput.Text = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Opens the PFX with the typed password; the missing-file message shows only the file
        /// name, while the other loaders show the full path.
        /// </summary>
        private void LoadSignKeyAndCertificate()
        {
            WriteLine("Loading certificate and key from " + Path.GetFileName(txtSignCert.Text), InformationColor);
            if (!File.Exists(txtSignCert.Text))
            {
                throw new ArgumentException("The certificate file " + Path.GetFileName(txtSignCert.Text) +
                                            " doesn't exist.");
            }
            _signX509Certificate = new X509Certificate2(txtSignCert.Text,
                                                           txtSignPassword.Text);
        }

        /// <summary>
        /// Signs a wrapper built from the element, then ExportSignature writes the signature back
        /// into that same element, which btnSign_Click saves as part of its document.
        /// </summary>
        private void SignAssertionMessage(XmlElement xmlElement)
        {
            // Signing progress goes to Console.Error, so it does not appear in the output box.
            Console.Error.WriteLine("Signing SAML assertion");
            var samlAssertion = new Quatezo.Saml2.Assertion(xmlElement);
            samlAssertion.Sign(_signX509Certificate);
            samlAssertion.ExportSignature(xmlElement);
        }

        /// <summary>
        /// Same sign-then-export sequence, applied to protocol messages such as requests and
        /// responses.
        /// </summary>
        private void SignProtocolMessage(XmlElement xmlElement)
        {
            Console.Error.WriteLine("Signing Protocol message");
            var protocolMessage = new ProtocolMessage(xmlElement);
            protocolMessage.Sign(_signX509Certificate);
            protocolMessage.ExportSignature(xmlElement);
        }

        /// <summary>
        /// Same sign-then-export sequence, applied to metadata roots.
        /// </summary>
        private void SignMetadataMessage(XmlElement xmlElement)
        {
            Console.Error.WriteLine("Signing SAML metadata");
            var samlMetadata = new MetadataMessage(xmlElement);
            samlMetadata.Sign(_signX509Certificate);
            samlMetadata.ExportSignature(xmlElement);
        }
        #endregion

        #region Verify
        /// <summary>
        /// Restores the verify tab's certificate and input paths; there is no password setting
        /// because the certificate is loaded without one.
        /// </summary>
        private void LoadVerifyConfig()
        {
            txtVerifyCert.Text = (string)Util.GetProperty("VerifyCert", VerifyDataDir + @"\selfcert.cer");
            txtVerifyFile.Text = (string)Util.GetProperty("VerifyFile", VerifyDataDir + @"\SignedSamlResponse.xml");
        }

        private void SaveVerifyConfig()
        {
            Util.SaveProperty("VerifyCert", txtVerifyCert.Text);
            Util.SaveProperty("VerifyFile", txtVerifyFile.Text);
        }

        /// <summary>
        /// Same two-level lookup as AssertionDataDir, keeping any .. segments unresolved.
        /// </summary>
        public string VerifyDataDir
        {
            get
            {
                if (_verifyDataDir == null)
                {
                    _verifyDataDir = WorkingDir;
                    if (!Directory.Exists(_verifyDataDir + @"..\..\Data\Saml2Verify"))
                    {
                        _verifyDataDir = _verifyDataDir + @"Data\Saml2Verify";
                    }
                    else
                    {
                        _verifyDataDir = _verifyDataDir + @"..\..\Data\Saml2Verify";
                    }
                }
                return _verifyDataDir;
            }
        }

        /// <summary>
        /// Same namespace dispatch as btnSign_Click, but it only reports the Validate result and
        /// saves nothing.
        /// </summary>
        private void btnVerify_Click(object sender, EventArgs e)
        {
            txtOutput.Clear();
            try
            {
                LoadVerifyCertificate();
                var xmlDocument = LoadXmlDocument(txtVerifyFile.Text);
                switch (xmlDocument.DocumentElement.NamespaceURI)
                {
                    case "urn:oasis:names:tc:SAML:2.0:assertion":
                        VerifyAssertion(xmlDocument.DocumentElement);
                        break;
                    case "urn:oasis:names:tc:SAML:2.0:protocol":
                        VerifyMessage(xmlDocument.DocumentElement);
                        break;
                    case "urn:oasis:names:tc:SAML:2.0:metadata":
                        VerifyMetadata(xmlDocument.DocumentElement);
                        break;
                    default:
                        throw new ArgumentException("Unexpected namespace URI "
                            + xmlDocument.DocumentElement.NamespaceURI);
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            WriteLine("Completed", InformationColor);
        }

        private void btnVerifyBrowseKeystore_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Keystore File";
            openFileDialog.FileName = txtVerifyCert.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtVerifyCert.Text = openFileDialog.FileName;
            }
        }

        private void btnVerifyBrowseSamlAssertion_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select SAML XML File";
            openFileDialog.FileName = txtVerifyFile.Text;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtVerifyFile.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// A blank box sets the certificate to null, so the following Validate call receives null
        /// instead of a stale certificate from an earlier run.
        /// </summary>
        private void LoadVerifyCertificate()
        {
            if (txtVerifyCert.Text.Trim().Length != 0)
            {
                WriteLine("Loading certificate " + Path.GetFileName(txtVerifyCert.Text), InformationColor);
                // open certificate key file
                if (!File.Exists(txtVerifyCert.Text))
                {
                    throw new ArgumentException("The certificate file " + txtVerifyCert.Text +
                                                " doesn't exist.");
                }
                _verifyX509Certificate = new X509Certificate2(txtVerifyCert.Text);
            }
            else
            {
                _verifyX509Certificate = null;
            }
        }

        /// <summary>
        /// Logs the boolean from Validate, which prints as True or False after string
        /// concatenation.
        /// </summary>
        private void VerifyAssertion(XmlElement xmlElement)
        {
            WriteLine("Verifying SAML assertion message", InformationColor);
            var samlAssertion = new Quatezo.Saml2.Assertion(xmlElement);
            var verified = samlAssertion.Validate(_verifyX509Certificate);
            WriteLine("Verified: " + verified, InformationColor);
        }
         
        /// <summary>
        /// Same check as VerifyAssertion, applied to a protocol message.
        /// </summary>
        private void VerifyMessage(XmlElement xmlElement)
        {
            WriteLine("Verifying SAML protocol message", InformationColor);
            var protocolMessage = new ProtocolMessage(xmlElement);
            var verified = protocolMessage.Validate(_verifyX509Certificate);
            WriteLine("Verified: " + verified, InformationColor);
        }

        /// <summary>
        /// Same check as VerifyAssertion, applied to a metadata root.
        /// </summary>
        private void VerifyMetadata(XmlElement xmlElement)
        {
            WriteLine("Verifying SAML metadata message", InformationColor);
            var samlMetadata = new MetadataMessage(xmlElement);
            var verified = samlMetadata.Validate(_verifyX509Certificate);
            WriteLine("Verified: " + verified, InformationColor);
        }

        #endregion
    }
}
