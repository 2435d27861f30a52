using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Nwc.XmlRpc;
using Translation;

namespace CowCardAxim
{
	/// <summary>
	/// Enter an event for the current cow: the one entry that stores every cow event. It offers the
	/// herd's entryEventsList; when protocols apply to the event for her lactation one must be
	/// picked. ABORT, PREV and FRESH take their details from AbortForm, PrevForm and CalfForm. The
	/// event is stored as a VetEvent transaction and kept calves as NewCow transactions; a cow of
	/// the open command list is marked done there.
	/// </summary>
	public class EntryForm : System.Windows.Forms.Form
	{
		private Label labelCow, labelEvent, labelProtocol, labelRemark, labelTech;
		private ComboBox comboBoxEvent, comboBoxProtocol, comboBoxTech;
		private TextBox textBoxRemark;
		private Button buttonStore, buttonCancel;
		private CowRecord cowRecord;
		public bool stored;

		/// <summary>
		/// The command list opened from Command Lists (cows by id, with the event done as state) and
		/// its file; null when none is open.
		/// </summary>
		public static PenTree todoList;
		public static string todoListPath;

		public EntryForm(CowRecord cowRecord)
		{
			InitializeComponent();
			this.cowRecord = cowRecord;
			Overhead overhead = cowRecord.overhead;
			labelCow.Text = Translator.XL2("Cow") + " " + cowRecord.id + "  " + Translator.XL2("Lact") + " " +
				cowRecord.getItemAsString(Overhead.NLACT);
			if (todoList != null && todoList.getListCow(cowRecord.intId) != null)
				labelCow.Text += "\r\n" + System.IO.Path.GetFileName(todoListPath) + ": " +
					Translator.XL2(todoList.getListCow(cowRecord.intId).Done ? "done" : "to do");
			foreach (object evt in overhead.entryEventsList)
				comboBoxEvent.Items.Add(new VetChoice((int)evt, "~", overhead.eventDescriptionList));
		}

		private void comboBoxEvent_SelectedIndexChanged(object sender, EventArgs e)
		{
			VetChoice vc = (VetChoice)comboBoxEvent.SelectedItem;
			int evt = (int)vc.eventCode;
			textBoxRemark.Text = vc.remark.ToString();

			comboBoxTech.Items.Clear();
			string[] techs = cowRecord.overhead.eventTechs == null ? null : cowRecord.overhead.loadEventTechs(evt, 0);
			if (techs != null)
				comboBoxTech.Items.AddRange(techs);
			comboBoxTech.Visible = labelTech.Visible = techs != null;

			comboBoxProtocol.Items.Clear();
			bool needsProtocol = CowEventHelper.CowEventForLactationRequiresProtocol(cowRecord, evt);
			if (needsProtocol)
			{
				int lact = cowRecord.getItemAsNumber(Overhead.NLACT);
				foreach (Protocols.Protocol p in cowRecord.overhead.protocolMap.getProtocolsForEvent(evt))
					if (p.AllowedForLactation(lact))
						comboBoxProtocol.Items.Add(p);
			}
			comboBoxProtocol.Visible = labelProtocol.Visible = needsProtocol;
			buttonStore.Enabled = true;
		}

