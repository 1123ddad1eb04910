/*
 * Runs a Windows Forms window that tries out a SAML 1.x library on four tabs: building and reading
 * assertions, building and reading requests and responses, signing a chosen XML file, and
 * verifying a chosen XML file. Each button handler clears the output box and runs its steps inside
 * a try block. Progress text and serialized XML go through WriteLine, and any exception goes to a
 * message box. The sample files are found through data-directory properties that are computed once
 * from WorkingDir. Every signing step needs its certificate field to be loaded before Sign is
 * called. The signing and verifying tabs read their settings through Util when the form loads and
 * write them back when it closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Quatezo.Saml;
using Quatezo.Saml1;
using Attribute=Quatezo.Saml1.Attribute;

using Quatezo.Licensing.Saml;
using WinColor=System.Drawing.Color;

namespace Saml1Demo
{
	/// <summary>
	/// All shared state lives in instance fields. Each certificate field is filled by one Load
	/// method and read later by the sign or verify steps, so the handlers must keep that order.
	/// </summary>
	public class Saml1Demo : Form
	{
		#region Private Attributes
		/// <summary>
		/// Opens the sample PFX files in the assertion and protocol tests, and is also passed to
		/// Util.GetProperty for the signing tab's password box.
		/// </summary>
		private const string CertPassword = "password";
		/// <summary>
		/// Stays null until AssertionDataDir first computes it. Every later call reuses the cached
		/// path.
		/// </summary>
		private string _assertionDataDir;
		/// <summary>
		/// Filled by LoadAssertionTestCertificateAndKey and read by VerifyAssertionSignature, so it
		/// is null until a signing pass has run.
		/// </summary>
		private X509Certificate2 _assertionX509Certificate;
		/// <summary>
		/// Starts as a bare relative name. btnTestProtocolSignature_Click replaces it, and the four
		/// file names below, with full paths under ProtocolDataDir before any of them is read.
		/// </summary>
		private string _protocolCertFileName = "test.pfx";
		private string _protocolDataDir;
		/// <summary>
		/// Loaded by LoadProtocolTestCertificateAndKey and shared by GenerateRequestSignature and
		/// GenerateResponseSignature. Neither of those methods loads it itself.
		/// </summary>
		private X509Certificate2 _protocolX509Certificate;
		private string _protocolUnsignedRequestFileName = "UnsignedRequest.xml";
		private string _protocolSignedRequestFileName = "SignedRequest.xml";
		private string _protocolUnsignedResponseFileName = "UnsignedResponse.xml";
		private string _protocolSignedResponseFileName = "SignedResponse.xml";
		
		private string _signDataDir;
		/// <summary>
		/// Set from the keystore path box and the password box by LoadSignKeyAndCertificate.
		/// SignAssertion, SignRequest and SignResponse all read it.
		/// </summary>
		private X509Certificate2 _signX509Certificate;
		
		private string _verifyDataDir;
		/// <summary>
		/// Loaded from a certificate file without a password by LoadVerifyCertificate. Each of the
		/// three Verify methods passes it to Validate.
		/// </summary>
		private X509Certificate2 _verifyX509Certificate;
		#endregion

		#region Constants
		/// <summary>
		/// Colors passed to WriteLine: white for progress lines, a separate color for serialized
		/// XML, and red for rule failures found while processing.
		/// </summary>
		private readonly WinColor InformationColor = WinColor.White;
		private readonly WinColor XmlColor = WinColor.FromArgb(254, 213, 98);
		private readonly WinColor ErrorColor = WinColor.Red;
		#endregion
		
		/// <summary>
		/// Set only when the constructor catches the licensing exception. OnLoad checks it and asks
		/// the form to close.
		/// </summary>
		private readonly bool _exception;

		#region Controls
		/// <summary>
		/// Designer container for non-visual components. Dispose releases it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnTestAssertion;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnTestSignature;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RichTextBox txtOutput;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPageAssertion;
		private System.Windows.Forms.TabPage tabPageProtocol;
		private System.Windows.Forms.TabPage tabPageSigning;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnTestProtocolSignature;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btnTestProtocol;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Button btnOutput;
		private System.Windows.Forms.TextBox txtSignOutput;
		private System.Windows.Forms.Label lblOutput;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cbxSignType;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button btnSign;
		private System.Windows.Forms.TextBox txtSignPassword;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Button btnBrowseSamlAssertion;
		private System.Windows.Forms.TextBox txtSignFile;
		private System.Windows.Forms.Label lblSamlAssertion;
		private System.Windows.Forms.Button btnBrowseKeystore;
		private System.Windows.Forms.TextBox txtSignKeystore;
		private System.Windows.Forms.Label lblKeystore;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cbxVerifyType;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button btnVerify;
		private System.Windows.Forms.Button btnVerifyCertInputBrowse;
		private System.Windows.Forms.TextBox txtVerifyFile;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Button btnVerifyCertBrowse;
		private System.Windows.Forms.TextBox txtVerifyCert;
		private System.Windows.Forms.Label label10;
		#endregion
		
		#region Construction
		/// <summary>
		/// When building the controls throws the library's license exception, its message is shown
		/// and _exception records the failure, so the form is still constructed and OnLoad can
		/// close it.
		/// </summary>
		public Saml1Demo()
		{
			try
			{
				InitializeComponent();
			}
			catch(UltimateLicenseException exc)
			{
				MessageBox.Show(exc.Message, "Error");
				_exception = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Designer components are released only on an explicit Dispose call (disposing true).
			// The finalizer path passes false and skips them.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Creates every control, sets its position, adds the four tab pages and the output box to
		/// the form, and hooks each Click event to its handler below. Layout is suspended during
		/// setup so it is computed once at the end. The texts of label2 and label4 come from the
		/// form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Saml1Demo));
			this.btnTestAssertion = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.btnTestSignature = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txtOutput = new System.Windows.Forms.RichTextBox();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.label7 = new System.Windows.Forms.Label();
			this.cbxVerifyType = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.btnVerify = new System.Windows.Forms.Button();
			this.btnVerifyCertInputBrowse = new System.Windows.Forms.Button();
			this.txtVerifyFile = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.btnVerifyCertBrowse = new System.Windows.Forms.Button();
			this.txtVerifyCert = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.tabPageAssertion = new System.Windows.Forms.TabPage();
			this.tabPageProtocol = new System.Windows.Forms.TabPage();
			this.label3 = new System.Windows.Forms.Label();
			this.btnTestProtocolSignature = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.btnTestProtocol = new System.Windows.Forms.Button();
			this.tabPageSigning = new System.Windows.Forms.TabPage();
			this.btnOutput = new System.Windows.Forms.Button();
			this.txtSignOutput = new System.Windows.Forms.TextBox();
			this.lblOutput = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.cbxSignType = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.btnSign = new System.Windows.Forms.Button();
			this.txtSignPassword = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.btnBrowseSamlAssertion = new System.Windows.Forms.Button();
			this.txtSignFile = new System.Windows.Forms.TextBox();
			this.lblSamlAssertion = new System.Windows.Forms.Label();
			this.btnBrowseKeystore = new System.Windows.Forms.Button();
			this.txtSignKeystore = new System.Windows.Forms.TextBox();
			this.lblKeystore = new System.Windows.Forms.Label();
			this.tabPage1.SuspendLayout();
			this.tabPageAssertion.SuspendLayout();
			this.tabPageProtocol.SuspendLayout();
			this.tabPageSigning.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnTestAssertion
			// 
			this.btnTestAssertion.Location = new System.Drawing.Point(12, 87);
			this.btnTestAssertion.Name = "btnTestAssertion";
			this.btnTestAssertion.Size = new System.Drawing.Size(119, 23);
			this.btnTestAssertion.TabIndex = 20;
			this.btnTestAssertion.Text = "Test SAML Assertion";
			this.btnTestAssertion.Click += new System.EventHandler(this.btnTestAssertion_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(11, 9);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(278, 75);
			this.label2.TabIndex = 22;
			this.label2.Text = resources.GetString("label2.Text");
			// 
			// btnTestSignature
			// 
			this.btnTestSignature.Location = new System.Drawing.Point(338, 87);
			this.btnTestSignature.Name = "btnTestSignature";
			this.btnTestSignature.Size = new System.Drawing.Size(119, 23);
			this.btnTestSignature.TabIndex = 23;
			this.btnTestSignature.Text = "Test SAML Signature";
			this.btnTestSignature.Click += new System.EventHandler(this.btnTestSignature_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(337, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(278, 62);
			this.label1.TabIndex = 24;
			this.label1.Text = "Press Test SAML Signature to test:\r\n   1. Generating an XML signature over a SAML assertion\r\n   2. Verifying an XML signature over a SAML assertion.";
			// 
			// txtOutput
			// 
			this.txtOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtOutput.BackColor = System.Drawing.Color.FromArgb(141, 147, 156);
			this.txtOutput.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtOutput.Location = new System.Drawing.Point(5, 211);
			this.txtOutput.Name = "txtOutput";
			this.txtOutput.ReadOnly = true;
			this.txtOutput.Size = new System.Drawing.Size(657, 193);
			this.txtOutput.TabIndex = 25;
			this.txtOutput.Text = "";
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Location = new System.Drawing.Point(4, 8);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(658, 197);
			this.tabControl.TabIndex = 27;
			this.tabControl.TabPages.AddRange(new System.Windows.Forms.TabPage[] {
				this.tabPageAssertion,
				this.tabPageProtocol,
				this.tabPageSigning,
				this.tabPage1});
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.label7);
			this.tabPage1.Controls.Add(this.cbxVerifyType);
			this.tabPage1.Controls.Add(this.label8);
			this.tabPage1.Controls.Add(this.btnVerify);
			this.tabPage1.Controls.Add(this.btnVerifyCertInputBrowse);
			this.tabPage1.Controls.Add(this.txtVerifyFile);
			this.tabPage1.Controls.Add(this.label9);
			this.tabPage1.Controls.Add(this.btnVerifyCertBrowse);
			this.tabPage1.Controls.Add(this.txtVerifyCert);
			this.tabPage1.Controls.Add(this.label10);
			this.tabPage1.Location = new System.Drawing.Point(0, 0);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(0, 0);
			this.tabPage1.TabIndex = 3;
			this.tabPage1.Text = "Verifying Signature";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(14, 9);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(630, 30);
			this.label7.TabIndex = 32;
			this.label7.Text = "This sample demonstrates verifying SAML assertions, requests and responses using XML digital signatures.";
			// 
			// cbxVerifyType
			// 
			this.cbxVerifyType.DrawMode = System.Windows.Forms.DrawMode.Normal;
			this.cbxVerifyType.DroppedDown = false;
			this.cbxVerifyType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxVerifyType.FormatInfo = null;
			this.cbxVerifyType.FormatString = "";
			this.cbxVerifyType.FormattingEnabled = true;
			this.cbxVerifyType.Items.AddRange(new object[] {
				"Assertion",
				"Request",
				"Response"});
			this.cbxVerifyType.Location = new System.Drawing.Point(109, 97);
			this.cbxVerifyType.Name = "cbxVerifyType";
			this.cbxVerifyType.Size = new System.Drawing.Size(143, 21);
			this.cbxVerifyType.Sorted = false;
			this.cbxVerifyType.TabIndex = 29;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(17, 102);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(61, 13);
			this.label8.TabIndex = 30;
			this.label8.Text = "Input Type:";
			// 
			// btnVerify
			// 
			this.btnVerify.Location = new System.Drawing.Point(569, 141);
			this.btnVerify.Name = "btnVerify";
			this.btnVerify.Size = new System.Drawing.Size(75, 23);
			this.btnVerify.TabIndex = 31;
			this.btnVerify.Text = "Verify";
			this.btnVerify.Click += new System.EventHandler(this.btnVerify_Click);
			// 
			// btnVerifyCertInputBrowse
			// 
			this.btnVerifyCertInputBrowse.Location = new System.Drawing.Point(616, 72);
			this.btnVerifyCertInputBrowse.Name = "btnVerifyCertInputBrowse";
			this.btnVerifyCertInputBrowse.Size = new System.Drawing.Size(29, 21);
			this.btnVerifyCertInputBrowse.TabIndex = 28;
			this.btnVerifyCertInputBrowse.Text = "...";
			this.btnVerifyCertInputBrowse.Click += new System.EventHandler(this.btnVerifyBrowseSamlAssertion_Click);
			// 
			// txtVerifyFile
			// 
			this.txtVerifyFile.Location = new System.Drawing.Point(109, 72);
			this.txtVerifyFile.Name = "txtVerifyFile";
			this.txtVerifyFile.Size = new System.Drawing.Size(500, 21);
			this.txtVerifyFile.TabIndex = 27;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(17, 70);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(78, 26);
			this.label9.TabIndex = 26;
			this.label9.Text = "SAML Protocol\r\nXML file:";
			// 
			// btnVerifyCertBrowse
			// 
			this.btnVerifyCertBrowse.Location = new System.Drawing.Point(616, 45);
			this.btnVerifyCertBrowse.Name = "btnVerifyCertBrowse";
			this.btnVerifyCertBrowse.Size = new System.Drawing.Size(29, 21);
			this.btnVerifyCertBrowse.TabIndex = 25;
			this.btnVerifyCertBrowse.Text = "...";
			this.btnVerifyCertBrowse.Click += new System.EventHandler(this.btnVerifyBrowseKeystore_Click);
			// 
			// txtVerifyCert
			// 
			this.txtVerifyCert.Location = new System.Drawing.Point(109, 47);
			this.txtVerifyCert.Name = "txtVerifyCert";
			this.txtVerifyCert.Size = new System.Drawing.Size(500, 21);
			this.txtVerifyCert.TabIndex = 24;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(17, 50);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(76, 13);
			this.label10.TabIndex = 23;
			this.label10.Text = "Certificate File:";
			// 
			// tabPageAssertion
			// 
			this.tabPageAssertion.Controls.Add(this.label1);
			this.tabPageAssertion.Controls.Add(this.label2);
			this.tabPageAssertion.Controls.Add(this.btnTestSignature);
			this.tabPageAssertion.Controls.Add(this.btnTestAssertion);
			this.tabPageAssertion.Location = new System.Drawing.Point(1, 1);
			this.tabPageAssertion.Name = "tabPageAssertion";
			this.tabPageAssertion.Size = new System.Drawing.Size(656, 176);
			this.tabPageAssertion.TabIndex = 0;
			this.tabPageAssertion.Text = "Assertion Test";
			// 
			// tabPageProtocol
			// 
			this.tabPageProtocol.Controls.Add(this.label3);
			this.tabPageProtocol.Controls.Add(this.btnTestProtocolSignature);
			this.tabPageProtocol.Controls.Add(this.label4);
			this.tabPageProtocol.Controls.Add(this.btnTestProtocol);
			this.tabPageProtocol.Location = new System.Drawing.Point(0, 0);
			this.tabPageProtocol.Name = "tabPageProtocol";
			this.tabPageProtocol.Size = new System.Drawing.Size(0, 0);
			this.tabPageProtocol.TabIndex = 1;
			this.tabPageProtocol.Text = "Protocol Test";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(308, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(345, 62);
			this.label3.TabIndex = 28;
			this.label3.Text = "Press \"Test SAML Protocol Signature\" to test:\r\n  1. Generating an XML signature over a SAML request and response\r\n  2. Verifying an XML signature over a SAML request and response.";
			// 
			// btnTestProtocolSignature
			// 
			this.btnTestProtocolSignature.Location = new System.Drawing.Point(311, 86);
			this.btnTestProtocolSignature.Name = "btnTestProtocolSignature";
			this.btnTestProtocolSignature.Size = new System.Drawing.Size(162, 23);
			this.btnTestProtocolSignature.TabIndex = 27;
			this.btnTestProtocolSignature.Text = "Test SAML Protocol Signature";
			this.btnTestProtocolSignature.Click += new System.EventHandler(this.btnTestProtocolSignature_Click);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(10, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(310, 75);
			this.label4.TabIndex = 26;
			this.label4.Text = resources.GetString("label4.Text");
			// 
			// btnTestProtocol
			// 
			this.btnTestProtocol.Location = new System.Drawing.Point(13, 86);
			this.btnTestProtocol.Name = "btnTestProtocol";
			this.btnTestProtocol.Size = new System.Drawing.Size(119, 23);
			this.btnTestProtocol.TabIndex = 25;
			this.btnTestProtocol.Text = "Test SAML Protocol";
			this.btnTestProtocol.Click += new System.EventHandler(this.btnTestProtocol_Click);
			// 
			// tabPageSigning
			// 
			this.tabPageSigning.Controls.Add(this.btnOutput);
			this.tabPageSigning.Controls.Add(this.txtSignOutput);
			this.tabPageSigning.Controls.Add(this.lblOutput);
			this.tabPageSigning.Controls.Add(this.label5);
			this.tabPageSigning.Controls.Add(this.cbxSignType);
			this.tabPageSigning.Controls.Add(this.label6);
			this.tabPageSigning.Controls.Add(this.btnSign);
			this.tabPageSigning.Controls.Add(this.txtSignPassword);
			this.tabPageSigning.Controls.Add(this.lblPassword);
			this.tabPageSigning.Controls.Add(this.btnBrowseSamlAssertion);
			this.tabPageSigning.Controls.Add(this.txtSignFile);
			this.tabPageSigning.Controls.Add(this.lblSamlAssertion);
			this.tabPageSigning.Controls.Add(this.btnBrowseKeystore);
			this.tabPageSigning.Controls.Add(this.txtSignKeystore);
			this.tabPageSigning.Controls.Add(this.lblKeystore);
			this.tabPageSigning.Location = new System.Drawing.Point(0, 0);
			this.tabPageSigning.Name = "tabPageSigning";
			this.tabPageSigning.Size = new System.Drawing.Size(0, 0);
			this.tabPageSigning.TabIndex = 2;
			this.tabPageSigning.Text = "Signing SAML Object";
			// 
			// btnOutput
			// 
			this.btnOutput.Location = new System.Drawing.Point(404, 95);
			this.btnOutput.Name = "btnOutput";
			this.btnOutput.Size = new System.Drawing.Size(29, 21);
			this.btnOutput.TabIndex = 40;
			this.btnOutput.Text = "...";
			this.btnOutput.Click += new System.EventHandler(this.btnSignOutput_Click);
			// 
			// txtSignOutput
			// 
			this.txtSignOutput.Location = new System.Drawing.Point(104, 96);
			this.txtSignOutput.Name = "txtSignOutput";
			this.txtSignOutput.Size = new System.Drawing.Size(296, 21);
			this.txtSignOutput.TabIndex = 39;
			// 
			// lblOutput
			// 
			this.lblOutput.Location = new System.Drawing.Point(12, 98);
			this.lblOutput.Name = "lblOutput";
			this.lblOutput.Size = new System.Drawing.Size(83, 13);
			this.lblOutput.TabIndex = 38;
			this.lblOutput.Text = "Output XML file:";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(9, 6);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(634, 30);
			this.label5.TabIndex = 37;
			this.label5.Text = "This sample demonstrates signing SAML assertions, requests and responses using XML digital signatures.";
			// 
			// cbxSignType
			// 
			this.cbxSignType.DrawMode = System.Windows.Forms.DrawMode.Normal;
			this.cbxSignType.DroppedDown = false;
			this.cbxSignType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxSignType.FormatInfo = null;
			this.cbxSignType.FormatString = "";
			this.cbxSignType.FormattingEnabled = true;
			this.cbxSignType.Items.AddRange(new object[] {
				"Assertion",
				"Request",
				"Response"});
			this.cbxSignType.Location = new System.Drawing.Point(502, 69);
			this.cbxSignType.Name = "cbxSignType";
			this.cbxSignType.Size = new System.Drawing.Size(143, 21);
			this.cbxSignType.Sorted = false;
			this.cbxSignType.TabIndex = 34;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(435, 73);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(61, 13);
			this.label6.TabIndex = 35;
			this.label6.Text = "Input Type:";
			// 
			// btnSign
			// 
			this.btnSign.Location = new System.Drawing.Point(570, 141);
			this.btnSign.Name = "btnSign";
			this.btnSign.Size = new System.Drawing.Size(75, 23);
			this.btnSign.TabIndex = 36;
			this.btnSign.Text = "Sign";
			this.btnSign.Click += new System.EventHandler(this.btnSign_Click);
			// 
			// txtSignPassword
			// 
			this.txtSignPassword.Location = new System.Drawing.Point(502, 44);
			this.txtSignPassword.Name = "txtSignPassword";
			this.txtSignPassword.PasswordChar = '*';
			this.txtSignPassword.Size = new System.Drawing.Size(143, 21);
			this.txtSignPassword.TabIndex = 29;
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point(435, 47);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(56, 13);
			this.lblPassword.TabIndex = 33;
			this.lblPassword.Text = "Password:";
			// 
			// btnBrowseSamlAssertion
			// 
			this.btnBrowseSamlAssertion.Location = new System.Drawing.Point(404, 69);
			this.btnBrowseSamlAssertion.Name = "btnBrowseSamlAssertion";
			this.btnBrowseSamlAssertion.Size = new System.Drawing.Size(29, 21);
			this.btnBrowseSamlAssertion.TabIndex = 32;
			this.btnBrowseSamlAssertion.Text = "...";
			this.btnBrowseSamlAssertion.Click += new System.EventHandler(this.btnSignBrowseSamlAssertion_Click);
			// 
			// txtSignFile
			// 
			this.txtSignFile.Location = new System.Drawing.Point(104, 70);
			this.txtSignFile.Name = "txtSignFile";
			this.txtSignFile.Size = new System.Drawing.Size(296, 21);
			this.txtSignFile.TabIndex = 31;
			// 
			// lblSamlAssertion
			// 
			this.lblSamlAssertion.Location = new System.Drawing.Point(12, 68);
			this.lblSamlAssertion.Name = "lblSamlAssertion";
			this.lblSamlAssertion.Size = new System.Drawing.Size(82, 26);
			this.lblSamlAssertion.TabIndex = 30;
			this.lblSamlAssertion.Text = "SAML Assertion\r\nXML file:";
			// 
			// btnBrowseKeystore
			// 
			this.btnBrowseKeystore.Location = new System.Drawing.Point(404, 43);
			this.btnBrowseKeystore.Name = "btnBrowseKeystore";
			this.btnBrowseKeystore.Size = new System.Drawing.Size(29, 21);
			this.btnBrowseKeystore.TabIndex = 28;
			this.btnBrowseKeystore.Text = "...";
			this.btnBrowseKeystore.Click += new System.EventHandler(this.btnSignBrowseKeystore_Click);
			// 
			// txtSignKeystore
			// 
			this.txtSignKeystore.Location = new System.Drawing.Point(104, 44);
			this.txtSignKeystore.Name = "txtSignKeystore";
			this.txtSignKeystore.Size = new System.Drawing.Size(296, 21);
			this.txtSignKeystore.TabIndex = 27;
			// 
			// lblKeystore
			// 
			this.lblKeystore.Location = new System.Drawing.Point(12, 47);
			this.lblKeystore.Name = "lblKeystore";
			this.lblKeystore.Size = new System.Drawing.Size(70, 13);
			this.lblKeystore.TabIndex = 26;
			this.lblKeystore.Text = "Keystore File:";
			// 
			// Saml1Demo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(668, 410);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.txtOutput);
			this.Name = "Saml1Demo";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "UltimateSaml SAML v1.x Demo";
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPageAssertion.ResumeLayout(false);
			this.tabPageAssertion.PerformLayout();
			this.tabPageProtocol.ResumeLayout(false);
			this.tabPageProtocol.PerformLayout();
			this.tabPageSigning.ResumeLayout(false);
			this.tabPageSigning.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		#region Assertion Test
		#region Properties
		/// <summary>
		/// Computed on first use. If WorkingDir plus ..\..\Data\SamlAssertion exists, that path is
		/// kept with its .. segments unresolved; otherwise the result is Data\SamlAssertion
		/// directly under WorkingDir. For a WorkingDir of C:\app\bin\Debug\, the probe resolves to
		/// C:\app\Data\SamlAssertion.
		/// </summary>
		public string AssertionDataDir
		{
			get
			{
				if (_assertionDataDir == null)
				{
					_assertionDataDir = WorkingDir;
					if (!Directory.Exists(_assertionDataDir + "..\\..\\Data\\SamlAssertion"))
					{
						// The current directory is [UltimateSaml directory]\sample\Saml2Demo\bin\Debug\net
						_assertionDataDir += "Data\\SamlAssertion";
					}
					else
					{
						// The current directory is [UltimateSaml directory]\sample\bin\Debug\net
						_assertionDataDir += "..\\..\\Data\\SamlAssertion";
					}
				}
				return _assertionDataDir;
			}
		}
		#endregion
		
		#region SAML Assertion Handlers
		/// <summary>
		/// Builds an assertion with issuer urn:test and a condition window. One subject is shared
		/// by an authentication statement and by an attribute statement holding three single-valued
		/// attributes. ProcessAssertion checks for the same issuer string, so the two must stay in
		/// step.
		/// </summary>
		private static Assertion CreateAssertion()
		{
			// 1. Create SAML Assertion.
			Assertion assertion = new Assertion();
			assertion.Issuer = "urn:test";
			assertion.Conditions = new Conditions(new TimeSpan(1, 0, 0)); // works 1 hour from now

			NameIdentifier nameIdentifier = new NameIdentifier(
				"urn:test",
				"urn:oasis:names:tc:SAML:1.1:nameid-format:X509SubjectName",
				"uid=test,ou=People,dc=test,dc=com");
			SubjectConfirmation subjectConfirmation = new SubjectConfirmation("urn:oasis:names:tc:SAML:1.0:cm:bearer");
			// The same Subject instance is attached to both statements below, so both carry an
			// identical subject when serialized.
			Subject subject = new Subject(nameIdentifier, subjectConfirmation);
			
			AuthenticationStatement authenticationStatement = new AuthenticationStatement("urn:oasis:names:tc:SAML:1.0:am:password");
			authenticationStatement.Subject = subject;
			assertion.Statements.Add(authenticationStatement);
			
			AttributeStatement attributeStatement = new AttributeStatement();
			attributeStatement.Subject = subject;
			attributeStatement.Attributes.Add(new Attribute("email", "urn:test", "alex.morgan@mail.example"));
			attributeStatement.Attributes.Add(new Attribute("FirstName", "urn:test", "Alex"));
			attributeStatement.Attributes.Add(new Attribute("LastName", "urn:test", "Morgan"));
			assertion.Statements.Add(attributeStatement);

			return assertion;
		}

		/// <summary>
		/// Returns the element from GetXml unchanged. The indented StringWriter copy is only for
		/// display, so this formatting never touches the element that is parsed or signed later.
		/// </summary>
		private XmlElement ToXml(Assertion assertion)
		{
			// 2. Convert SAML Assertion to XML.
			XmlElement xmlElement = assertion.GetXml();
			
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.Formatting = Formatting.Indented;
			xmlElement.WriteTo(xmlTextWriter);
			WriteLine(stringWriter.ToString(), XmlColor);
			return xmlElement;
		}
		
		/// <summary>
		/// Stops at the first failed check: first a wrong issuer, then a condition window for which
		/// IsWithin returns false. A null Conditions skips the time check. Otherwise it prints the
		/// name identifier of each authentication statement and the first value of each attribute
		/// that has one. Other statement types print nothing.
		/// </summary>
		private void ProcessAssertion(Assertion assertion)
		{
			// 4. Process SAML Assertion.
			if (assertion.Issuer != "urn:test")
			{
				WriteLine("Bad issuer.", ErrorColor);
				return;
			}
			if ((assertion.Conditions != null) && (!assertion.Conditions.IsWithin()))
			{
				WriteLine("Assertion is no longer valid.", ErrorColor);
				return;
			}

			foreach (Statement statement in assertion.Statements)
			{
				// Each statement is tried as AuthenticationStatement first and as
				// AttributeStatement only if that cast gives null.
				AuthenticationStatement authenticationStatement = statement as AuthenticationStatement;
				if (authenticationStatement != null)
				{
					if (authenticationStatement.Subject.NameIdentifier != null)
						WriteLine("Name identifier: " + authenticationStatement.Subject.NameIdentifier.Value, InformationColor);
				}
				else
				{
					AttributeStatement attributeStatement = statement as AttributeStatement;
					if (attributeStatement != null)
					{
						foreach (Attribute attribute in attributeStatement.Attributes)
						{
							// Only index 0 is printed, so an attribute with several values shows
							// just its first, and one with none is skipped.
							if (attribute.AttributeValues.Count > 0)
								WriteLine("Attribute: " + attribute.Name.ToString() + "=" + attribute.AttributeValues[0].ToString(), InformationColor);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the path from AssertionDataDir and throws ArgumentException when Pkey.pfx is
		/// missing. The handler's catch then shows that message in ShowError.
		/// </summary>
		private void LoadAssertionTestCertificateAndKey()
		{
			string _assertionCertFileName = AssertionDataDir + "\\Pkey.pfx";
			if (!File.Exists(_assertionCertFileName))
			{
				throw new ArgumentException("The certificate file Pkey.pfx doesn't exist.");
			}
			
			_assertionX509Certificate = new X509Certificate2(_assertionCertFileName, CertPassword);
		}
		
		/// <summary>
		/// Loads the key, wraps the element in an Assertion, signs it, and writes the signature
		/// back into the same element, so the element's owner document now holds the signed form.
		/// It prints the whole owner document, whereas the protocol signers print only their
		/// element. btnTestSignature_Click saves the file after this returns.
		/// </summary>
		private Assertion GenerateAssertionSignature(XmlElement xmlElement)
		{
			// Generate an XML digital signature over a SAML assertion.
			LoadAssertionTestCertificateAndKey();
			
			// Create a SAML assertion from the XML.
			Assertion assertion = new Assertion(xmlElement);
			assertion.Sign(_assertionX509Certificate);
			
			// [IMPORTANT] This step add a signature to the XML element representing
			// the SAML assertion. The element must be present (exported) in the XML
			// document so that the XML signature would be appended to the element.
			assertion.ExportSignature(xmlElement);
			
			// Serialize the XML document.
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.Formatting = Formatting.Indented;
			xmlElement.OwnerDocument.WriteTo(xmlTextWriter);
			WriteLine(stringWriter.ToString(), XmlColor);
			WriteLine("Saving to SignedAssertion.xml", InformationColor);
			return assertion;
		}
		
		/// <summary>
		/// Validates three ways, printing each result: with no argument, with the certificate, and
		/// with its public key. Only the last result is returned. It reads
		/// _assertionX509Certificate, so it must run after GenerateAssertionSignature has loaded
		/// it, as btnTestSignature_Click does.
		/// </summary>
		private bool VerifyAssertionSignature(Assertion assertion)
		{
			// Verify an XML digital signature over a SAML assertion.
			bool res = assertion.Validate();
			WriteLine("SAML assertion signature verified: " + res, InformationColor);
			res = assertion.Validate(_assertionX509Certificate);
			WriteLine("SAML assertion signature verified: " + res, InformationColor);
			res = assertion.Validate(_assertionX509Certificate.PublicKey.Key);
			WriteLine("SAML assertion signature verified: " + res, InformationColor);
			return res;
		}
		
		/// <summary>
		/// Round trip with no file access: build an object, turn it into XML, parse the XML back,
		/// then check it.
		/// </summary>
		private void btnTestAssertion_Click(object sender, EventArgs e)
		{
			try
			{
				// Clear the output window.
				txtOutput.Clear();

				// Create a SAML assertion to test the ToXml.
				WriteLine("Creating SAML assertion.", InformationColor);
				Assertion assertion = CreateAssertion();

				// Convert a SAML assertion to XML.
				WriteLine("Converting SAML assertion to XML.", InformationColor);
				XmlElement xmlElement = ToXml(assertion);

				// Create a SAML assertion from the XML.
				WriteLine("Creating SAML assertion from XML.", InformationColor);
				// Reassigning drops the built object, so ProcessAssertion only sees what survived
				// serialization and parsing.
				assertion = new Assertion(xmlElement);

				// Process a SAML assertion.
				WriteLine("Processing SAML assertion.", InformationColor);
				ProcessAssertion(assertion);

			}
			catch (Exception exc)
			{
				ShowError(exc);
			}
		}

		/// <summary>
		/// Reads UnsignedAssertion.xml, signs it in memory and saves it as SignedAssertion.xml. It
		/// then reloads that file, so verification runs on the saved text rather than on the tree
		/// that was signed.
		/// </summary>
		private void btnTestSignature_Click(object sender, EventArgs e)
		{
			try
			{
				// Clear the output window.
				txtOutput.Clear();

				// Sign the UnsignedAssertion.xml file
				WriteLine("Loading UnsignedAssertion.xml", InformationColor);
				XmlDocument xmlDocument = LoadXmlDocument(AssertionDataDir + "\\UnsignedAssertion.xml");

				WriteLine("Signing UnsignedAssertion.xml", InformationColor);
				GenerateAssertionSignature(xmlDocument.DocumentElement);
				// The signature reaches the file only through this Save of the document changed by
				// ExportSignature. The Assertion returned by the signing call is not kept.
				xmlDocument.Save(AssertionDataDir + "\\SignedAssertion.xml");

				// Verify the SignedAssertion.xml file.
				xmlDocument = LoadXmlDocument(AssertionDataDir + "\\SignedAssertion.xml");
				Assertion assertion = new Assertion(xmlDocument.DocumentElement);
				WriteLine("Verifying SignedAssertion.xml", InformationColor);
				VerifyAssertionSignature(assertion);
				
				WriteLine("Completed", InformationColor);
			}
			catch (Exception exc)
			{
				ShowError(exc);
			}
		}
		#endregion
		
		#endregion
		#region Protocol Test
		#region Properties
		/// <summary>
		/// Same rule as AssertionDataDir with the folder Data\SamlProtocol. It is computed once and
		/// cached in _protocolDataDir.
		/// </summary>
		public string ProtocolDataDir
		{
			get
			{
				if (_protocolDataDir == null)
				{
					_protocolDataDir = WorkingDir;
					if (!Directory.Exists(_protocolDataDir + "..\\..\\Data\\SamlProtocol"))
					{
						// The current directory is [UltimateSaml directory]\sample\Saml2Demo\bin\Debug\net
						_protocolDataDir += "Data\\SamlProtocol";
					}
					else
					{
						// The current directory is [UltimateSaml directory]\sample\bin\Debug\net
						_protocolDataDir += "..\\..\\Data\\SamlProtocol";
					}
				}
				return _protocolDataDir;
			}
		}
		#endregion

		#region SAML Protocol Handlers
		/// <summary>
		/// The request carries a single query: an assertion artifact built from a source ID made
		/// from the string test and a handle from GetHandle. The artifact's string form is what
		/// ProcessRequest later prints.
		/// </summary>
		private static Request CreateRequest()
		{
			// 1. Create a SAML request.
			Request request = new Request();
			Quatezo.Saml1.Binding.Saml1ArtifactType0001 artifact = new Quatezo.Saml1.Binding.Saml1ArtifactType0001(
				Quatezo.Saml.Binding.SamlArtifact.GetSourceId("test"),
				Quatezo.Saml.Binding.SamlArtifact.GetHandle()
				);
			request.Queries.Add(new AssertionArtifact(artifact.ToString()));
			return request;
		}

		/// <summary>
		/// Queries are typed as object and matched against five query types in turn. A query of any
		/// other type produces no output.
		/// </summary>
		private void ProcessRequest(Request request)
		{
			WriteLine("Request identifier: " + request.Id, InformationColor);

			// Section 3.3.2
			foreach (object query in request.Queries)
			{
				if (query is AuthenticationQuery)
				{
					AuthenticationQuery authenticationQuery = (AuthenticationQuery) query;
					WriteLine("Authentication Method: " + authenticationQuery.AuthenticationMethod, InformationColor);
				}
				else if (query is AttributeQuery)
				{
					AttributeQuery attributeQuery = (AttributeQuery) query;
					WriteLine("Attribute Query's Subject: " + attributeQuery.Subject.ToString(), InformationColor);
				}
				else if (query is AuthorizationDecisionQuery)
				{
					AuthorizationDecisionQuery authorizationDecisionQuery = (AuthorizationDecisionQuery) query;
					WriteLine("Authorization Decision Query: " + authorizationDecisionQuery.Subject.ToString(), InformationColor);
				}
				else if (query is AssertionIdReference)
				{
					AssertionIdReference assertionIdReference = (AssertionIdReference) query;
					WriteLine("Assertion ID Reference: " + assertionIdReference.Reference, InformationColor);
				}
				else if (query is AssertionArtifact)
				{
					AssertionArtifact assertionArtifact = (AssertionArtifact) query;
					WriteLine("Assertion artifact: " + assertionArtifact.Artifact, InformationColor);
				}
			}
		}
		
		/// <summary>
		/// Takes a SignableSamlObject because it reads only the Id. InResponseTo links the response
		/// to that Id. The Success status lets ProcessResponse go on to its issuer check, and the
		/// single assertion uses issuer urn:test, the value that check expects.
		/// </summary>
		private static Response InitializeSamlResponse(SignableSamlObject request)
		{
			Response response = new Response();
			response.InResponseTo = request.Id;
			response.Status = new Status("Success");

			Assertion assertion = new Assertion();
			assertion.Issuer = "urn:test";
			
			// Now add the authentication statement.
			AuthenticationStatement authenticationStatement = new AuthenticationStatement("urn:oasis:names:tc:SAML:1.0:am:password");
			NameIdentifier nameIdentifier = new NameIdentifier(
				"urn:test",
				"urn:oasis:names:tc:SAML:1.1:nameid-format:X509SubjectName",
				"uid=test,ou=People,dc=test,dc=com");

			SubjectConfirmation subjectConfirmation = new SubjectConfirmation("urn:oasis:names:tc:SAML:1.0:cm:bearer");
			Subject subject = new Subject(nameIdentifier, subjectConfirmation);
			authenticationStatement.Subject = subject;

			assertion.Statements.Add(authenticationStatement);
			response.Assertions.Add(assertion);
			
			return response;
		}
		
		/// <summary>
		/// Request and Response arguments both bind to this overload, while an Assertion argument
		/// picks the more specific overload above. The display copy is formatted separately, as in
		/// that overload.
		/// </summary>
		private XmlElement ToXml(SignableSamlObject response)
		{
			// 2. Convert SAML object to XML.
			XmlElement xmlElement = response.GetXml();
			
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.Formatting = Formatting.Indented;
			xmlElement.WriteTo(xmlTextWriter);
			WriteLine(stringWriter.ToString(), XmlColor);
			return xmlElement;
		}

		/// <summary>
		/// A status that is not success returns without any message. Otherwise each assertion's
		/// issuer is compared, and the first mismatch prints an error and ends the method.
		/// </summary>
		private void ProcessResponse(Response response)
		{
			WriteLine("Response identifier: " + response.Id, InformationColor);
			WriteLine("In response to: " + response.InResponseTo, InformationColor);
			if (!response.Status.IsSuccess())
			{
				return;
			}
			
			// Section 4.1.4.2
			foreach (Assertion assertion in response.Assertions)
			{
				if (assertion.Issuer != "urn:test")
				{
					WriteLine("Bad issuer.", ErrorColor);
					return;
				}
			}
		}

		/// <summary>
		/// Expects _protocolCertFileName to already hold the full path set by
		/// btnTestProtocolSignature_Click. The existence check gives a readable message before the
		/// certificate is opened.
		/// </summary>
		private void LoadProtocolTestCertificateAndKey()
		{
			if (!File.Exists(_protocolCertFileName))
			{
				throw new ArgumentException("The certificate file " + _protocolCertFileName + " doesn't exist.");
			}
			
			_protocolX509Certificate = new X509Certificate2(_protocolCertFileName, CertPassword);
		}
		
		/// <summary>
		/// Uses _protocolX509Certificate without loading it, so LoadProtocolTestCertificateAndKey
		/// must run first. It prints only the request element; the caller saves the owner document.
		/// </summary>
		private Request GenerateRequestSignature(XmlElement xmlElement)
		{
			// Generate an XML digital signature over a SAML request.
			// Create a SAML request from the XML.
			Request request = new Request(xmlElement);
			request.Sign(_protocolX509Certificate);
			
			// [IMPORTANT] This step add a signature to the XML element representing
			// the SAML request. The element must be present (exported) in the XML
			// document so that the XML signature would be appended to the element.
			request.ExportSignature(xmlElement);
			
			// Serialize the XML document.
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.Formatting = Formatting.Indented;
			
			xmlElement.WriteTo(xmlTextWriter);
			WriteLine(stringWriter.ToString(), XmlColor);
			return request;
		}

		/// <summary>
		/// Parses a fresh Request from the element and validates it with no key argument, printing
		/// and returning the result.
		/// </summary>
		private bool VerifyRequestSignature(XmlElement xmlElement)
		{
			// Verify an XML digital signature over a SAML request.
			Request request = new Request(xmlElement);
			bool res = request.Validate();
			WriteLine("SAML request signature verified: " + res, InformationColor);
			return res;
		}
		
		/// <summary>
		/// Same pattern as GenerateRequestSignature: it relies on the already loaded protocol
		/// certificate and changes only the DOM.
		/// </summary>
		private Response GenerateResponseSignature(XmlElement xmlElement)
		{
			// Generate an XML digital signature over a SAML response.
			// Create a SAML response from the XML.
			Response response = new Response(xmlElement);
			response.Sign(_protocolX509Certificate);
			// [IMPORTANT] This step add a signature to the XML element representing
			// the SAML response. The element must be present (exported) in the XML
			// document so that the XML signature would be appended to the element.
			response.ExportSignature(xmlElement);
			
			// Serialize the XML document.
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.Formatting = Formatting.Indented;
			xmlElement.WriteTo(xmlTextWriter);
			WriteLine(stringWriter.ToString(), XmlColor);
			return response;
		}
		
		/// <summary>
		/// Parses a fresh Response from the element and validates it with no key argument. The
		/// caller passes the element it has just saved.
		/// </summary>
		private bool VerifyResponseSignature(XmlElement xmlElement)
		{
			Response response = new Response(xmlElement);
			bool res = response.Validate();
			WriteLine("SAML response signature verified: " + res, InformationColor);
			return res;
		}

		/// <summary>
		/// Runs the request round trip and then the response round trip. The request parsed back
		/// from XML is the one given to InitializeSamlResponse, so InResponseTo carries the Id as
		/// it came through serialization.
		/// </summary>
		private void btnTestProtocol_Click(object sender, EventArgs e)
		{
			try
			{
				// Clear the output window.
				txtOutput.Clear();

				// Create a SAML request to test XML serialization.
				WriteLine("Creating SAML request.", InformationColor);
				Request request = CreateRequest();

				// Convert a SAML request to XML.
				WriteLine("Converting SAML request to XML.", InformationColor);
				XmlElement xmlElement = ToXml(request);

				// Create a SAML request from the XML.
				WriteLine("Creating SAML request from XML.", InformationColor);
				request = new Request(xmlElement);
				
				// Process a SAML request.
				WriteLine("Processing SAML request.", InformationColor);
				ProcessRequest(request);

				WriteLine("Creating SAML response.", InformationColor);
				Response response = InitializeSamlResponse(request);
				
				WriteLine("Converting SAML response to XML.", InformationColor);
				xmlElement = ToXml(response);
				WriteLine("Creating SAML response from XML.", InformationColor);
				response = new Response(xmlElement);

				WriteLine("Processing SAML response.", InformationColor);
				ProcessResponse(response);
				
				WriteLine("Completed", InformationColor);
			}
			catch (Exception exc)
			{
				ShowError(exc);
			}
		}

		/// <summary>
		/// Resolves all paths first and loads the key once. It then signs, saves and verifies the
		/// request, and repeats the same steps for the response using a newly loaded document. Any
		/// exception, such as a missing Pkey.pfx, stops the remaining steps and goes to ShowError.
		/// </summary>
		private void btnTestProtocolSignature_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Clear the output window.
				txtOutput.Clear();

				// Parse arguments
				_protocolCertFileName = ProtocolDataDir + "\\Pkey.pfx";
				_protocolUnsignedRequestFileName = ProtocolDataDir + "\\UnsignedRequest.xml";
				_protocolSignedRequestFileName = ProtocolDataDir + "\\SignedRequest.xml";
				_protocolUnsignedResponseFileName = ProtocolDataDir + "\\UnsignedResponse.xml";
				_protocolSignedResponseFileName = ProtocolDataDir + "\\SignedResponse.xml";
				
				// Load certificate and private key
				LoadProtocolTestCertificateAndKey();

				// Sign the UnsignedRequest.xml file
				WriteLine("Loading request " + Path.GetFileName(_protocolUnsignedRequestFileName), InformationColor);
				XmlDocument xmlDocument = LoadXmlDocument(_protocolUnsignedRequestFileName);

				WriteLine("Signing request " + Path.GetFileName(_protocolUnsignedRequestFileName), InformationColor);
				GenerateRequestSignature(xmlDocument.DocumentElement);

				WriteLine("Saving signed request to " + Path.GetFileName(_protocolSignedRequestFileName), InformationColor);
				xmlDocument.Save(_protocolSignedRequestFileName);

				WriteLine("Verifying request signature " + Path.GetFileName(_protocolSignedRequestFileName), InformationColor);
				// Checks the in-memory element after Save. The saved file is not read back here.
				VerifyRequestSignature(xmlDocument.DocumentElement);

				// Sign the UnsignedResponse.xml file
				WriteLine("Loading response " + Path.GetFileName(_protocolUnsignedResponseFileName), InformationColor);
				xmlDocument = LoadXmlDocument(_protocolUnsignedResponseFileName);
				
				WriteLine("Signing response " + Path.GetFileName(_protocolUnsignedResponseFileName), InformationColor);
				GenerateResponseSignature(xmlDocument.DocumentElement);

				WriteLine("Saving response to " + Path.GetFileName(_protocolSignedResponseFileName), InformationColor);
				xmlDocument.Save(_protocolSignedResponseFileName);
				
				WriteLine("Verifying response signature " + Path.GetFileName(_protocolSignedResponseFileName), InformationColor);
				// The response element comes from the second document, so the signed request is
				// not affected by these steps.
				VerifyResponseSignature(xmlDocument.DocumentElement);
			}
			catch (Exception exc)
			{
				ShowError(exc);
			}
		}
		#endregion

		#region Sign Test
		#region Properties
		
		/// <summary>
		/// The keys Type, Cert, File, Output and Password must match those SaveSignConfig writes,
		/// and each second argument is a path under SignDataDir. Setting SelectedIndex to a stored
		/// value outside -1..2 would make the combo box throw ArgumentOutOfRangeException.
		/// </summary>
		private void LoadSignConfig()
		{
			cbxSignType.SelectedIndex = Util.GetIntProperty("Type", 0);
			txtSignKeystore.Text = (string) Util.GetProperty("Cert", SignDataDir + "\\" + "Pkey.pfx");
			txtSignFile.Text = (string) Util.GetProperty("File", SignDataDir + "\\" + "UnsignedAssertion.xml");
			txtSignOutput.Text = (string) Util.GetProperty("Output", SignDataDir + "\\" + "Out_SignedAssertion.xml");
			txtSignPassword.Text = (string) Util.GetProperty("Password", CertPassword);
		}
		
		/// <summary>
		/// Called from OnClosed. It stores the combo index and all four text boxes, the password
		/// included, under the keys LoadSignConfig reads.
		/// </summary>
		private void SaveSignConfig()
		{
			Util.SaveProperty("Type", cbxSignType.SelectedIndex);
			Util.SaveProperty("Cert", txtSignKeystore.Text);
			Util.SaveProperty("File", txtSignFile.Text);
			Util.SaveProperty("Output", txtSignOutput.Text);
			Util.SaveProperty("Password", txtSignPassword.Text);
		}
		
		/// <summary>
		/// Same rule as AssertionDataDir with the folder Data\SamlSign. The result is cached in
		/// _signDataDir after the first call.
		/// </summary>
		public string SignDataDir
		{
			get
			{
				if (_signDataDir == null)
				{
					_signDataDir = WorkingDir;
					if (!Directory.Exists(_signDataDir + "..\\..\\Data\\SamlSign"))
					{
						// The current directory is [UltimateSaml directory]\sample\Saml2Demo\bin\Debug\net
						_signDataDir += "Data\\SamlSign";
					}
					else
					{
						// The current directory is [UltimateSaml directory]\sample\bin\Debug\net
						_signDataDir += "..\\..\\Data\\SamlSign";
					}
				}
				return _signDataDir;
			}
		}
		#endregion
		
		/// <summary>
		/// Loads the key, then the document, signs according to the type index, and saves to the
		/// output path, so the input file is left as it was unless both paths are the same. Indexes
		/// 0, 1 and 2 follow the combo items Assertion, Request, Response. With nothing selected
		/// (-1), no case matches and the loaded document is still written out unsigned.
		/// </summary>
		private void btnSign_Click(object sender, EventArgs e)
		{
			txtOutput.Clear();
			try
			{
				// Load the certificate and public/private keys.
				LoadSignKeyAndCertificate();

				// Load the XML document.
				XmlDocument xmlDocument = LoadSignXmlDocument();

				// Sign the SAML object
				switch (cbxSignType.SelectedIndex)
				{
					case (0): // Assertion
						SignAssertion(xmlDocument.DocumentElement);
						break;
					case (1): // Request
						SignRequest(xmlDocument.DocumentElement);
						break;
					case (2): // Response
						SignResponse(xmlDocument.DocumentElement);
						break;
				}

				// Update the signed XML document.
				SaveXmlDocument(xmlDocument);
				WriteLine("Completed", InformationColor);
			}
			catch (Exception exc)
			{
				ShowError(exc);
			}
		}
		
		/// <summary>
		/// Opens the dialog at the current path. The text box changes only when the user confirms
		/// with OK.
		/// </summary>
		private void btnSignBrowseKeystore_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.Title = "Select Keystore File";
			dlg.FileName = txtSignKeystore.Text;

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				txtSignKeystore.Text = dlg.FileName;
			}
		}

		/// <summary>
		/// Same pattern for the input XML file. The first filter, *.xml, is preselected.
		/// </summary>
		private void btnSignBrowseSamlAssertion_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.Title = "Select SAML XML File";
			dlg.FileName = txtSignFile.Text;

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				txtSignFile.Text = dlg.FileName;
			}
		}

		/// <summary>
		/// Uses a save dialog, so the chosen output file does not have to exist yet.
		/// </summary>
		private void btnSignOutput_Click(object sender, EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.Title = "Select Output SAML XML File";
			dlg.FileName = txtSignOutput.Text;
			
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				txtSignOutput.Text = dlg.FileName;
			}
		}
		
		/// <summary>
		/// Checks that the path exists, then opens it with the password box text. A wrong password
		/// makes the X509Certificate2 constructor throw, and btnSign_Click catches that.
		/// </summary>
		private void LoadSignKeyAndCertificate()
		{
			WriteLine("Loading certificate and key from " + Path.GetFileName(txtSignKeystore.Text), InformationColor);
			if (!File.Exists(txtSignKeystore.Text))
			{
				throw new ArgumentException("The certificate file " + Path.GetFileName(txtSignKeystore.Text) + " doesn't exist.");
			}
			_signX509Certificate = new X509Certificate2(txtSignKeystore.Text, txtSignPassword.Text);
		}
		
		/// <summary>
		/// Same loading settings as LoadXmlDocument. Whitespace is kept so that the text saved
		/// after signing still matches what the signature covers.
		/// </summary>
		private XmlDocument LoadSignXmlDocument()
		{
			WriteLine("Loading " + Path.GetFileName(txtSignFile.Text), InformationColor);
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.PreserveWhitespace = true;
			xmlDocument.Load(txtSignFile.Text);
			return xmlDocument;
		}
		
		/// <summary>
		/// Writes to the output box's path. Save replaces any existing file there.
		/// </summary>
		private void SaveXmlDocument(XmlDocument xmlDocument)
		{
			WriteLine("Updating " + Path.GetFileName(txtSignOutput.Text), InformationColor);
			xmlDocument.Save(txtSignOutput.Text);
		}
		
		/// <summary>
		/// Needs _signX509Certificate from LoadSignKeyAndCertificate. Only the DOM changes here;
		/// SaveXmlDocument writes it to disk.
		/// </summary>
		private Assertion SignAssertion(XmlElement xmlElement)
		{
			// Sign a SAML assertion with digital signatures
			// Create a SAML assertion from the XML.
			WriteLine("Signing SAML assertion", InformationColor);
			Assertion assertion = new Assertion(xmlElement);
			assertion.Sign(_signX509Certificate);
			
			// [IMPORTANT] This step add a signature to the XML element representing
			// the SAML assertion. The element must be present (exported) in the XML
			// document so that the XML signature would be appended to the element.
			assertion.ExportSignature(xmlElement);
			return assertion;
		}
		
		/// <summary>
		/// Same sign-then-export steps as SignAssertion, applied to a Request parsed from the
		/// element.
		/// </summary>
		private Request SignRequest(XmlElement xmlElement)
		{
			// Sign a SAML request with digital signatures
			// Create a SAML request from the XML.
			WriteLine("Signing SAML request", InformationColor);
			Request request = new Request(xmlElement);
			request.Sign(_signX509Certificate);
			
			// [IMPORTANT] This step add a signature to the XML element representing
			// the SAML request. The element must be present (exported) in the XML
			// document so that the XML signature would be appended to the element.
			request.ExportSignature(xmlElement);
			return request;
		}
		
		/// <summary>
		/// Same steps again for a Response. All three signers change the element that the loaded
		/// document owns.
		/// </summary>
		private Response SignResponse(XmlElement xmlElement)
		{
			// Sign a SAML response with digital signatures
			// Create a SAML response from the XML.
			WriteLine("Signing SAML response", InformationColor);
			Response response = new Response(xmlElement);
			response.Sign(_signX509Certificate);
			
			// [IMPORTANT] This step add a signature to the XML element representing
			// the SAML response. The element must be present (exported) in the XML
			// document so that the XML signature would be appended to the element.
			response.ExportSignature(xmlElement);
			return response;
		}
		#endregion
		
		#region Verify Test
		#region Properties
		
		/// <summary>
		/// The keys VerifyType, VerifyCert and VerifyFile must match SaveVerifyConfig. They are
		/// kept apart from the signing tab's keys so the two tabs keep separate choices.
		/// </summary>
		private void LoadVerifyConfig()
		{
			cbxVerifyType.SelectedIndex = Util.GetIntProperty("VerifyType", 0);
			txtVerifyCert.Text = (string) Util.GetProperty("VerifyCert", VerifyDataDir + "\\" + "selfcert.cer");
			txtVerifyFile.Text = (string) Util.GetProperty("VerifyFile", VerifyDataDir + "\\" + "SignedAssertion.xml");
		}
		
		/// <summary>
		/// Called from OnClosed along with SaveSignConfig.
		/// </summary>
		private void SaveVerifyConfig()
		{
			Util.SaveProperty("VerifyType", cbxVerifyType.SelectedIndex);
			Util.SaveProperty("VerifyCert", txtVerifyCert.Text);
			Util.SaveProperty("VerifyFile", txtVerifyFile.Text);
		}
		
		/// <summary>
		/// Same rule as AssertionDataDir with the folder Data\SamlVerify. The result is cached in
		/// _verifyDataDir.
		/// </summary>
		public string VerifyDataDir
		{
			get
			{
				if (_verifyDataDir == null)
				{
					_verifyDataDir = WorkingDir;
					if (!Directory.Exists(_verifyDataDir + "..\\..\\Data\\SamlVerify"))
					{
						// The current directory is [UltimateSaml directory]\sample\Saml2Demo\bin\Debug\net
						_verifyDataDir += "Data\\SamlVerify";
					}
					else
					{
						// The current directory is [UltimateSaml directory]\sample\bin\Debug\net
						_verifyDataDir += "..\\..\\Data\\SamlVerify";
					}
				}
				return _verifyDataDir;
			}
		}
		#endregion
		
		/// <summary>
		/// Loads the certificate and the document, then validates by type index against that
		/// certificate. With no type selected, no check runs but Completed is still printed.
		/// Exceptions go to Util.ShowError.
		/// </summary>
		private void btnVerify_Click(object sender, EventArgs e)
		{
			txtOutput.Clear();
			// Load the certificate.
			try // make sure the certificate and file exist
			{
				LoadVerifyCertificate();

				// Load the XML document.
				XmlDocument xmlDocument = LoadXmlDocument(txtVerifyFile.Text);

				// Verify the SAML object
				switch(cbxVerifyType.SelectedIndex)
				{
					case(0): // Assertion
						VerifyAssertion(xmlDocument.DocumentElement);
						break;
					case(1): // Request
						VerifyRequest(xmlDocument.DocumentElement);
						break;
					case(2): // Response
						VerifyResponse(xmlDocument.DocumentElement);
						break;
				}
				WriteLine("Completed", InformationColor);
			}
			catch (Exception exc)
			{
				Util.ShowError(exc);
			}
		}
		
		private void btnVerifyBrowseKeystore_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.Title = "Select Keystore File";
			dlg.FileName = txtVerifyCert.Text;

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				txtVerifyCert.Text = dlg.FileName;
			}
		}

		private void btnVerifyBrowseSamlAssertion_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "SAML XML File (*.xml)|*.xml|All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.Title = "Select SAML XML File";
			dlg.FileName = txtVerifyFile.Text;

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				txtVerifyFile.Text = dlg.FileName;
			}
		}
		
		/// <summary>
		/// Opens the file without a password, so a certificate-only file such as the default
		/// selfcert.cer works. A missing file throws before the certificate is opened.
		/// </summary>
		private void LoadVerifyCertificate()
		{
			if (txtVerifyCert.Text != null)
			{
				WriteLine("Loading certificate " + Path.GetFileName(txtVerifyCert.Text), InformationColor);
				if (!File.Exists(txtVerifyCert.Text))
				{
					throw new ArgumentException("The certificate file " + txtVerifyCert.Text + " doesn't exist.");
				}
				_verifyX509Certificate = new X509Certificate2(txtVerifyCert.Text);
			} else {
				_verifyX509Certificate = null;
			}
		}
		
		/// <summary>
		/// A false result is printed, not thrown, so btnVerify_Click still goes on to print
		/// Completed.
		/// </summary>
		private Assertion VerifyAssertion(XmlElement xmlElement)
		{
			// Verify an XML digital signature over a SAML assertion.
			WriteLine("Verifying SAML assertion", InformationColor);
			Assertion assertion = new Assertion(xmlElement);
			bool res = assertion.Validate(_verifyX509Certificate);
			WriteLine("Verified: " + res, InformationColor);
			return assertion;
		}
		
		/// <summary>
		/// Same pattern for a request, validated against _verifyX509Certificate.
		/// </summary>
		private Request VerifyRequest(XmlElement xmlElement)
		{
			// Verify an XML digital signature over a SAML request.
			WriteLine("Verifying SAML request", InformationColor);
			Request request = new Request(xmlElement);
			bool res = request.Validate(_verifyX509Certificate);
			WriteLine("Verified: " + res, InformationColor);
			return request;
		}
		
		/// <summary>
		/// Same pattern for a response. It returns nothing because the caller ignores the parsed
		/// object.
		/// </summary>
		private void VerifyResponse(XmlElement xmlElement)
		{
			WriteLine("Verifying SAML response", InformationColor);
			Response response = new Response(xmlElement);
			bool res = response.Validate(_verifyX509Certificate);
			WriteLine("Verified: " + res, InformationColor);
		}
		#endregion
		#endregion

		#region Event Handlers
		/// <summary>
		/// Calls the base first so Load subscribers run. If the constructor flagged the license
		/// failure, Close is requested. The config loads that follow still run in this same call.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			if (_exception)
			{
				Close();
			}
			LoadSignConfig();
			LoadVerifyConfig();
		}
		
		/// <summary>
		/// Stores the tab values before the base method raises Closed.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			SaveSignConfig();
			SaveVerifyConfig();
			base.OnClosed (e);
		}
		#endregion

		#region Auxiliary Methods
		private string _workingDir;
		/// <summary>
		/// The application base directory, cached and always ending in a backslash. For example,
		/// C:\app becomes C:\app\, so appending Data\SamlSign gives C:\app\Data\SamlSign without a
		/// doubled or missing separator.
		/// </summary>
		public string WorkingDir
		{
			get
			{
				if (_workingDir == null)
				{
					_workingDir = AppDomain.CurrentDomain.BaseDirectory.EndsWith(@"\") ?
						AppDomain.CurrentDomain.BaseDirectory
						:
						AppDomain.CurrentDomain.BaseDirectory + "\\";
				}
				return _workingDir;
			}
		}
		
		/// <summary>
		/// Puts the caret at the end of the text and inserts the line through SelectedText, so the
		/// line takes the chosen selection color while earlier lines keep theirs. ScrollToCaret
		/// keeps the newest line in view.
		/// </summary>
		private void WriteLine(string str, WinColor color)
		{
			string xx = str + "\r\n";
			txtOutput.SelectionColor = color;
			txtOutput.SelectionStart = txtOutput.Text.Length;
			txtOutput.SelectedText = xx;
			txtOutput.ScrollToCaret();
		}
		
		/// <summary>
		/// Uses the inner exception's message when there is one, going only one level deep. A null
		/// format provider makes string.Format use the current culture.
		/// </summary>
		public static void ShowError(Exception exc)
		{
			string errorMessage;
			if (exc.InnerException == null)
			{
				errorMessage = string.Format(null, "An error occurred: {0}", exc.Message);
			}
			else
			{
				errorMessage = string.Format(null, "An error occurred: {0}", exc.InnerException.Message);
			}
			MessageBox.Show(errorMessage, "Error");
		}

		/// <summary>
		/// A null XmlResolver means no external DTDs or entities are fetched while loading.
		/// PreserveWhitespace keeps the original layout, so a signature made or checked on this DOM
		/// matches the text that gets saved.
		/// </summary>
		private static XmlDocument LoadXmlDocument(string fileName)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.PreserveWhitespace = true;
			xmlDocument.Load(fileName);
			return xmlDocument;
		}
		#endregion
	}
}
