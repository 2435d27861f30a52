/*
 * Records breeding or heat events for a batch of cows, one cow at a time. putHerd must run first:
 * it resets the per-herd state, fills the technician and bred code lists, and fills the list
 * chooser from the herd's Lists directory. A cow id comes in through processScan, either from
 * outside or from the Id button's prompt. It is checked against the herd and, when a list is
 * chosen, against that list, and the cow's PCC items are shown. The sire button sets the event
 * type and sire text. Store builds one ENTER text line from these fields and passes it to
 * Prevayler.Transaction.persistAsTxt. Review lets the user edit a batch TXT file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;
using System.Reflection;
using BRINENOR;
using Nwc.XmlRpc;

namespace CowCardAxim
{
	/// <summary> 
	/// Summary description for BatchBredEventsForm.
	/// </summary>
	public class BatchBredEventsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label DateLabel;
		private System.Windows.Forms.Label sireLabel;
		private System.Windows.Forms.Button buttonStore;
		private System.Windows.Forms.Button buttonExit;
		/// <summary>
		/// Event number written as #19: buttonSire_Click sets 4 when the sire is HEAT and 5
		/// otherwise, and putHerd resets it to 5.
		/// </summary>
		private int selectedEvt;
		private System.Windows.Forms.ComboBox techCombobox;
		private System.Windows.Forms.Label techLabel;
		private System.Windows.Forms.Label bredcodeLabel;
		private System.Windows.Forms.ComboBox bredCodeCombobox;
		/// <summary>
		/// Cow written as #1 in the stored line. Zero means no cow is chosen; Store and a refused
		/// scan both reset it to zero.
		/// </summary>
		private int cowId;
		private Herd herd;
		/// <summary>
		/// getFields copies this object's public fields once and then sets it to null, so a later
		/// call leaves them out.
		/// </summary>
		private Object calfInfo;
		private System.Windows.Forms.Label labelEidTitle;
		private System.Windows.Forms.Label labelId;
		private System.Windows.Forms.Label labelEidNumber;
		private System.Windows.Forms.ComboBox comboBoxLists;
		private System.Windows.Forms.Label labelCowList;
		private System.Windows.Forms.Button buttonRfid;
		private System.Windows.Forms.Button buttonReview;
		/// <summary>
		/// Null while "ALL" is chosen, which means any id is accepted. Otherwise it holds the
		/// sorted cow ids from the chosen list file's header.
		/// </summary>
		private ArrayList cows;
		/// <summary>
		/// How the current id was obtained ("T" for a tapped id). Store writes it into the scan
		/// method item.
		/// </summary>
		private String scMethod;
		private System.Windows.Forms.Label labelCount;
		private System.Windows.Forms.Label labelTitleStoreCount;
		private System.Windows.Forms.Button buttonId;
		private System.Windows.Forms.Button buttonSire;
		private System.Windows.Forms.Panel panelPCCItems;
		private System.Windows.Forms.Label labelPCCItem6;
		private System.Windows.Forms.Label labelPCCItem1;
		private System.Windows.Forms.Label labelPCCItem3;
		private System.Windows.Forms.Label labelPCCItem4;
		private System.Windows.Forms.Label labelPCCItem5;
		private System.Windows.Forms.Label labelPCCItem2;
		private System.Windows.Forms.Label labelSearchStatus;
		private System.Windows.Forms.CheckBox validateTappedIDs;
		/// <summary>
		/// Keyed by cow id, so storing the same cow twice counts once; labelCount shows the number
		/// of distinct cows stored since the last putHerd.
		/// </summary>
		private Hashtable countedCows = new Hashtable();
		private bool cowFound;
		private System.Windows.Forms.DateTimePicker eventDatePicker;
		/// <summary>
		/// sortedSireList and siresQuickList are only handed on to InitSireIDForm by
		/// buttonSire_Click.
		/// </summary>
		private ArrayList sortedSireList = new ArrayList();

		public ArrayList SortedSireList
		{
			set {sortedSireList = value;}
		}

		private ArrayList siresQuickList = new ArrayList();

		public ArrayList SiresQuickList
		{
			set {siresQuickList = value;}
		}

		/// <summary>
		/// Builds a map of public instance field names to values, with "ObjectType" holding the
		/// form's type name. The form's own fields shown here are private, so they do not appear.
		/// Hashtable.Add throws on a duplicate key, and the empty catch then drops that field. As a
		/// result, a calfInfo field named like an earlier key is silently skipped.
		/// </summary>
		public Hashtable getFields()
		{
			Hashtable h = null;
			FieldInfo[] fi = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
			h = new Hashtable(fi.Length);
			h.Add("ObjectType", this.GetType().ToString());
			foreach(FieldInfo x in fi)
			{
				try
				{
					h.Add(x.Name,x.GetValue(this));
				}
				catch(Exception) {}
			}
			if(calfInfo != null)
			{
				fi = calfInfo.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
				h.Add("calfInfo",true);
				foreach(FieldInfo x in fi)
				{
					try
					{
						h.Add(x.Name,x.GetValue(calfInfo));
					}
					catch(Exception) {}
				}
				calfInfo = null;
			}

			return h;
		}
		
		/// <summary>
		/// Takes the herd from Services.herd and passes each visible caption through the
		/// translator. Lists, date and counters stay empty until putHerd is called.
		/// </summary>
		public BatchBredEventsForm()
		{
			InitializeComponent();
			
			herd = Services.herd;
			Text = Translation.Translator.XL2(Text);
			buttonStore.Text = Translation.Translator.XL2(buttonStore.Text);
			DateLabel.Text = Translation.Translator.XL2(DateLabel.Text);
			sireLabel.Text = Translation.Translator.XL2(sireLabel.Text);
			buttonExit.Text = Translation.Translator.XL2(buttonExit.Text);
			techLabel.Text = Translation.Translator.XL2(techLabel.Text);
			bredcodeLabel.Text = Translation.Translator.XL2(bredcodeLabel.Text);
			labelEidTitle.Text = Translation.Translator.XL2(labelEidTitle.Text);
			labelId.Text = Translation.Translator.XL2(labelId.Text);
			labelCowList.Text = Translation.Translator.XL2(labelCowList.Text);
			buttonRfid.Text = Translation.Translator.XL2(buttonRfid.Text);
			buttonReview.Text = Translation.Translator.XL2(buttonReview.Text);
			labelTitleStoreCount.Text = Translation.Translator.XL2(labelTitleStoreCount.Text);
			validateTappedIDs.Text = Translation.Translator.XL2(validateTappedIDs.Text);
			
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonStore = new System.Windows.Forms.Button();
			this.DateLabel = new System.Windows.Forms.Label();
			this.sireLabel = new System.Windows.Forms.Label();
			this.buttonExit = new System.Windows.Forms.Button();
			this.techCombobox = new System.Windows.Forms.ComboBox();
			this.techLabel = new System.Windows.Forms.Label();
			this.bredcodeLabel = new System.Windows.Forms.Label();
			this.bredCodeCombobox = new System.Windows.Forms.ComboBox();
			this.labelEidTitle = new System.Windows.Forms.Label();
			this.labelId = new System.Windows.Forms.Label();
			this.labelEidNumber = new System.Windows.Forms.Label();
			this.comboBoxLists = new System.Windows.Forms.ComboBox();
			this.labelCowList = new System.Windows.Forms.Label();
			this.buttonRfid = new System.Windows.Forms.Button();
			this.buttonReview = new System.Windows.Forms.Button();
			this.labelCount = new System.Windows.Forms.Label();
			this.labelTitleStoreCount = new System.Windows.Forms.Label();
			this.buttonId = new System.Windows.Forms.Button();
			this.buttonSire = new System.Windows.Forms.Button();
			this.panelPCCItems = new System.Windows.Forms.Panel();
			this.labelPCCItem6 = new System.Windows.Forms.Label();
			this.labelPCCItem1 = new System.Windows.Forms.Label();
			this.labelPCCItem3 = new System.Windows.Forms.Label();
			this.labelPCCItem4 = new System.Windows.Forms.Label();
			this.labelPCCItem5 = new System.Windows.Forms.Label();
			this.labelPCCItem2 = new System.Windows.Forms.Label();
			this.labelSearchStatus = new System.Windows.Forms.Label();
			this.validateTappedIDs = new System.Windows.Forms.CheckBox();
			this.eventDatePicker = new System.Windows.Forms.DateTimePicker();
			this.panelPCCItems.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonStore
			// 
			this.buttonStore.Location = new System.Drawing.Point(161, 268);
			this.buttonStore.Name = "buttonStore";
			this.buttonStore.Size = new System.Drawing.Size(76, 24);
			this.buttonStore.TabIndex = 22;
			this.buttonStore.Text = "Store";
			this.buttonStore.Click += new System.EventHandler(this.buttonStore_Click);
			// 
			// DateLabel
			// 
			this.DateLabel.ForeColor = System.Drawing.Color.White;
			this.DateLabel.Location = new System.Drawing.Point(6, 91);
			this.DateLabel.Name = "DateLabel";
			this.DateLabel.Size = new System.Drawing.Size(86, 17);
			this.DateLabel.Text = "Date";
			// 
			// sireLabel
			// 
			this.sireLabel.ForeColor = System.Drawing.Color.White;
			this.sireLabel.Location = new System.Drawing.Point(6, 135);
			this.sireLabel.Name = "sireLabel";
			this.sireLabel.Size = new System.Drawing.Size(86, 17);
			this.sireLabel.Text = "ServSire";
			// 
			// buttonExit
			// 
			this.buttonExit.Location = new System.Drawing.Point(3, 268);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(77, 24);
			this.buttonExit.TabIndex = 19;
			this.buttonExit.Text = "Exit";
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// techCombobox
			// 
			this.techCombobox.Location = new System.Drawing.Point(98, 112);
			this.techCombobox.Name = "techCombobox";
			this.techCombobox.Size = new System.Drawing.Size(128, 22);
			this.techCombobox.TabIndex = 18;
			this.techCombobox.SelectedIndexChanged += new System.EventHandler(this.techCombobox_SelectedIndexChanged);
			// 
			// techLabel
			// 
			this.techLabel.ForeColor = System.Drawing.Color.White;
			this.techLabel.Location = new System.Drawing.Point(6, 112);
			this.techLabel.Name = "techLabel";
			this.techLabel.Size = new System.Drawing.Size(86, 17);
			this.techLabel.Text = "Tech";
			// 
			// bredcodeLabel
			// 
			this.bredcodeLabel.ForeColor = System.Drawing.Color.White;
			this.bredcodeLabel.Location = new System.Drawing.Point(6, 158);
			this.bredcodeLabel.Name = "bredcodeLabel";
			this.bredcodeLabel.Size = new System.Drawing.Size(86, 17);
			this.bredcodeLabel.Text = "BredCode";
			// 
			// bredCodeCombobox
			// 
			this.bredCodeCombobox.Location = new System.Drawing.Point(98, 158);
			this.bredCodeCombobox.Name = "bredCodeCombobox";
			this.bredCodeCombobox.Size = new System.Drawing.Size(128, 22);
			this.bredCodeCombobox.TabIndex = 15;
			this.bredCodeCombobox.SelectedIndexChanged += new System.EventHandler(this.bredCodeCombobox_SelectedIndexChanged);
			// 
			// labelEidTitle
			// 
			this.labelEidTitle.ForeColor = System.Drawing.Color.White;
			this.labelEidTitle.Location = new System.Drawing.Point(6, 44);
			this.labelEidTitle.Name = "labelEidTitle";
			this.labelEidTitle.Size = new System.Drawing.Size(33, 17);
			this.labelEidTitle.Text = "Eid";
			// 
			// labelId
			// 
			this.labelId.ForeColor = System.Drawing.Color.White;
			this.labelId.Location = new System.Drawing.Point(6, 66);
			this.labelId.Name = "labelId";
			this.labelId.Size = new System.Drawing.Size(42, 17);
			this.labelId.Text = "Id";
			// 
			// labelEidNumber
			// 
			this.labelEidNumber.ForeColor = System.Drawing.Color.Yellow;
			this.labelEidNumber.Location = new System.Drawing.Point(45, 44);
			this.labelEidNumber.Name = "labelEidNumber";
			this.labelEidNumber.Size = new System.Drawing.Size(183, 17);
			// 
			// comboBoxLists
			// 
			this.comboBoxLists.Location = new System.Drawing.Point(103, 3);
			this.comboBoxLists.Name = "comboBoxLists";
			this.comboBoxLists.Size = new System.Drawing.Size(132, 22);
			this.comboBoxLists.TabIndex = 9;
			this.comboBoxLists.SelectedIndexChanged += new System.EventHandler(this.comboBoxLists_SelectedIndexChanged);
			// 
			// labelCowList
			// 
			this.labelCowList.ForeColor = System.Drawing.Color.White;
			this.labelCowList.Location = new System.Drawing.Point(6, 5);
			this.labelCowList.Name = "labelCowList";
			this.labelCowList.Size = new System.Drawing.Size(88, 20);
			this.labelCowList.Text = "For Cows in list";
			// 
			// buttonRfid
			// 
			this.buttonRfid.Location = new System.Drawing.Point(3, 243);
			this.buttonRfid.Name = "buttonRfid";
			this.buttonRfid.Size = new System.Drawing.Size(234, 24);
			this.buttonRfid.TabIndex = 8;
			this.buttonRfid.Text = "Enable RFID";
			this.buttonRfid.Click += new System.EventHandler(this.buttonRfid_Click);
			// 
			// buttonReview
			// 
			this.buttonReview.Location = new System.Drawing.Point(82, 268);
			this.buttonReview.Name = "buttonReview";
			this.buttonReview.Size = new System.Drawing.Size(77, 24);
			this.buttonReview.TabIndex = 7;
			this.buttonReview.Text = "Review";
			this.buttonReview.Click += new System.EventHandler(this.buttonReview_Click);
			// 
			// labelCount
			// 
			this.labelCount.ForeColor = System.Drawing.Color.Yellow;
			this.labelCount.Location = new System.Drawing.Point(98, 181);
			this.labelCount.Name = "labelCount";
			this.labelCount.Size = new System.Drawing.Size(47, 17);
			this.labelCount.Text = "0";
			// 
			// labelTitleStoreCount
			// 
			this.labelTitleStoreCount.ForeColor = System.Drawing.Color.White;
			this.labelTitleStoreCount.Location = new System.Drawing.Point(6, 181);
			this.labelTitleStoreCount.Name = "labelTitleStoreCount";
			this.labelTitleStoreCount.Size = new System.Drawing.Size(86, 17);
			this.labelTitleStoreCount.Text = "Store Count";
			// 
			// buttonId
			// 
			this.buttonId.BackColor = System.Drawing.Color.White;
			this.buttonId.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonId.ForeColor = System.Drawing.Color.Blue;
			this.buttonId.Location = new System.Drawing.Point(59, 66);
			this.buttonId.Name = "buttonId";
			this.buttonId.Size = new System.Drawing.Size(80, 20);
			this.buttonId.TabIndex = 4;
			this.buttonId.Click += new System.EventHandler(this.buttonId_Click);
			// 
			// buttonSire
			// 
			this.buttonSire.BackColor = System.Drawing.Color.White;
			this.buttonSire.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonSire.Location = new System.Drawing.Point(98, 135);
			this.buttonSire.Name = "buttonSire";
			this.buttonSire.Size = new System.Drawing.Size(128, 21);
			this.buttonSire.TabIndex = 3;
			this.buttonSire.Click += new System.EventHandler(this.buttonSire_Click);
			// 
			// panelPCCItems
			// 
			this.panelPCCItems.BackColor = System.Drawing.Color.Cyan;
			this.panelPCCItems.Controls.Add(this.labelPCCItem6);
			this.panelPCCItems.Controls.Add(this.labelPCCItem1);
			this.panelPCCItems.Controls.Add(this.labelPCCItem3);
			this.panelPCCItems.Controls.Add(this.labelPCCItem4);
			this.panelPCCItems.Controls.Add(this.labelPCCItem5);
			this.panelPCCItems.Controls.Add(this.labelPCCItem2);
			this.panelPCCItems.Location = new System.Drawing.Point(1, 199);
			this.panelPCCItems.Name = "panelPCCItems";
			this.panelPCCItems.Size = new System.Drawing.Size(238, 42);
			// 
			// labelPCCItem6
			// 
			this.labelPCCItem6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.labelPCCItem6.Location = new System.Drawing.Point(158, 21);
			this.labelPCCItem6.Name = "labelPCCItem6";
			this.labelPCCItem6.Size = new System.Drawing.Size(79, 21);
			// 
			// labelPCCItem1
			// 
			this.labelPCCItem1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.labelPCCItem1.Location = new System.Drawing.Point(0, 0);
			this.labelPCCItem1.Name = "labelPCCItem1";
			this.labelPCCItem1.Size = new System.Drawing.Size(79, 21);
			// 
			// labelPCCItem3
			// 
			this.labelPCCItem3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.labelPCCItem3.Location = new System.Drawing.Point(158, 0);
			this.labelPCCItem3.Name = "labelPCCItem3";
			this.labelPCCItem3.Size = new System.Drawing.Size(79, 21);
			// 
			// labelPCCItem4
			// 
			this.labelPCCItem4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.labelPCCItem4.Location = new System.Drawing.Point(0, 21);
			this.labelPCCItem4.Name = "labelPCCItem4";
			this.labelPCCItem4.Size = new System.Drawing.Size(79, 21);
			// 
			// labelPCCItem5
			// 
			this.labelPCCItem5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.labelPCCItem5.Location = new System.Drawing.Point(81, 21);
			this.labelPCCItem5.Name = "labelPCCItem5";
			this.labelPCCItem5.Size = new System.Drawing.Size(79, 21);
			// 
			// labelPCCItem2
			// 
			this.labelPCCItem2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.labelPCCItem2.Location = new System.Drawing.Point(79, 0);
			this.labelPCCItem2.Name = "labelPCCItem2";
			this.labelPCCItem2.Size = new System.Drawing.Size(79, 21);
			// 
			// labelSearchStatus
			// 
			this.labelSearchStatus.ForeColor = System.Drawing.Color.White;
			this.labelSearchStatus.Location = new System.Drawing.Point(146, 66);
			this.labelSearchStatus.Name = "labelSearchStatus";
			this.labelSearchStatus.Size = new System.Drawing.Size(89, 17);
			this.labelSearchStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// validateTappedIDs
			// 
			this.validateTappedIDs.Checked = true;
			this.validateTappedIDs.CheckState = System.Windows.Forms.CheckState.Checked;
			this.validateTappedIDs.ForeColor = System.Drawing.Color.White;
			this.validateTappedIDs.Location = new System.Drawing.Point(103, 25);
			this.validateTappedIDs.Name = "validateTappedIDs";
			this.validateTappedIDs.Size = new System.Drawing.Size(137, 17);
			this.validateTappedIDs.TabIndex = 0;
			this.validateTappedIDs.Text = "Validate Tapped IDs";
			// 
			// eventDatePicker
			// 
			this.eventDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.eventDatePicker.Location = new System.Drawing.Point(98, 89);
			this.eventDatePicker.Name = "eventDatePicker";
			this.eventDatePicker.Size = new System.Drawing.Size(128, 22);
			this.eventDatePicker.TabIndex = 23;
			// 
			// BatchBredEventsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.eventDatePicker);
			this.Controls.Add(this.validateTappedIDs);
			this.Controls.Add(this.labelSearchStatus);
			this.Controls.Add(this.panelPCCItems);
			this.Controls.Add(this.buttonSire);
			this.Controls.Add(this.buttonId);
			this.Controls.Add(this.labelCount);
			this.Controls.Add(this.labelTitleStoreCount);
			this.Controls.Add(this.buttonReview);
			this.Controls.Add(this.buttonRfid);
			this.Controls.Add(this.comboBoxLists);
			this.Controls.Add(this.labelCowList);
			this.Controls.Add(this.labelEidNumber);
			this.Controls.Add(this.labelEidTitle);
			this.Controls.Add(this.labelId);
			this.Controls.Add(this.bredCodeCombobox);
			this.Controls.Add(this.bredcodeLabel);
			this.Controls.Add(this.techLabel);
			this.Controls.Add(this.techCombobox);
			this.Controls.Add(this.buttonExit);
			this.Controls.Add(this.sireLabel);
			this.Controls.Add(this.DateLabel);
			this.Controls.Add(this.buttonStore);
			this.Name = "BatchBredEventsForm";
			this.Text = "Batch Bred Form";
			this.Load += new System.EventHandler(this.BatchBredEventsForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.BatchBredEventsForm_Closing);
			this.panelPCCItems.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Returns true when Store must stay disabled: no cow id, or no sire text, or a technician
		/// list that has entries but no selection. With an empty technician list no technician is
		/// required. The bred code is never checked, because its combo always has "-" selected at
		/// least.
		/// </summary>
		private bool needsMoreData()
		{
			bool noCowId = buttonId.Text.Equals(String.Empty);
			
			bool noTechnician;
			if (techCombobox.Items.Count == 0)
				noTechnician = false;
			else
				noTechnician = techCombobox.SelectedIndex == -1;
			bool incomplete = buttonId.Text.Equals(String.Empty) || buttonSire.Text.Equals(String.Empty) || noTechnician;
			bool result;
			if (noCowId) result = true;
			else result = incomplete;
		return result;
		}

		/// <summary>
		/// Static, so the spacing below holds across every instance of this form.
		/// </summary>
		private static long lastTime = 0;
		/// <summary>
		/// A DateTime tick is 100 ns, so 4 * 10,000 * 1000 = 40,000,000 ticks is four seconds.
		/// </summary>
		static long FOURSEC = 4 * (long)10000 * 1000;
		private void buttonStore_Click(object sender, System.EventArgs e)
		{
			if (needsMoreData())
			{
				Sound.Sounds.PlayIfPresent("NoNotThisCow");
				return;
			}
			if (License.getLicense().FullPermission.Equals(true))
			{
				long ticks = System.DateTime.Now.Ticks;
				// Each stored line gets a time at least four seconds after the previous one. For
				// example, two stores one second apart give the second one lastTime + 4 s, so the
				// times stay distinct and increasing.
				long now = Math.Max(ticks, lastTime + FOURSEC);
				lastTime = now;
				DateTime t = new DateTime(now);
				String scanDateField = "";
				if (herd.overhead.scanDateItem > 0)
				{
					// Item numbers are 1-based, so the definition sits at index item - 1. Type 41
					// items take their own date format.
					int itemType = herd.overhead.itemDefs[herd.overhead.scanDateItem - 1].iType;
					if (itemType != 41) scanDateField = " #" + herd.overhead.scanDateItem + "=" + Overhead.asDC305UniversalDateString(t);
					else scanDateField = " #" + herd.overhead.scanDateItem + "=" + Overhead.asType41DateString(t);
				}
				String tm = Overhead.asHiResDC305TimeString(t);
				String scanTimeField = "";
				if (herd.overhead.scanTimeItem > 0) scanTimeField = " #" + herd.overhead.scanTimeItem + "=" + tm;
				String scanMethodField = "";
				if (herd.overhead.scanMethodItem > 0)
					scanMethodField = " #" + herd.overhead.scanMethodItem + "=\"" + scMethod + "\"";
				String tech = null;
				// The technician is the text before the first space of the selected item, or all of
				// a text without one. With no selection the call throws, and tech becomes empty.
				try {tech = techCombobox.SelectedItem.ToString().Split(' ')[0].Trim();}
					catch (Exception) {}
				if (tech == null) tech = String.Empty;
				// setBredCodeList always puts "-" at index 0 and selects it. The code is the first
				// word of the entry, and "-" means no bred code.
				String bredItem = bredCodeCombobox.SelectedItem.ToString();
				int bredSpace = bredItem.IndexOf(" ");
				String bcode = 
				(bredSpace < 0 ? bredItem : bredItem.Substring(0, bredSpace)).Trim();
				String line;
				line = "ENTER #19=" + selectedEvt + " #18=" + Overhead.asDC305UniversalDateString(eventDatePicker.Value);
				// A heat (event 4) has no sire. #21 joins the technician and bred code with ".",
				// so tech "JS" with code "A" gives "JS.A", an empty tech gives ".A", and code "-"
				// gives "JS". Other events write the bred code alone to #21 and the sire text to
				// #25.
				if (selectedEvt == 4)
				{
					String code = string.Empty;
					if (!tech.Equals(string.Empty))
						code = tech;
					if (!bcode.Equals("-"))
					{
						code = code + "." + bcode;
					}
					line = line + " #21=\"" + code + "\"";
				}
				else
				{
					if (!bcode.Equals("-"))
					{
						line = line + " #21=\"" + bcode + "\"";
					}
					line = line + " #25=\"" + buttonSire.Text + "\"";
				}
				if (!tech.Equals(string.Empty))
				{
					line = line + " #89=" + tech;
				}
				// For example, event 5, sire 123, code "-", tech 7 and cow 42 give "ENTER #19=5
				// #18=<date> #25=\"123\" #89=7 ... FOR #1=42", ending in CRLF.
				String transaction = line + scanDateField + scanTimeField + scanMethodField + " FOR #1=" + cowId + "\r\n";
				countedCows[cowId] = true;
				labelCount.Text = countedCows.Count.ToString();
				Prevayler.Transaction.persistAsTxt(transaction);
				buttonId.Text = "";
				labelEidNumber.Text = "";
				labelSearchStatus.Text = "";
				labelSearchStatus.BackColor = labelEidNumber.BackColor;

				// Clearing the cow and disabling Store means each stored line needs a fresh scan.
				cowId = 0;
				buttonStore.Enabled = false;
				Sound.Sounds.PlayIfPresent("ChaChing");
			}
			else
			{
				Sound.Sounds.PlayIfPresent("NoNotThisCow");
				Translation.MsgBox.Show(Translation.Translator.XL2("Needs write license"), Translation.Translator.XL2("Exception"));
			}
		}


		private void BatchBredEventsForm_Load(object sender, System.EventArgs e)
		{
		}

		private void buttonExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		public Herd getHerd()
		{
			return herd;
		}

		/// <summary>
		/// Resets the form for a herd: it clears the cow, the count and the sire, sets the date to
		/// today and the event to 5, and disables Store until a cow and a sire are chosen again.
		/// </summary>
		public void putHerd(Herd herd)
		{
			this.herd = herd;
			buttonId.Text = "";
			cowId = 0;
			labelEidNumber.Text = "";
			countedCows = new Hashtable();
			labelCount.Text = (countedCows.Count).ToString();
			setTechList(herd.overhead.techList);
			setBredCodeList(herd.overhead.bredcodeList);

			eventDatePicker.Value = Overhead.dateForDays(Overhead.Today);

			selectedEvt = 5;
			buttonSire.Text = "";
			buttonStore.Enabled = false;
			FileInfo fi = new FileInfo(herd.getFileName());
			// StorageCard.AssertDirectory is called on the Lists directory before its XML and WRK
			// files are read.
			DirectoryInfo di = new DirectoryInfo(NativeMethods.hostPath(
				fi.DirectoryName + '\\' +
				herd.overhead.herdId + "\\Lists"));
			StorageCard.AssertDirectory(di);
			FileInfo[] xmlFiles = di.GetFiles("*.XML");
			ArrayList listFiles = new ArrayList();
			listFiles.AddRange(xmlFiles);
			System.IO.FileInfo[] wrkFiles = di.GetFiles("*.WRK");
			listFiles.AddRange(wrkFiles);
			System.Collections.ArrayList listPaths = new ArrayList();
			for (int i = 0; i < listFiles.Count; i++)
			{
				System.IO.FileInfo listFile = (System.IO.FileInfo)listFiles[i];
				listPaths.Add(listFile.FullName);
			}
			listPaths.Sort();
			comboBoxLists.Items.Clear();
			// Index 0 is always "ALL". Then come the list files sorted by full path. Selecting
			// index 0 runs comboBoxLists_SelectedIndexChanged, which sets cows to null.
			comboBoxLists.Items.Add("ALL");
			for (int j = 0; j < listPaths.Count; j ++)
			{
				comboBoxLists.Items.Add(new CommandFile((String)listPaths[j]));
			}
			comboBoxLists.SelectedIndex = 0;
		}

		/// <summary>
		/// Entry 0 of techs is skipped. With a null or empty list the combo stays empty, and
		/// needsMoreData then no longer asks for a technician.
		/// </summary>
		public void setTechList(ArrayList techs)
		{
			techCombobox.Items.Clear();
			if (techs == null || techs.Count == 0) return;
			// The second Clear has no effect, because the list was already emptied above.
			// Entry 0 is the list's header.
			techCombobox.Items.Clear();
			for (int j = 1; j < techs.Count; j ++)
			{
				techCombobox.Items.Add(techs[j]);
			}
		}

		/// <summary>
		/// "-" always comes first and is selected, so Store always finds a selected bred code. As
		/// with technicians, entry 0 of codes is skipped.
		/// </summary>
		public void setBredCodeList(ArrayList codes)
		{
			bredCodeCombobox.Items.Clear();
			bredCodeCombobox.Items.Add("-");
			if (codes != null && codes.Count != 0)
			{
				for (int j = 1; j < codes.Count; j ++)
				{
					bredCodeCombobox.Items.Add(codes[j]);
				}
			}
			bredCodeCombobox.SelectedIndex = 0;
		}

		private void buttonRfid_Click(object sender, System.EventArgs e)
		{
			try
			{
				MainForm.instance.getCowCard().enableRFID();
			}
			catch (Exception ef)
			{
				Translation.MsgBox.Show(Translation.Translator.XL2(ef.Message), 
					Translation.Translator.XL2("Warning"));
			}
		}
		

		/// <summary>
		/// Choosing "ALL" accepts any id and enables the tapped-id check. Choosing a file loads its
		/// contents; element 0 is a header table whose "cows" entry becomes the sorted id list.
		/// Each change clears the search status.
		/// </summary>
		private void comboBoxLists_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (comboBoxLists.SelectedIndex == -1) return;

			cowFound = false;
			labelSearchStatus.BackColor = Color.SteelBlue;
			labelSearchStatus.Text = "";

			if (comboBoxLists.SelectedIndex == 0)
			{
				cows = null;
				validateTappedIDs.Enabled = true;
			}
			else
			{
				validateTappedIDs.Enabled = false;
				String selectedText = 
					comboBoxLists.SelectedItem.ToString();
				FileInfo fi = new FileInfo(herd.getFileName());
				DirectoryInfo di = new DirectoryInfo(
					fi.DirectoryName + '\\' +
					herd.overhead.herdId + "\\Lists");
				ArrayList listContents = (ArrayList) ObjectSerializer.xmlEnvelopeDeserialize
					(((CommandFile)comboBoxLists.SelectedItem).fullName);
				Hashtable listHeader = (Hashtable) listContents[0];
				cows = (ArrayList)listHeader["cows"];
				cows.Sort();
			}

		}

		public void setEid(long eid)
		{
			labelEidNumber.Text = eid.ToString();
		}

		/// <summary>
		/// scMethod "T" marks an id tapped in by hand. Other values come from scanning. cowId is
		/// set from the herd lookup when it succeeds, and otherwise it is parsed from shortId.
		/// </summary>
		public void processScan(String shortId, String scMethod)
		{
			CowRecord cowRec = null;
			try
			{
				// getCow throws CowCacheException for an unknown id. cowRec then stays null, and
				// cowId is set further down.
				cowRec = herd.getCow(shortId);
				herd.logCow(scMethod, cowRec.intId);
				cowId = cowRec.intId;
			}
			catch (CowCacheException)
			{
			}
			this.scMethod = scMethod;
			buttonId.Text = shortId;

			System.Drawing.Color notInHerdColor = Color.Red;
			System.Drawing.Color foundColor = Color.Green;
			if (cows == null)
			{
				cowFound = (cowRec!=null);
				if (!cowFound)
				{
					labelSearchStatus.Text = "Cow Not Found";
					labelSearchStatus.BackColor = notInHerdColor;

					// The confirm dialog appears only for tapped ids while the box is checked. Its
					// default button is No, which clears the id and returns.
					if(scMethod.Equals("T") && validateTappedIDs.Checked)
					{
						DialogResult result;
						result = MessageBox.Show("Cow " + shortId + " is not in the herd!\n" +
							"Do you want to continue with the transaction?",
							"Cow Not Found",
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button2);

						if(result.Equals(DialogResult.No))
						{
							buttonId.Text = "";
							cowId = 0;
							buttonStore.Enabled = false;
							return;
						}
					}
					// Int32.Parse throws if an id not found in the herd is not a whole number.
					cowId = Int32.Parse(shortId);
				}
				else
				{
					labelSearchStatus.Text = "Cow In Herd";
					labelSearchStatus.BackColor = foundColor;
				}
			}				
			else
			{
				// With a list selected, an id outside the list stops here and is cleared, so
				// Store cannot store it. List ids may be strings or ints.
				cowFound = cows.Contains(shortId) || (cowRec != null && cows.Contains(cowRec.intId)) || cows.Contains(WorklistUtils.cowKey(shortId));
				if (!cowFound)
				{
					buttonId.Text = "";
					cowId = 0;
					buttonStore.Enabled = false;
					labelSearchStatus.Text = "Cow Not In List";
					labelSearchStatus.BackColor = notInHerdColor;
					Sound.Sounds.PlayIfPresent("NoNotThisCow");
					return;
				}
				else
				{
					// An id found in the list but not in the herd gets its cowId from the id text,
					// so the same parse rule applies.
					if (cowRec == null) cowId = Int32.Parse(shortId);
					labelSearchStatus.Text = "Cow In List";
					labelSearchStatus.BackColor = foundColor;
				}
			}
			// Six empty strings, so the PCC labels are blanked when there is no record or the
			// lookup fails.
			String[] pccResult = new String[6];
			for (int i=0; i<pccResult.Length; i++)
			{
				pccResult[i] = string.Empty;
			}
			// Any exception, including one from Overhead.getPCCItems, ends with a "Cow Not Found"
			// status.
			try
			{
				if (herd != null)
				{
					if (cowRec != null)
					{
						labelSearchStatus.Text = cows == null ? "Cow In Herd" : "Cow In List";
						labelSearchStatus.BackColor = foundColor;
						Sound.Sounds.PlayIfPresent("CowFound");
						pccResult = Overhead.getPCCItems(cowRec);
					}
					else
					{
						labelSearchStatus.Text = "Cow Not Found";
						labelSearchStatus.BackColor = notInHerdColor;
						Sound.Sounds.PlayIfPresent("CowNotFound");
					}
				}
			}
			catch (Exception)
			{
				labelSearchStatus.Text = "Cow Not Found";
				labelSearchStatus.BackColor = notInHerdColor;
				Sound.Sounds.PlayIfPresent("CowNotFound");
			}
			if (needsMoreData())
			{
				buttonStore.Enabled = false;
			}
			else
			{
				buttonStore.Enabled = true;
			}
			// Labels 1 to 3 form the top row of the panel and 4 to 6 the bottom row, left to
			// right, matching pccResult indexes 0 to 5.
			Label[] labelsPCC = new Label[6];
			labelsPCC[0] = labelPCCItem1;
			labelsPCC[1] = labelPCCItem2;
			labelsPCC[2] = labelPCCItem3;
			labelsPCC[3] = labelPCCItem4;
			labelsPCC[4] = labelPCCItem5;
			labelsPCC[5] = labelPCCItem6;
			foreach (Label label in labelsPCC)
			{
				label.Text = pccResult[Array.IndexOf(labelsPCC, label)];
			}


		}

		private void BatchBredEventsForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// Returns quietly if the Batch directory does not exist. If the user accepts the edit, the
		/// chosen TXT file is moved to the path from getTodaysBatchBak, and the edited lines are
		/// written to a new file at the original path. Otherwise the file is left as it was.
		/// </summary>
		private void buttonReview_Click(object sender, System.EventArgs e)
		{
			FileInfo fi = new FileInfo(herd.getFileName());
			String batchDir = NativeMethods.hostPath(fi.DirectoryName + '\\' + herd.overhead.herdId + '\\' + "Batch");
			DirectoryInfo di = new DirectoryInfo(batchDir);
			if (!di.Exists) return;
			FileInfo[] batchFiles = di.GetFiles("*.TXT");
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.setFiles(batchFiles);
			openFileDialog.ShowDialog();
			FileInfo selectedFileInfo = openFileDialog.selectedFileInfo;

			openFileDialog.Dispose();
			if (selectedFileInfo == null) return;

			//open the file read only
			StreamReader streamReaderWorkFile = selectedFileInfo.OpenText();
			String line = null;

			ArrayList lines = new ArrayList();
			while ((line = streamReaderWorkFile.ReadLine()) != null)
			{
				lines.Add(line);
			}
			streamReaderWorkFile.Close();

			EditListForm editListForm = new EditListForm();
			editListForm.setList(lines);
			editListForm.ShowDialog();
			if (editListForm.accepted)
			{
			ArrayList editedLines = editListForm.getList();
				String batchPath = selectedFileInfo.FullName;
				String backupPath = Prevayler.Transaction.getTodaysBatchBak();

				selectedFileInfo.MoveTo(backupPath);
				FileInfo newFile = new FileInfo(batchPath);
				StreamWriter sw = newFile.CreateText();

				for (int i=0; i<editedLines.Count; i++)
				{
					sw.WriteLine(editedLines[i].ToString());
				}
				sw.Close();
			}
			editListForm.Dispose();
		}

		/// <summary>
		/// Keeps the Store button in step with needsMoreData whenever the technician changes.
		/// </summary>
		private void techCombobox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (needsMoreData())
			{
				buttonStore.Enabled = false;
			}
			else
			{
				buttonStore.Enabled = true;
			}
		}

		/// <summary>
		/// The bred code itself is not checked by needsMoreData, so this only refreshes Store for
		/// the other fields.
		/// </summary>
		private void bredCodeCombobox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (needsMoreData())
			{
				buttonStore.Enabled = false;
			}
			else
			{
				buttonStore.Enabled = true;
			}
		}

		/// <summary>
		/// Prompts again until the id passes isValidId or comes back empty, which counts as cancel.
		/// Accepted ids go to processScan as tapped ("T").
		/// </summary>
		private void buttonId_Click(object sender, System.EventArgs e)
		{
			String id = null;
			bool canceled = false, valid = false;
			while (!valid)
			{
				id = MainForm.instance.cowCard.getPromptedId();
				canceled = id.Equals("");
				valid = herd.overhead.isValidId(id) || canceled;
			}
			if (!canceled)
				processScan(id, "T");
		}

		/// <summary>
		/// "Heat Only" (translated) or any casing of "HEAT" makes the event a heat (4) with sire
		/// text "HEAT"; any other id makes it a breeding (5) with that sire. Cancel leaves the
		/// event and sire as they were.
		/// </summary>
		private void buttonSire_Click(object sender, System.EventArgs e)
		{
			InitSireIDForm sireForm = new InitSireIDForm();
			sireForm.cowId = cowId;
			sireForm.SortedSireList = sortedSireList;
			sireForm.SiresQuickList = siresQuickList;
			sireForm.ShowDialog();
			String id = sireForm.getId();
			bool canceled = sireForm.canceled;
			if (!canceled)
			{
				if (id.Equals(Translation.Translator.XL2("Heat Only")) || id.Trim().ToUpper().Equals("HEAT"))
				{
					selectedEvt = 4;
					buttonSire.Text = "HEAT";
				}
				else
				{
					selectedEvt = 5;
					buttonSire.Text = id;
				}
				if (needsMoreData())
				{
					buttonStore.Enabled = false;
				}
				else
				{
					buttonStore.Enabled = true;
				}
			}
			sireForm.Dispose();
		}
	}
}