		private void buttonStore_Click(object sender, EventArgs e)
		{
			VetChoice vc = (VetChoice)comboBoxEvent.SelectedItem;
			if (comboBoxProtocol.Visible && comboBoxProtocol.SelectedItem == null)
			{
				MsgBox.Show(Translator.XL2("Select a protocol"), Translator.XL2("Protocol"));
				return;
			}
			string protocol = comboBoxProtocol.Visible ? ((Protocols.Protocol)comboBoxProtocol.SelectedItem).Description : "";
			string tech = comboBoxTech.SelectedItem == null ? "" : comboBoxTech.SelectedItem.ToString().Split(' ')[0];
			stored = storeEvent(cowRecord, (int)vc.eventCode, textBoxRemark.Text, protocol, tech);
			if (stored)
				Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The event called eventName in the herd's eventDescriptionList, for the cow: the Abort,
		/// Prev/DCC and Calf items.
		/// </summary>
		public static bool enter(CowRecord cow, string eventName)
		{
			int evt = cow.overhead.eventDescriptionList.IndexOf(eventName);
			if (evt < 0)
			{
				MsgBox.Show(Translator.XL2("This herd has no event") + " " + eventName, Translator.XL2("Event"));
				return false;
			}
			return storeEvent(cow, evt, "", "", "");
		}

		/// <summary>
		/// Stores one event for the cow; ABORT, PREV and FRESH first ask for their details and store
		/// nothing when that form is cancelled. False when nothing was stored.
		/// </summary>
		public static bool storeEvent(CowRecord cow, int evt, string remark, string remark2, string tech)
		{
			string remark3 = "";
			CalfForm cf = null;
			string name = cow.overhead.eventDescriptionList[evt].ToString().Trim();
			if (name.Equals("ABORT"))
			{
				AbortForm af = new AbortForm(true);
				af.SetCowRecord(cow);
				af.setTechList(evt);
				af.ShowDialog();
				if (!af.store)
				{
					af.Dispose();
					return false;
				}
				remark = af.remark;
				remark2 = af.getReproCode().ToString();
				if (af.tech != null) tech = af.tech;
				af.Dispose();
			}
			else if (name.Equals("PREV"))
			{
				PrevForm pf = new PrevForm(true);
				pf.SetCowRecord(cow);
				pf.setTechList(evt);
				pf.ShowDialog();
				pf.Dispose();
				if (!pf.store)
					return false;
				remark = pf.remark;
				if (pf.tech != null) tech = pf.tech;
			}
			else if (name.Equals("FRESH"))
			{
				cf = new CalfForm();
				cf.setOverhead(cow.overhead);
				cf.ShowDialog();
				cf.Dispose();
				if (!cf.store)
					return false;
				remark3 = cf.getCalfInfo();
			}
			Prevayler.Transaction.persistAsXml(new VetEvent(cow.id, remark, remark2, remark3, evt, tech));
			if (cf != null)
			{
				storeCalf(cf, cf.calf1Result, cf.calf1ID, cf.calf1EID);
				storeCalf(cf, cf.calf2Result, cf.calf2ID, cf.calf2EID);
			}
			if (todoList != null && todoList.getListCow(cow.intId) != null)
			{
				todoList.setVetCheck(cow.intId, evt, remark);
				ArrayList entry = new ArrayList(new object[] {cow.intId, DateTime.Now, Services.herd.currentPen, "T", true});
				ObjectSerializer.xmlEnvelopeAppend(entry, todoListPath);
				Archive.updateCowCardFile(entry, todoListPath);
			}
			return true;
		}

		/// <summary>
		/// A kept calf with an id becomes a NewCow; her EID, if any, is known to the herd from now.
		/// </summary>
		static void storeCalf(CalfForm cf, int result, int id, string eid)
		{
			if (!cf.isAdd(result) || id == 0)
				return;
			if (eid.Length > 0)
				Services.herd.addEid(eid, id.ToString());
			Prevayler.Transaction.persistAsXml(new string[] {"id", "eid", "ObjectType"},
				new object[] {id.ToString(), eid, "NewCow"});
		}

		/// <summary>
		/// Opens a command list (Lists\*.XML|*.WRK) as the list whose cows are marked done as their
		/// events are entered, with the cows already done in it.
		/// </summary>
		public static void openList(string path)
		{
			ArrayList al = (ArrayList)ObjectSerializer.xmlEnvelopeDeserialize(path);
			todoList = new PenTree((ArrayList)((Hashtable)al[0])["cows"], Services.herd, new ArrayList(),
				new object[] {"Event", "Remark"});
			todoListPath = path;
			foreach (DictionaryEntry d in WorklistUtils.replay(al))
				if (todoList.getListCow(d.Key) != null)
					todoList.getListCow(d.Key).markAsDone((bool)d.Value);
		}

		/// <summary>
		/// Asks for the value of an expert or add command and writes "command value" to today's batch
		/// file. An invalid value is asked again; an empty one writes nothing.
		/// </summary>
		public static void storeCommand(string command, IInitBatchItemForm valueForm)
		{
			while (true)
			{
				valueForm.ShowDialog();
				string value = valueForm.getText().Trim();
				if (value.Equals(""))
					return;
				// item type 0: a value 0-255, or a picklist of them such as 2;3;8
				if (valueForm.isValid(0, value))
				{
					Prevayler.Transaction.persistAsTxt(command + " " + value + "\r\n");
					return;
				}
				MsgBox.Show(Translator.XL2("Invalid value") + ": " + value, Translator.XL2("Error"));
			}
		}

		private Label label(string text, int y)
		{
			Label l = new Label();
			l.ForeColor = Color.White;
			l.Location = new Point(2, y);
			l.Size = new Size(236, 16);
			l.Text = Translator.XL2(text);
			Controls.Add(l);
			return l;
		}

		private ComboBox combo(int y)
		{
			ComboBox c = new ComboBox();
			c.DropDownStyle = ComboBoxStyle.DropDownList;
			c.Location = new Point(2, y);
			c.Size = new Size(236, 22);
			Controls.Add(c);
			return c;
		}

		private Button button(string text, int x, EventHandler click)
		{
			Button b = new Button();
			b.Location = new Point(x, 264);
			b.Size = new Size(72, 24);
			b.Text = Translator.XL2(text);
			b.Click += click;
			Controls.Add(b);
			return b;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = Color.SteelBlue;
			this.ClientSize = new Size(240, 294);
			this.ControlBox = false;
			this.Text = Translator.XL2("Enter Event");
			this.labelCow = label("", 2);
			this.labelCow.Font = new Font("Tahoma", 10F, FontStyle.Bold);
			this.labelCow.Size = new Size(236, 34);
			this.labelEvent = label("Event", 38);
			this.comboBoxEvent = combo(54);
			this.comboBoxEvent.SelectedIndexChanged += new EventHandler(this.comboBoxEvent_SelectedIndexChanged);
			this.labelProtocol = label("Protocol", 82);
			this.comboBoxProtocol = combo(98);
			this.labelRemark = label("Remark", 126);
			this.textBoxRemark = new TextBox();
			this.textBoxRemark.Location = new Point(2, 142);
			this.textBoxRemark.Size = new Size(236, 22);
			this.Controls.Add(this.textBoxRemark);
			this.labelTech = label("Technician", 170);
			this.comboBoxTech = combo(186);
			this.buttonCancel = button("Cancel", 8, new EventHandler(this.buttonCancel_Click));
			this.buttonStore = button("Store", 160, new EventHandler(this.buttonStore_Click));
			this.buttonStore.Enabled = false;
			this.labelProtocol.Visible = this.comboBoxProtocol.Visible = false;
			this.labelTech.Visible = this.comboBoxTech.Visible = false;
			this.ResumeLayout(false);
		}
	}
}
