/*
 * Shows an about dialog with the build date and tag, a license table and a data/device table, and
 * can fetch a fresh license from a remote XML-RPC server. ShowDialog sets the title and calls
 * refreshContents, which fills both DataGrids from License, Services and the BRINENOR.StorageCard
 * helpers. If the form was built with updateLicense true, it then runs the download prompt before
 * going modal. A download starts in downloadLicense(sender, e), which checks for a card, asks the
 * user, hides the OK button and starts a worker thread. The worker sends the request, saves the
 * reply to the card and uses Invoke to return to downloadDone or downloadError on the UI thread.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Globalization;
using Nwc.XmlRpc;

namespace CowCardAxim
{
    /// <summary>
    /// About form
    /// </summary>
    public class AboutForm : System.Windows.Forms.Form
	{
        // Default date format, used for both release and engineering builds
        private static string stdFormat = "MMM dd yyyy HH:mm Z";

        // For engineering builds that haven't date-stamped
        private static string devDateString = "2007-07-27T19:15:00.0000000Z";

        // If "BUILD_TIMESTAMP" is still in the datestamp placeholder, we assume this
        // build is for engineering rather than release purposes, and use an arbitrary
        // default value.
        private const string datestamp = "2020-08-06T19:06:00.0000000Z";
        /// <summary>
        /// The datestamp constant has no placeholder token, so dateString is the constant itself;
        /// devDateString is used only while the token is still present.
        /// </summary>
        private static string dateString = 
            (datestamp.IndexOf("BUILD_TIMESTAMP") > -1) ? 
            devDateString : 
            datestamp;

		// Parse the build date. Round-trip "o" format would only work on
        // communication between devices, as it can fail to parse time zones
        // set on the host but not the device.
        public static DateTime buildDate = DateTime.Parse(dateString,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal);

        // Build string. We display on the screen if we are running an engineering build
        // not appropriate for release. Flag this using a replaceable token in the
        // build system, "BUILD_CHANGESET", which we use to trigger the "DEVEL"
        // label.
        private const string cs = "20200806";
        /// <summary>
        /// Same pattern as dateString: while the constant still holds the placeholder token the
        /// build is labelled "DEVEL". With "20200806" there is no token, so buildString is
        /// "20200806".
        /// </summary>
        public static string buildString =
            (cs.IndexOf("BUILD_CHANGESET") > -1) ?
            "DEVEL" :
            cs;

        /// <summary>
        /// These controls are created and placed in InitializeComponent. Both grids bind to
        /// ArrayLists of Row through table styles whose MappingName is "ArrayList" and whose column
        /// MappingNames are Col0 to Col3.
        /// </summary>
        private System.Windows.Forms.Label labelCowCard;
        private System.Windows.Forms.Label labelCopyright;
        private System.Windows.Forms.Label labelReleaseInfo;
        private System.Windows.Forms.DataGrid dataGridLicense;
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
        private System.Windows.Forms.Label labelDownloading;
        private System.Windows.Forms.Label lblBuild;

        // This variable is set when the user is prompted to renew
        // their license, but there is a network error. If this variable is set, the
        // user is prompted to renew when the form is shown.
        private bool updateLicense = false;
        /// <summary>
        /// OK button: it closes the form, and it is hidden while a license download runs until
        /// downloadDone or downloadError shows it again.
        /// </summary>
        private System.Windows.Forms.Button button1;

        private static string copyrightMsg = "© 2004 Example Dairy Systems\r\n100 Example Road, Springfield\r\n(555) 010-0100 Fax: (555) 010-0101\r\nhttp://www.dairysystems.example";
       
        /// <summary>
        /// Constructor
        /// </summary>
		public AboutForm()
		{
            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            //Create empty context menu with listener for download license
            dataGridLicense.ContextMenu = new System.Windows.Forms.ContextMenu();
            // The context menu has no items, and its Popup event serves only as a trigger. Opening
            // the menu on the license grid starts the download prompt.
            dataGridLicense.ContextMenu.Popup += new System.EventHandler(this.downloadLicense);

            this.updateLicense = false;
        }

        /// <summary>
        /// The chained call to the default constructor runs first, so the controls and the context
        /// menu exist before the flag is stored. ShowDialog reads this flag.
        /// </summary>
        public AboutForm(bool updateLicense)
            : this()
        {
            this.updateLicense = updateLicense;
            return;
        }

        // Refresh the screen (invoked on form load or after license update)
        private void refreshContents()
        {
            // Show release and build information
            labelReleaseInfo.Text = buildDate.ToString(stdFormat, CultureInfo.InvariantCulture) + "  (" + buildString + ")";
            labelCopyright.Text = copyrightMsg;

            //Load the license information
            try
            {
                // The license is reloaded before it is read. Any exception in this block is
                // swallowed, and dataGridLicense then keeps whatever DataSource it had before.
                License.refreshLicense();

                // Each permission flag becomes a fixed label or an empty string, and the labels
                // are joined below.
                string orPrm = License.getLicense().RoPermission.Equals(true) ? "READ" : String.Empty;
                string wrPrm = License.getLicense().FullPermission.Equals(true) ? "WRITE" : String.Empty;
                string rfPrm = License.getLicense().RfidPermission.Equals(true) ? "SCAN" : String.Empty;
                string edition = String.Empty;
                // The checks run in order and each one overwrites the last, so if more than one is
                // true, the last true test wins.
                if (Services.isPocketBreeder()) edition = "BREEDER";
                if (Services.isPocketTrimmer()) edition = "TRIMMER";
                if (Services.isPCCPro()) edition = "PCC PRO";

                // Builds a comma-separated list in READ, WRITE, SCAN order; for example, read and
                // scan without write gives "READ, SCAN". The edition name is used only when none
                // of the three permissions is set, and with no edition either the cell stays
                // empty.
                string permission = "";
                if (!orPrm.Equals(String.Empty))
                {
                    permission = permission + orPrm;
                    if (!wrPrm.Equals(String.Empty))
                    {
                        permission = permission + ", " + wrPrm;
                        if (!rfPrm.Equals(String.Empty)) permission = permission + ", " + rfPrm;
                    }
                    else
                    {
                        if (!rfPrm.Equals(String.Empty)) permission = permission + ", " + rfPrm;
                    }//END if
                }
                else if (!(wrPrm.Equals(String.Empty)))
                {
                    permission = permission + wrPrm;
                    if (!rfPrm.Equals(String.Empty)) permission = permission + ", " + rfPrm;
                }
                else if (!(rfPrm.Equals(String.Empty)))
                {
                    permission = permission + rfPrm;
                }
                else if (!(edition.Equals(String.Empty)))
                {
                    permission = permission + edition;
                }//END if
                ArrayList list = new ArrayList();
                // The first row holds the license's PCC identifier, which getPccId derives from
                // the first storage card's ID.
                list.Add(new Row("PCC", License.getLicense().getPccId(BRINENOR.StorageCard.getFirstCardID()) ));
                // The expiry is compared with local DateTime.Now; a past date gets a "License
                // expired on" prefix, and a future date is shown alone.
                if (License.getLicense().expireDate < DateTime.Now)
                {
                    list.Add(new Row("Expires", "License expired on " + 
                        License.getLicense().expireDate.ToString(stdFormat, CultureInfo.InvariantCulture)));
                }
                else
                {
                    list.Add(new Row("Expires", 
                        License.getLicense().expireDate.ToString(stdFormat, CultureInfo.InvariantCulture)));
                }
                list.Add(new Row("Permissions", permission));
                dataGridLicense.DataSource = list;                
            }
            catch (Exception)
            {
                //Failed to load the license information
            }//END try

            //Load the sdcard / device information
            ArrayList list2 = new ArrayList();

            //Herd is set to null during Main()
            Herd h = Services.herd;
            try
            {
                // DateTime(0), with zero ticks, is the "no value" marker. The refresh and post
                // times show as empty strings when there is no herd or overhead, or when the
                // timestamp was never set.
                DateTime tsRefreshed = new DateTime(0);
                if (h != null && h.overhead != null)
                {
                    tsRefreshed = h.overhead.refreshTimestamp;
                }//END if
                
                string refreshString =
                    (tsRefreshed.Ticks > 0) ?
                    tsRefreshed.ToShortDateString() + " " + tsRefreshed.ToShortTimeString() :
                    String.Empty;

                DateTime tsPost = new DateTime(0);
                if (h != null)
                {
                    tsPost = h.getLastPost();

                }//END if

                string postString =
                    (tsPost.Ticks > 0) ?
                    tsPost.ToShortDateString() + " " + tsPost.ToShortTimeString() :
                    String.Empty;

                // Each Row here carries two label/value pairs side by side, filling the four
                // columns of the SD card grid.
                list2.Add( new Row("Herd", 
                    (h != null && h.overhead != null) ? h.overhead.herdId : String.Empty,
                    "Refresh", 
                    refreshString) );

                list2.Add( new Row("Post", 
                    postString,
                    "Memory used", GC.GetTotalMemory(false).ToString()) );
                list2.Add( new Row("SD", 
                    BRINENOR.StorageCard.getFirstCardID(),
                    "DataDir", 
                    Services.dataLocation) );

                //Determine if the assembly was installed on the SD card
                string sdcard = null;
                
                // Normalises the card directory to begin with a directory separator, so that it
                // can be tested as a prefix of the program folder below. For example, "Storage
                // Card" becomes "\Storage Card".
                if (BRINENOR.StorageCard.getSDCardDir().StartsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    sdcard = "";
                }
                else
                {
                    sdcard = Path.DirectorySeparatorChar.ToString();
                }//END if
                
                sdcard += BRINENOR.StorageCard.getSDCardDir();

                //on SD1 the SDCardDir doesn't start with "\"
                string instdir = NativeMethods.programFolder();

                // The Hash cell uses the same hashed device ID that downloadLicense sends to the
                // server. "On SD Card" is shown when the program folder starts with the normalised
                // card path.
                list2.Add( new Row(
                    "Hash", com.dranovex.lockbox.LockBox.hash(NativeMethods.GetDeviceID()),
                    "Installed", 
                    sdcard != null && instdir.StartsWith(sdcard) ? "On SD Card" : "On Device") );
                // The last row shows the OS platform and version, then the .NET Compact Framework
                // runtime version.
                list2.Add( new Row(Environment.OSVersion.Platform.ToString(),
                    Environment.OSVersion.Version.ToString(),
                    ".NETCF",
                    Environment.Version.ToString()) );
            }
            catch (Exception)
            {
            }//END try

            // This is assigned even after a caught exception, so the grid shows whatever rows were
            // added before the failure.
            dataGridSDCard.DataSource = list2;
            
            //Retrieve product name and set it in 'About' until the title is needed again
            this.Text = Services.getTitle();
            labelCowCard.Text = this.Text;
        }//END refreshContents

        /// <summary>
        /// Declared with new rather than override, so this runs only when called through an
        /// AboutForm reference. A call through a Form reference goes straight to the base method
        /// and skips the refresh and the download prompt. The DialogResult is discarded.
        /// </summary>
        public new void ShowDialog()
        {
            //Retrieve product name and set it in 'About' until the title is needed again
            //this.Text and labelCowCard.Text are updated to the return values of
            //Services.getTitle() when the AboutForm is shown rather than waiting to refreshContents().
            this.Text = Services.getTitle();
            // refreshContents sets the same title again at its end, so the PCC Pro label below has
            // to come after that call.
            labelCowCard.Text = this.Text;

            //refresh screen
            refreshContents();

            if (Services.isPCCPro())
            {
                // Set after refreshContents so that the title it writes does not overwrite this
                // label.
                labelCowCard.Text = "Pocket CowCard Pro";
            }//END if

            //If this.updateLicense is set to true, the prompt to update
            // the license is displayed.
            if (updateLicense)
            {
                // Invoke runs the download prompt synchronously before the dialog opens, so the
                // confirmation box appears first. Any download thread it starts then runs while
                // the modal dialog is on screen.
                base.Invoke(new EventHandler(this.downloadLicense));
            }//END if

            // Blocks until button1_Click calls Close.
            base.ShowDialog();
        }//END ShowDialog

        protected override void Dispose( bool disposing )
		{
            // Clean up any resources being used.            
            base.Dispose( disposing );            
        }//END Dispose

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.button1 = new System.Windows.Forms.Button();
            this.labelCowCard = new System.Windows.Forms.Label();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.labelReleaseInfo = new System.Windows.Forms.Label();
            this.dataGridLicense = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyleLicense = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridLicenseColumn0 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridLicenseColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.labelSDCard = new System.Windows.Forms.Label();
            this.dataGridSDCard = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyleSDCard = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridSDCardColumn0 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridSDCardColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridSDCardColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridSDCardColumn3 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelDownloading = new System.Windows.Forms.Label();
            this.lblBuild = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(84, 275);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(72, 20);
            this.button1.TabIndex = 6;
            this.button1.Text = "OK";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // labelCowCard
            // 
            this.labelCowCard.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.labelCowCard.ForeColor = System.Drawing.Color.Yellow;
            this.labelCowCard.Location = new System.Drawing.Point(63, 0);
            this.labelCowCard.Name = "labelCowCard";
            this.labelCowCard.Size = new System.Drawing.Size(175, 30);
            this.labelCowCard.Text = "Pocket CowCard";
            // 
            // labelCopyright
            // 
            this.labelCopyright.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelCopyright.ForeColor = System.Drawing.Color.White;
            this.labelCopyright.Location = new System.Drawing.Point(56, 45);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(181, 54);
            this.labelCopyright.Text = "Copyright Info";
            // 
            // labelReleaseInfo
            // 
            this.labelReleaseInfo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelReleaseInfo.ForeColor = System.Drawing.Color.White;
            this.labelReleaseInfo.Location = new System.Drawing.Point(64, 25);
            this.labelReleaseInfo.Name = "labelReleaseInfo";
            this.labelReleaseInfo.Size = new System.Drawing.Size(175, 20);
            this.labelReleaseInfo.Text = "Release Info";
            // 
            // dataGridLicense
            // 
            this.dataGridLicense.BackgroundColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(128)), ((System.Byte)(128)));
            this.dataGridLicense.ColumnHeadersVisible = false;
            this.dataGridLicense.Location = new System.Drawing.Point(2, 118);
            this.dataGridLicense.Name = "dataGridLicense";
            this.dataGridLicense.RowHeadersVisible = false;
            this.dataGridLicense.Size = new System.Drawing.Size(236, 62);
            this.dataGridLicense.TabIndex = 2;
            this.dataGridLicense.TableStyles.Add(this.dataGridTableStyleLicense);
            // 
            // dataGridTableStyleLicense
            // 
            this.dataGridTableStyleLicense.GridColumnStyles.Add(this.dataGridLicenseColumn0);
            this.dataGridTableStyleLicense.GridColumnStyles.Add(this.dataGridLicenseColumn1);
            this.dataGridTableStyleLicense.MappingName = "ArrayList";
            // 
            // dataGridLicenseColumn0
            // 
            this.dataGridLicenseColumn0.Format = "";
            this.dataGridLicenseColumn0.FormatInfo = null;
            this.dataGridLicenseColumn0.MappingName = "Col0";
            this.dataGridLicenseColumn0.PropertyDescriptor = null;
            this.dataGridLicenseColumn0.Width = 75;
            // 
            // dataGridLicenseColumn1
            // 
            this.dataGridLicenseColumn1.Format = "";
            this.dataGridLicenseColumn1.FormatInfo = null;
            this.dataGridLicenseColumn1.MappingName = "Col1";
            this.dataGridLicenseColumn1.PropertyDescriptor = null;
            this.dataGridLicenseColumn1.Width = 155;
            // 
            // labelSDCard
            // 
            this.labelSDCard.ForeColor = System.Drawing.Color.Yellow;
            this.labelSDCard.Location = new System.Drawing.Point(4, 99);
            this.labelSDCard.Name = "labelSDCard";
            this.labelSDCard.Size = new System.Drawing.Size(236, 16);
            this.labelSDCard.Text = "Data and Device Information";
            // 
            // dataGridSDCard
            // 
            this.dataGridSDCard.BackgroundColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(128)), ((System.Byte)(128)));
            this.dataGridSDCard.ColumnHeadersVisible = false;
            this.dataGridSDCard.Location = new System.Drawing.Point(2, 180);
            this.dataGridSDCard.Name = "dataGridSDCard";
            this.dataGridSDCard.RowHeadersVisible = false;
            this.dataGridSDCard.Size = new System.Drawing.Size(236, 93);
            this.dataGridSDCard.TabIndex = 1;
            this.dataGridSDCard.TableStyles.Add(this.dataGridTableStyleSDCard);
            // 
            // dataGridTableStyleSDCard
            // 
            this.dataGridTableStyleSDCard.GridColumnStyles.Add(this.dataGridSDCardColumn0);
            this.dataGridTableStyleSDCard.GridColumnStyles.Add(this.dataGridSDCardColumn1);
            this.dataGridTableStyleSDCard.GridColumnStyles.Add(this.dataGridSDCardColumn2);
            this.dataGridTableStyleSDCard.GridColumnStyles.Add(this.dataGridSDCardColumn3);
            this.dataGridTableStyleSDCard.MappingName = "ArrayList";
            // 
            // dataGridSDCardColumn0
            // 
            this.dataGridSDCardColumn0.Format = "";
            this.dataGridSDCardColumn0.FormatInfo = null;
            this.dataGridSDCardColumn0.MappingName = "Col0";
            this.dataGridSDCardColumn0.PropertyDescriptor = null;
            this.dataGridSDCardColumn0.Width = 38;
            // 
            // dataGridSDCardColumn1
            // 
            this.dataGridSDCardColumn1.Format = "";
            this.dataGridSDCardColumn1.FormatInfo = null;
            this.dataGridSDCardColumn1.MappingName = "Col1";
            this.dataGridSDCardColumn1.PropertyDescriptor = null;
            this.dataGridSDCardColumn1.Width = 65;
            // 
            // dataGridSDCardColumn2
            // 
            this.dataGridSDCardColumn2.Format = "";
            this.dataGridSDCardColumn2.FormatInfo = null;
            this.dataGridSDCardColumn2.MappingName = "Col2";
            this.dataGridSDCardColumn2.PropertyDescriptor = null;
            this.dataGridSDCardColumn2.Width = 45;
            // 
            // dataGridSDCardColumn3
            // 
            this.dataGridSDCardColumn3.Format = "";
            this.dataGridSDCardColumn3.FormatInfo = null;
            this.dataGridSDCardColumn3.MappingName = "Col3";
            this.dataGridSDCardColumn3.PropertyDescriptor = null;
            this.dataGridSDCardColumn3.Width = 80;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(2, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // labelDownloading
            // 
            this.labelDownloading.Location = new System.Drawing.Point(2, 271);
            this.labelDownloading.Name = "labelDownloading";
            this.labelDownloading.Size = new System.Drawing.Size(236, 20);
            this.labelDownloading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblBuild
            // 
            this.lblBuild.Font = new System.Drawing.Font("Tahoma", 6F, System.Drawing.FontStyle.Regular);
            this.lblBuild.ForeColor = System.Drawing.Color.White;
            this.lblBuild.Location = new System.Drawing.Point(4, 57);
            this.lblBuild.Name = "lblBuild";
            this.lblBuild.Size = new System.Drawing.Size(46, 14);
            this.lblBuild.Text = "0001";
            this.lblBuild.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.lblBuild);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.dataGridSDCard);
            this.Controls.Add(this.dataGridLicense);
            this.Controls.Add(this.labelReleaseInfo);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.labelCowCard);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.labelSDCard);
            this.Controls.Add(this.labelDownloading);
            this.Name = "AboutForm";
            this.Text = "About";
            this.ResumeLayout(false);

        }//END InitializeComponent

		#endregion

        private void button1_Click(object sender, System.EventArgs e)
        {
            // Close ends the modal loop started by base.ShowDialog.
            base.Close();
        }//END button1_Click

        //Downloads the license for the current SD card
        private void downloadLicense(object sender, System.EventArgs e)
        {
            //Make sure we have an SD card
            string sdCardId = BRINENOR.StorageCard.getFirstCardID();
            // A null or empty card ID means there is no card; the method returns before asking the
            // user or touching the UI.
            if (sdCardId == null || sdCardId.Equals(String.Empty))
            {
                MessageBox.Show("You must have an SD card inserted to use this function!", "Error!");
                return;
            }//END if

            //Warn before proceeding
            DialogResult dr = MessageBox.Show("Download latest license directly from DAIRYSYSTEMS.EXAMPLE for this SD card." +
                "\n\nThis may take anywhere between 5 seconds and 2 minutes depending on the current server load." +
                "  This function may fail if Act is too slow to respond." +
                "\n\nDo you want to continue?", "Direct License Download",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            // Only an explicit No stops here; Yes goes on to the download.
            if (dr.Equals(DialogResult.No)) return;

            //Replace OK button with throbber
            button1.Visible = false;
            // The red label takes the OK button's place as a busy indicator until downloadDone or
            // downloadError clears it.
            labelDownloading.BackColor = Color.Red;
            labelDownloading.ForeColor = Color.White;
            labelDownloading.Text = "Downloading.  Please wait..";

            // The parameterless overload runs on a new thread so that the blocking network call
            // does not freeze the form.
            ThreadStart threadStart = new ThreadStart(this.downloadLicense);
            Thread t = new Thread(threadStart);
            t.Start();
        }//END downloadLicense

        //Invoked by downloadLicense (event)
        private void downloadLicense()
        {
            //Perform the download
            try
            {
                XmlRpcRequest xmlRpcReq = new XmlRpcRequest();
                // This is the remote method name the license server is called with.
                xmlRpcReq.MethodName = "pdalicense.getLicense";

                string url = NativeMethods.licenseServerUrl();

                // Assemble parameters, sibling card ID if required, in a list
                string siblingFileStr = NativeMethods.hostPath(
                    NativeMethods.programFolder() + @"\sc.txt");
                // Parameters are sent in this order: card ID, hashed device ID, then a sibling
                // serial only when the sibling file exists.
                bool siblingFile = File.Exists(siblingFileStr);

                ArrayList paramList = new ArrayList();
                paramList.Add(BRINENOR.StorageCard.getFirstCardID());
                paramList.Add(com.dranovex.lockbox.LockBox.hash(NativeMethods.GetDeviceID()));
                if (siblingFile)
                {
                    // This default is sent when reading or translating the file fails, so the
                    // request always has a third parameter whenever the file exists.
                    string siblingSerial = "Sibling";
                    
                    try
                    {
                        // Note that the file is scrambled against unwanted
                        // changes by the unscrambler.
                        StreamReader sr = new StreamReader(siblingFileStr);

                        // The finally block closes the reader even if ReadLine or XL2 throws; the
                        // enclosing catch then keeps the "Sibling" default.
                        try
                        {
                            string line = sr.ReadLine();
                            siblingSerial = Translation.Translator.XL2(line);
                        }
                        finally
                        {
                            sr.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // try without identifying the sibling
                    }

                    paramList.Add(siblingSerial);
                }

                // Send blocks the worker thread until the server answers. A thrown exception or a
                // null Value both end in downloadError.
                XmlRpcResponse xmlRpcResp = xmlRpcReq.Send(url, paramList);
                if (xmlRpcResp.Value == null)
                {
                    throw new CowCacheException("Failed to retrieve license!");                    
                }//END if

                string license = xmlRpcResp.Value.ToString();
                // Errors while saving are caught here and not reported, so downloadDone still runs
                // after a failed write.
                try
                {
                    string sdCardDir = BRINENOR.StorageCard.getSDCardDir();
                    // If there is no card directory, nothing is written, and the method still goes
                    // on to downloadDone.
                    if (sdCardDir != null)
                    {
                        //Write and rename the file
                        FileStream fs = new FileStream(sdCardDir + @"\license.xml", FileMode.Create);
                        // The license text is encoded with Overhead.encoding before it is written.
                        fs.Write(Overhead.encoding.GetBytes(license), 0, license.Length);
                        fs.Close();

                        // The license is written under a temporary name and then moved onto
                        // Demo.xml. An existing Demo.xml is deleted first because File.Move throws
                        // when the destination exists.
                        if (File.Exists(sdCardDir + @"\Demo.xml")) File.Delete(sdCardDir + @"\Demo.xml");
                        File.Move(sdCardDir + @"\license.xml", sdCardDir + @"\Demo.xml");
                    }//END if
                }
                catch (Exception e2)
                {
                    String s = e2.Message;
                }//END try

                // Invoke marshals back to the UI thread, since controls may be touched only from
                // the thread that created them. It blocks the worker until the handler, including
                // its message box, returns.
                base.Invoke(new EventHandler(this.downloadDone));
                return;
            }
            catch (Exception e)
            {
                String s = e.Message;
                // Any failure in the request or in reading the response is reported through
                // downloadError on the UI thread.
                base.Invoke(new EventHandler(this.downloadError));
                return;
            }//END try
        }//END downloadLicense

        private void downloadError(object sender, System.EventArgs e)
        {
            //Hide throbber and show OK button
            labelDownloading.Text = "";
            // SteelBlue matches the form's BackColor, so the emptied label blends into the
            // background.
            labelDownloading.BackColor = Color.SteelBlue;
            button1.Visible = true;
            MessageBox.Show("Failed to retrieve license!" +
                "\n\nPerhaps the request timed-out or the SD card has not been registered with DAIRYSYSTEMS.EXAMPLE.", "Error!");
        }//END downloadError

        private void downloadDone(object sender, System.EventArgs e)
        {
            //Hide throbber and show OK button
            labelDownloading.Text = "";
            labelDownloading.BackColor = Color.SteelBlue;
            button1.Visible = true;
            
            //Show message box
            License.refreshLicense();
            // The grids are rebuilt from the newly saved license. refreshContents calls
            // License.refreshLicense again itself.
            refreshContents();
            MessageBox.Show("The latest license has been successfuly downloaded." +
                "\n\nYou may review the downloaded license details in the \"License Information\" table.", "Success!");
        }//END downloadDone
    }//END class AboutForm

    /// <summary>
    /// Row is a read-only item for DataGrid binding. Its property names must match the column
    /// MappingNames Col0 to Col3, and the two-argument constructor leaves Col2 and Col3 as empty
    /// strings.
    /// </summary>
    internal class Row
    {
        private String col0 = String.Empty;
        private String col1 = String.Empty;
        private String col2 = String.Empty;
        private String col3 = String.Empty;

        public Row(String c0, String c1)
        {
            col0 = c0;
            col1 = c1;
        }//END constructor

        public Row(String c0, String c1, String c2, String c3)
        {
            col0 = c0;
            col1 = c1;
            col2 = c2;
            col3 = c3;
        }//END constructor

        public String Col0
        {
            get { return col0;}
            // The setter is empty, so values edited in the grid are discarded.
            set { }
        }//END get Col0

        public String Col1
        {
            get { return col1; }
            set { }
        }//END get Col1

        public String Col2
        {
            get { return col2; }
            set { }
        }//END get Col2

        public String Col3
        {
            get { return col3; }
            set { }
        }//END get Col3
    }//END class Row
}//END namespace CowCardAxim
