/*
 * Builds an About window that shows the build stamp, the current license's expiry and permissions,
 * and device and storage-card details, and lets the user fetch a fresh license over XML-RPC.
 * AboutForm fills its labels and grids in refreshContents, which Show, ShowDialog and a finished
 * download call. The grids bind to ArrayLists of Row objects whose Col0 to Col3 properties match
 * the column mapping names. License keeps one cached instance: getLicense starts from a trial
 * license and replaces it with one built from Demo.xml on the card when that file reads and
 * constructs without throwing. A background download writes Demo.xml, then Invokes back onto the
 * UI thread to rebuild the cache and the grids.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Text;

using Nwc.XmlRpc;

using com.dranovex.lockbox;

using BRINENOR;
using CowCardAxim;

namespace PocketTester
{
	/// <summary>
	/// About window; content is refreshed by the hiding Show and ShowDialog, not by the designer
	/// code.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.Label labelReleaseInfo;
		private System.Windows.Forms.DataGrid dataGridLicense;
		private System.Windows.Forms.Label labelLicense;
		private System.Windows.Forms.Label labelSDCard;
		private System.Windows.Forms.DataGrid dataGridSDCard;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyleLicense;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridLicenseColumn0;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridLicenseColumn1;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyleSDCard;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridSDCardColumn0;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridSDCardColumn1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridSDCardColumn2;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridSDCardColumn3;
		private System.Windows.Forms.Button button1;

		// The sdf format is 2007-04-26T03:57:22.0000000Z
		// Note: the 'T' is just a text character and the 'Z' means ZULU time (GMT)
		private static string devDateString = "2007-07-27T19:15:00.0000000Z";

		/// <summary>
		/// Cached result of the first getBuildDate call; read it through that method, because until
		/// then it holds the default DateTime.
		/// </summary>
		private static DateTime buildDate;
		
		/// <summary>
		/// "Z" is not a date specifier, so it is copied as a literal letter after the UTC time,
		/// giving the shape "MMM dd yyyy HH:mm Z".
		/// </summary>
		private static string stdFormat = "MMM dd yyyy HH:mm Z";
		private string shortDateFormat = "MM/dd/yy";
		
		private static string dateString;
		/// <summary>
		/// Also serves as the computed-yet flag for getBuildDate: it stays null until the first
		/// call stores the revision text.
		/// </summary>
		private static string buildString = null;
		private static string copyrightMsg = "© 2004-2007 Example Farm Tools\r\n100 Sample Road, Springfield CA 00000\r\n(555) 010-0100 Fax: (555) 010-0101\r\nhttp://www.dairytools.example";
		private System.Windows.Forms.Label labelDownloading;

		public static DateTime getBuildDate()
		{
			// One-time initialization keyed on buildString, because the DateTime field cannot be
			// null.
			if(buildString == null)
			{
				// If the stamp still held the placeholder token, the fixed development date would
				// be parsed instead. AdjustToUniversal keeps the parsed GMT time in UTC instead of
				// converting it to local time.
				string timeString = "2009-11-06 21:18 GMT";

				// Check for replacement variable
				if(timeString.IndexOf("BUILD_TIMESTAMP") > -1)
					dateString = devDateString;
				else
					dateString = timeString;

				// This line is to support the "Z" character at the end (aka GMT time)
				DateTimeStyles donotadjuststyle = DateTimeStyles.AdjustToUniversal;

				// The resulting value
				buildDate = DateTime.Parse(dateString, CultureInfo.InvariantCulture, donotadjuststyle);


				// SETUP BUILD REV STRING
				string rev = "SVN4770";
				// Same placeholder test for the revision: an unreplaced token makes the release
				// label show DEVEL.
				if(rev.IndexOf("BUILD_CHANGESET") > -1)
					buildString = "DEVEL";
				else
					buildString = rev;
			}

			return buildDate;
		}

		/// <summary>
		/// The empty context menu acts only as a trigger: opening it on the license grid raises
		/// Popup, which starts the download flow.
		/// </summary>
		public AboutForm()
		{
			InitializeComponent();
			// as on the device: the desktop grid has a caption and takes row headers from the table style
			dataGridLicense.CaptionVisible = dataGridSDCard.CaptionVisible = dataGridTableStyleLicense.RowHeadersVisible = dataGridTableStyleSDCard.RowHeadersVisible = false;

			this.dataGridLicense.ContextMenu = new ContextMenu();
			this.dataGridLicense.ContextMenu.Popup += new EventHandler(this.downloadLicense);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Rebuilds both grids from scratch on each call. An exception while reading the license
		/// leaves the license grid on its previous data source, but the device grid is still filled
		/// afterwards.
		/// </summary>
		private void refreshContents()
		{
			labelReleaseInfo.Text = getBuildDate().ToString(stdFormat, CultureInfo.InvariantCulture) + "  (" + buildString + ")";
			labelCopyright.Text = copyrightMsg;

			try
			{
				License.refreshLicense();

				// Permissions are objects holding either true or a reason string, so Equals(true)
				// is the test; a string such as "No matching uid" yields an empty part.
				string r = License.getLicense().RoPermission.Equals(true)?"READ":String.Empty;
				string w = License.getLicense().FullPermission.Equals(true)?"WRITE":String.Empty;
				string rf = License.getLicense().RfidPermission.Equals(true)?"SCAN":String.Empty;

				// Joins the non-empty parts with ", ": READ and SCAN alone give "READ, SCAN", and
				// no permissions give an empty cell.
				string serialStr = "";
				if(!r.Equals(String.Empty))
				{
					serialStr += r;
					if(!w.Equals(String.Empty))
					{
						serialStr += ", " + w;
						if(!rf.Equals(String.Empty))
							serialStr += ", " + rf;
					}
					else if(!rf.Equals(String.Empty))
						serialStr += ", " + rf;
				}
				else if(!w.Equals(String.Empty))
				{
					serialStr += w;
					if(!rf.Equals(String.Empty))
						serialStr += ", " + rf;
				}
				else if(!rf.Equals(String.Empty))
					serialStr += rf;

				// A trial license grants every permission, so its list is replaced by the single
				// word TRIAL.
				if(License.getLicense().isTrial) 
					serialStr = "TRIAL";

				ArrayList ds = new ArrayList();
				ds.Add(new Row("Expires", License.getLicense().expireDate.ToString(stdFormat, CultureInfo.InvariantCulture)));
				ds.Add(new Row("Permissions", serialStr));
				dataGridLicense.DataSource = ds;
			}
			catch(Exception)
			{
			}

			ArrayList dsSD = new ArrayList();

			// Zero ticks means no refresh has happened, and the cell is left blank instead of
			// showing 01/01/01.
			string lastDatestr = Turn.refreshDate.Ticks > 0 ? Turn.refreshDate.ToString(shortDateFormat) : String.Empty;
			dsSD.Add(new Row("Refresh", lastDatestr));

			string herdString = Turn.herdcode != null ? Turn.herdcode : Turn.LEGACY_HERD;
			dsSD.Add(new Row("Herd", herdString));

			// Shows the card ID beside the ID that the license's sdmap maps it to, or the same ID
			// again when it is unmapped.
			dsSD.Add(new Row("SD", BRINENOR.StorageCard.getFirstCardID(), "PCC", License.getLicense().getPccId(BRINENOR.StorageCard.getFirstCardID())));

			dsSD.Add(new Row("Hash", LockBox.hash(NativeMethods.GetDeviceID()), Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version.ToString()));

			string execDir = NativeMethods.programFolder();
			string sdDir = null;

			try
			{
				// Adds a leading backslash when it is missing, so the path can be prefix-matched
				// against the program folder. A failure leaves sdDir null, and the row then reads
				// "On Device".
				sdDir = (BRINENOR.StorageCard.getSDCardDir().StartsWith("\\") ? "" : "\\") + BRINENOR.StorageCard.getSDCardDir();
			}
			catch(Exception)
			{
			}

			dsSD.Add(new Row("Installed", sdDir != null && execDir.StartsWith(sdDir) ? "On SD Card" : "On Device", ".NET CF", Environment.Version.ToString()));

			dataGridSDCard.DataSource = dsSD;
		}

		/// <summary>
		/// Hides Form.Show so the content is refreshed first; a call through a Form-typed reference
		/// bypasses this because new does not override.
		/// </summary>
		public new void Show()
		{
			refreshContents();
			base.Show();
		}

		/// <summary>
		/// Blocks until the form closes; the DialogResult from the base call is discarded.
		/// </summary>
		public new void ShowDialog()
		{
			refreshContents();
			base.ShowDialog();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both table styles use MappingName "ArrayList", so they apply when the grids are bound to
		/// ArrayLists. The column mapping names Col0 to Col3 bind to Row's properties.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this.button1 = new System.Windows.Forms.Button();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.labelReleaseInfo = new System.Windows.Forms.Label();
			this.dataGridLicense = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyleLicense = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridLicenseColumn0 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridLicenseColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.labelLicense = new System.Windows.Forms.Label();
			this.labelSDCard = new System.Windows.Forms.Label();
			this.dataGridSDCard = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyleSDCard = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridSDCardColumn0 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridSDCardColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridSDCardColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridSDCardColumn3 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.labelDownloading = new System.Windows.Forms.Label();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(84, 271);
			this.button1.Size = new System.Drawing.Size(72, 20);
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
			this.labelTitle.ForeColor = System.Drawing.Color.Yellow;
			this.labelTitle.Location = new System.Drawing.Point(65, 0);
			this.labelTitle.Size = new System.Drawing.Size(175, 30);
			this.labelTitle.Text = "PocketTester 305";
			// 
			// labelCopyright
			// 
			this.labelCopyright.ForeColor = System.Drawing.Color.White;
			this.labelCopyright.Location = new System.Drawing.Point(15, 45);
			this.labelCopyright.Size = new System.Drawing.Size(228, 55);
			this.labelCopyright.Text = "Copyright Info";
			// 
			// labelReleaseInfo
			// 
			this.labelReleaseInfo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.labelReleaseInfo.ForeColor = System.Drawing.Color.White;
			this.labelReleaseInfo.Location = new System.Drawing.Point(65, 25);
			this.labelReleaseInfo.Size = new System.Drawing.Size(175, 20);
			this.labelReleaseInfo.Text = "Release Info";
			// 
			// dataGridLicense
			// 
			this.dataGridLicense.ColumnHeadersVisible = false;
			this.dataGridLicense.Location = new System.Drawing.Point(2, 118);
			this.dataGridLicense.RowHeadersVisible = false;
			this.dataGridLicense.Size = new System.Drawing.Size(236, 40);
			this.dataGridLicense.TableStyles.Add(this.dataGridTableStyleLicense);
			// 
			// dataGridTableStyleLicense
			// 
			this.dataGridTableStyleLicense.GridColumnStyles.Add(this.dataGridLicenseColumn0);
			this.dataGridTableStyleLicense.GridColumnStyles.Add(this.dataGridLicenseColumn1);
			this.dataGridTableStyleLicense.MappingName = "ArrayList";
			this.dataGridLicenseColumn0.MappingName = "Col0";
			this.dataGridLicenseColumn0.Width = 75;
			this.dataGridLicenseColumn1.MappingName = "Col1";
			this.dataGridLicenseColumn1.Width = 155;
			// 
			// labelLicense
			// 
			this.labelLicense.ForeColor = System.Drawing.Color.Yellow;
			this.labelLicense.Location = new System.Drawing.Point(2, 104);
			this.labelLicense.Size = new System.Drawing.Size(236, 16);
			this.labelLicense.Text = "License Information";
			// 
			// labelSDCard
			// 
			this.labelSDCard.ForeColor = System.Drawing.Color.Yellow;
			this.labelSDCard.Location = new System.Drawing.Point(2, 161);
			this.labelSDCard.Size = new System.Drawing.Size(236, 16);
			this.labelSDCard.Text = "Data and Device Information";
			// 
			// dataGridSDCard
			// 
			this.dataGridSDCard.ColumnHeadersVisible = false;
			this.dataGridSDCard.Location = new System.Drawing.Point(2, 175);
			this.dataGridSDCard.RowHeadersVisible = false;
			this.dataGridSDCard.Size = new System.Drawing.Size(236, 93);
			this.dataGridSDCard.TableStyles.Add(this.dataGridTableStyleSDCard);
			// 
			// dataGridTableStyleSDCard
			// 
			this.dataGridTableStyleSDCard.GridColumnStyles.Add(this.dataGridSDCardColumn0);
			this.dataGridTableStyleSDCard.GridColumnStyles.Add(this.dataGridSDCardColumn1);
			this.dataGridTableStyleSDCard.GridColumnStyles.Add(this.dataGridSDCardColumn2);
			this.dataGridTableStyleSDCard.GridColumnStyles.Add(this.dataGridSDCardColumn3);
			this.dataGridTableStyleSDCard.MappingName = "ArrayList";
			this.dataGridSDCardColumn0.MappingName = "Col0";
			this.dataGridSDCardColumn1.MappingName = "Col1";
			this.dataGridSDCardColumn1.Width = 70;
			this.dataGridSDCardColumn2.MappingName = "Col2";
			this.dataGridSDCardColumn2.Width = 45;
			this.dataGridSDCardColumn3.MappingName = "Col3";
			this.dataGridSDCardColumn3.Width = 65;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(2, 2);
			this.pictureBox1.Size = new System.Drawing.Size(60, 39);
			// 
			// labelDownloading
			// 
			this.labelDownloading.Location = new System.Drawing.Point(2, 271);
			this.labelDownloading.Size = new System.Drawing.Size(236, 20);
			this.labelDownloading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// AboutForm
			// 
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular); // the device's Tahoma: Mono's default font does not fit the 20-pixel buttons
			this.ControlBox = false;
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.dataGridSDCard);
			this.Controls.Add(this.dataGridLicense);
			this.Controls.Add(this.labelReleaseInfo);
			this.Controls.Add(this.labelCopyright);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.labelLicense);
			this.Controls.Add(this.labelSDCard);
			this.Controls.Add(this.labelDownloading);
			this.Text = "About";

		}

		/// <summary>
		/// Popup handler on the UI thread. It needs a card ID and a Yes answer, swaps the OK button
		/// for a red banner, then runs the parameterless downloadLicense overload on a new thread
		/// so the form stays responsive.
		/// </summary>
		private void downloadLicense(Object sender, System.EventArgs e)
		{
			string sdCard = BRINENOR.StorageCard.getFirstCardID();
			if(sdCard == null || sdCard.Equals(String.Empty))
			{
				MessageBox.Show("You must have an SD card inserted to use this function!", "Error!");
				return;
			}
			
			DialogResult result = MessageBox.Show("Download latest license directly from DAIRYTOOLS.EXAMPLE for this SD card." + "\n\n" + "This may take anywhere between 5 seconds and 2 minutes depending on the current server load.  This function may fail if Act is too slow to respond.\n\n" + "Do you want to continue?", "Direct License Download", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if(result == DialogResult.No) return;

			// With ControlBox off, hiding OK keeps the form open until downloadDone or
			// downloadError restores the button; the worker Invokes back onto this form.
			button1.Visible = false;
			labelDownloading.BackColor = Color.Red;
			labelDownloading.ForeColor = Color.White;
			labelDownloading.Text = "Downloading.  Please wait..";

			ThreadStart starter = new ThreadStart(this.downloadLicense);
			Thread download = new Thread(starter);
			//note, Thread.Abort doesnt exist in compact framework, server request timeout is 120 seconds
			download.Start();
		}

		/// <summary>
		/// Worker thread: sends pdalicense.getLicense with the card ID and the hashed device ID,
		/// saves the returned XML as Demo.xml on the card, and reports back through Invoke, because
		/// controls may only be touched on the UI thread.
		/// </summary>
		private void downloadLicense()
		{
			try
			{
				XmlRpcRequest request = new XmlRpcRequest();
				request.MethodName = "pdalicense.getLicense";

				String url = NativeMethods.licenseServerUrl();

				ArrayList mParams = new ArrayList();
				mParams.Add(BRINENOR.StorageCard.getFirstCardID());
				mParams.Add(LockBox.hash(NativeMethods.GetDeviceID()));
				XmlRpcResponse response = request.Send(url, mParams);

				// A null value is treated as a failure and ends in downloadError.
				if(response.Value == null) 
					throw new Exception("Failed to retrieve license!");

				String xml = response.Value.ToString();

				// File errors are caught here and never reach the outer handler, so downloadDone
				// runs whether or not the file was saved.
				try
				{
					//write the license file to the card
					string dir = BRINENOR.StorageCard.getSDCardDir();
					// Writes to license.xml first, then deletes any old Demo.xml before renaming,
					// because File.Move fails when the target exists. windows-1252 uses one byte
					// per character, so xml.Length equals the byte count.
					FileStream fileN = new FileStream(dir + "\\license.xml", FileMode.Create);
					fileN.Write(Encoding.GetEncoding("windows-1252").GetBytes(xml), 0, xml.Length);
					fileN.Close();

					if (File.Exists(dir + "\\Demo.xml"))
						File.Delete(dir + "\\Demo.xml"); //File.Replace is missing in CF

					File.Move(dir + "\\license.xml", dir + "\\Demo.xml");
				}
				catch(Exception xe)
				{
					String msg = xe.Message;
				}
				
				this.Invoke(new EventHandler(this.downloadDone));
			}
			catch(Exception we)
			{
				String msg = we.Message;
				this.Invoke(new EventHandler(this.downloadError));
			}
		}

		/// <summary>
		/// Runs on the UI thread; it resets the banner and OK button before showing the error.
		/// </summary>
		private void downloadError(Object sender, System.EventArgs e)
		{
			labelDownloading.Text = "";
			labelDownloading.BackColor = Color.SteelBlue;
			button1.Visible = true;

			MessageBox.Show("Failed to retrieve license!" + "\n\n" + "Perhaps the request timed-out or the SD card has not been registered with DAIRYTOOLS.EXAMPLE.", "Error!");
		}

		/// <summary>
		/// Rebuilds the cached License from the new Demo.xml and redraws the grids before
		/// confirming.
		/// </summary>
		private void downloadDone(Object sender, System.EventArgs e)
		{
			labelDownloading.Text = "";
			labelDownloading.BackColor = Color.SteelBlue;
			button1.Visible = true;

			License.refreshLicense();
			refreshContents();

			MessageBox.Show("The latest license has been successfuly downloaded." + "\n\n" + "You may review the downloaded license details in the \"License Information\" table.", "Success!");
		}
	}

	/// <summary>
	/// Row of up to four strings for DataGrid binding; the two-argument form leaves Col2 and Col3
	/// empty, and the setters ignore edits.
	/// </summary>
	class Row
	{
		private String col0 = String.Empty;
		private String col1 = String.Empty;
		private String col2 = String.Empty;
		private String col3 = String.Empty;

		public Row(String c0, String c1)
		{
			col0 = c0;
			col1 = c1;
		}

		public Row(String c0, String c1, String c2, String c3)
		{
			col0 = c0;
			col1 = c1;
			col2 = c2;
			col3 = c3;
		}

		public String Col0
		{
			get
			{
				return col0;
			}
			set
			{
				// readonly
			}
		}

		public String Col1
		{
			get
			{
				return col1;
			}
			set
			{
				// readonly
			}
		}

		public String Col2
		{
			get
			{
				return col2;
			}
			set
			{ 
				// readonly
			}
		}

		public String Col3
		{
			get
			{
				return col3;
			}
			set
			{
				// readonly
			}
		}
	}

	/// <summary>
	/// Result of checking a signed certificate against this device and card. Permissions hold true
	/// or a reason string, level ranks them from 0 to 3, and a static instance caches the license
	/// in use.
	/// </summary>
	public class License
	{
		public String signature = "Not Found";

		/// <summary>
		/// Each holds either the boxed value true or a message saying why not; callers test them
		/// with Equals(true).
		/// </summary>
		public object RfidPermission;
		public object RoPermission;
		public object FullPermission;

		public DateTime expireDate;

		public bool verified = false;
		public bool sdLicensed = false;
		public bool aximLicensed = false;

		/// <summary>
		/// Key values passed to LockBox.verify together with the certificate's signature.
		/// </summary>
		public static string MasterPublicMod = "157FB49F0771981AB128511747FE0A3DF4EB22588EC327A2F7FA89145EAFA3C5AF16248F6F14A13671DE1B39282FA159B6B58C15ED7F1679B0410C32EDA254A9";

		/// <summary>
		/// 1 read, 2 full, 3 RFID, and 0 when no permission matched.
		/// </summary>
		public int level;
		public string AximUUID;
		public string SdUUID;

		public static string MasterPublicExp = "412C";

		/// <summary>
		/// ":" in a format string is the culture's time separator, so getClearText turns '.' back
		/// into ':' to keep the signed text the same across cultures.
		/// </summary>
		public static string df = "yyyyMMdd'T'HH:mm:ss";

		// Maps Demo hashed SDCard ID's to original SD ID's
		private Hashtable sdmap;

		/// <summary>
		/// Unverified placeholder; getLicense turns it into a trial license straight away.
		/// </summary>
		private License()
		{
			RfidPermission	= "License file not found";

			FullPermission	= RfidPermission;

			RoPermission	= RfidPermission;
		}

		/// <summary>
		/// Verifies the signature over the sorted clear text, then grants permissions by matching
		/// the hashed device ID and the first card ID against the rfiduuid, uuid and rouuids
		/// fields. A failed check returns early with level 0.
		/// </summary>
		private License(Hashtable certificate)
		{

			// Must be read before getClearText, which removes the signature key from this same
			// table.
			if(certificate.ContainsKey("signature"))
				signature = certificate["signature"].ToString();

			// COMMON OPERATION

			string toVerify = null;
			try
			{
				toVerify = License.getClearText(certificate);

				if(toVerify != null && toVerify.Length > 0)
				{
					// Any exception during verification counts as not verified.
					verified = LockBox.verify(toVerify, MasterPublicExp, MasterPublicMod, signature);
				}
			}
			catch 
			{
				verified = false;
			}

			if(!verified) 
			{
				RfidPermission = "Certificate failed to verify";
				FullPermission = RfidPermission; 
				RoPermission = RfidPermission;
				return;
			}
			
			// COMMON OPERATION
			object RO		= certificate["rouuids"];
			object Full		= certificate["uuid"];
			object RFID		= certificate["rfiduuid"];
			
			AximUUID = LockBox.hash(NativeMethods.GetDeviceID());
			SdUUID = BRINENOR.StorageCard.getFirstCardID();

			// ADD OPTIONAL CONDITIONS
			expireDate		= (DateTime) certificate["expireDate"];

			RfidPermission	= "No matching uid";
			FullPermission	= RfidPermission;
			RoPermission	= RfidPermission;

			// Grants cascade: an RFID match also gives full and read, and a full match also gives
			// read. Device matches come first, and each card check is skipped once that permission
			// is already true.
			if(match(AximUUID, RFID))
			{
				aximLicensed = true;
				RfidPermission	= true;
				FullPermission	= true;
				RoPermission	= true;
			}
			
			if(!RfidPermission.Equals(true) && match(SdUUID, RFID))
			{
				sdLicensed = true;
				RfidPermission	= true;
				FullPermission	= true;
				RoPermission	= true;
			}
			
			if(match(AximUUID, Full)) 
			{
				aximLicensed = true;
				FullPermission	= true;
				RoPermission	= true;
			}
			
			if(!FullPermission.Equals(true) && match(SdUUID, Full))
			{
				sdLicensed = true;
				FullPermission	= true;
				RoPermission	= true;
			}
			
			if(match(AximUUID, RO))
			{
				aximLicensed = true;
				RoPermission = true;
			}
			
			if(!FullPermission.Equals(true) && match(SdUUID, RO))
			{
				sdLicensed = true;
				RoPermission = true;
			}

			// Later checks overwrite earlier ones, so level ends at the highest grant: full access
			// without RFID gives 2.
			if(RoPermission.Equals(true))
				level = 1;

			if(FullPermission.Equals(true))
				level = 2;

			if(RfidPermission.Equals(true))
				level = 3;

			// The sdmap text holds "hashedId:originalId" pairs separated by commas. A duplicate
			// key or a pair without a colon throws out of the constructor, and getLicense then
			// keeps the trial.
			sdmap = new Hashtable();
			if(certificate.ContainsKey("sdmap"))
			{
				object smobj = certificate["sdmap"];
				if(smobj != null)
				{
					string sdmapstring = smobj.ToString();
					string[] idmaps = sdmapstring.Split(",".ToCharArray());
					foreach(string idmap in idmaps)
					{
						string[] ids = idmap.Split(":".ToCharArray());
						sdmap.Add(ids[0], ids[1]);
					}
				}
			}
		}

		/**
		 * returns PCC ID or uuid passed in on error
		 */ 
		public string getPccId(string uuid)
		{
			// Fix for migration issues
			if(sdmap == null) 
				return uuid;

			// Exact, case-sensitive lookup; unmapped IDs come back unchanged.
			if(sdmap.ContainsKey(uuid))
				return sdmap[uuid].ToString();
			else
				return uuid;
		}

		/// <summary>
		/// True for the wildcard "*", for a single string equal to id (case-sensitive), or for an
		/// ArrayList holding id or LockBox.hash of id, compared upper-cased. List entries that
		/// throw are skipped.
		/// </summary>
		public bool match(string id, object certField)
		{
			if("*".Equals(certField))
				return true;

			if(certField is string && id.Equals(certField))
				return true;

			if(!(certField is ArrayList)) 
				return false;

			ArrayList uuids = (ArrayList) certField;
			for(int n = 0; n < uuids.Count; n++)
			{
				try
				{
					object unknown = uuids[n];
					string str1 = unknown.ToString().ToUpper();
					if(str1.Equals(id.ToUpper()))
						return true;

					string str2 = LockBox.hash(id.ToUpper());
					if(str1.Equals(str2))
						return true;
				}
				catch(Exception)
				{
				}
			}
			return false;
		}


		/// <summary>
		/// Builds the signed text: removes the signature key from the caller's table, sorts the
		/// remaining keys, and joins their values in key order with no separators. Null values are
		/// skipped, dates use df, and list items are appended one after another.
		/// </summary>
		public static string getClearText(Hashtable certificate)
		{
			string dateFormat = df;

			if(certificate.ContainsKey("signature")) 
				certificate.Remove("signature");

			IEnumerator keys		= certificate.Keys.GetEnumerator();
			ArrayList list			= new ArrayList();

			while(keys.MoveNext()) 
				list.Add(keys.Current);

			list.Sort();
			StringBuilder buf = new StringBuilder();

			for(int n = 0; n < list.Count; n++)
			{
				Object key		= list[n];
				object Value	= certificate[key];
				
				if(Value == null)
					continue;
				
				if(Value is DateTime)
				{	
					string dateStr = ((DateTime) Value).ToString(dateFormat).Replace('.', ':');
					buf.Append(dateStr);
				}
				else if(Value is ArrayList)
				{	
					ArrayList al = (ArrayList) Value;
					int count = al.Count;
					for(int i = 0; i < count; i++)
						buf.Append(al[i]);
				}
				else
				{
					buf.Append(Value.ToString());
				}
			}
			return buf.ToString();
		}

		/// <summary>
		/// A trial grants every permission at level 3 and expires at the build date.
		/// </summary>
		private static void setupTrialLicense(License l)
		{
			l.expireDate = AboutForm.getBuildDate();
			l.isTrial = true;

			l.verified = true;
			l.aximLicensed = true;
			l.RfidPermission = true;
			l.FullPermission = true;
			l.RoPermission = true;
			l.sdLicensed = true;
			l.level = 3;
		}

		// singleton
		private static License instance = null;

		public bool isTrial = false;

		/// <summary>
		/// Built once and cached until refreshLicense clears it. Because the starting trial is
		/// marked isTrial, a Demo.xml that deserializes and constructs without throwing always
		/// replaces it; any exception keeps the trial.
		/// </summary>
		public static License getLicense()
		{
			if(instance == null)
			{
				instance = new License();
				License.setupTrialLicense(instance);

				try
				{
					//add in SD license 
					string dir = BRINENOR.StorageCard.getSDCardDir();
					if(dir != null)
					{
						// Deserialization is given a folder that starts with a backslash.
						string sdDir = dir.StartsWith("\\") ? dir : "\\" + dir;
						Hashtable h = ObjectSerializer.xmlDeserializePublicFields("Demo.xml", sdDir);
						License sdlict = new License(h);

						if(!instance.verified || instance.isTrial || (sdlict.level >= instance.level))
							instance = sdlict;
					}
				}
				catch (Exception e)
				{
					String msg = e.Message;
				}
			}
			return instance;
		}

		/// <summary>
		/// Drops the cache and rebuilds it, re-reading Demo.xml from the card.
		/// </summary>
		public static void refreshLicense()
		{
			instance = null;
			getLicense();
		}

		/// <summary>
		/// Prefers the card's mapped ID and falls back to the hashed device ID when the card
		/// reports "N/A" or a lookup throws. Any result containing characters other than letters,
		/// digits or '-' is replaced by the hashed device ID, while "Unknown" passes the check.
		/// </summary>
		public static string getBestId()
		{
			string id = "Unknown";
			try
			{
				id = BRINENOR.StorageCard.getFirstCardID();

				if(id.Equals("N/A"))
					id = LockBox.hash(NativeMethods.GetDeviceID());
				else
					id = License.getLicense().getPccId(id);
			}
			catch(Exception)
			{
				try
				{
					id = LockBox.hash(NativeMethods.GetDeviceID());
				}
				catch(Exception)
				{}
			}

			bool isvalid = true;
			for(int j = 0; j < id.Length; j++)
				if(!(char.IsLetterOrDigit(id[j]) || id[j] == '-'))
					isvalid = false;

			if(!isvalid)
				id = LockBox.hash(NativeMethods.GetDeviceID());

			return id;
		}

	} //end class License

} //end NameSpace PocketTester
