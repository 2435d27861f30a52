using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace CowCardAxim
{
	/// <summary>
	/// The cow card: the herd, the current cow and her pen, the id prompt, and the RFID reader
	/// whose scans go to the open form, or else to the queue of cows MainForm works through.
	/// </summary>
	public class CowCard
	{
		public Herd herd;
		public CowRecord cowRecord;
		public int assignedPen;
		/// <summary>
		/// QueuedCow ids waiting to be shown; a cow already waiting is not queued twice.
		/// </summary>
		public Queue queue = new Queue();

		private Serial.RFIDPort rfid;

		/// <summary>
		/// A cow id from the keypad; "" when nothing was entered. When the id is one cow's id and
		/// the end of another cow's EID (the number on her tag), the user picks one.
		/// </summary>
		public string getPromptedId()
		{
			string id = prompt(Translation.Translator.XL2("Cow ID"));
			if (id.Equals("") || herd == null)
				return id;
			Hashtable matches = new Hashtable();
			int eidItem = herd.overhead.itemNumber("EID");
			foreach (CowRecord cow in getCows())
			{
				string eid = cow.getItemAsString(eidItem);
				if (cow.id.Equals(id) || (eid.Length > 0 && eid.EndsWith(id)))
					matches[cow.id] = cow.id + "  " + Translation.Translator.XL2("Pen") + " " +
						cow.getItemAsString(Overhead.NPEN) + "  " + eid;
			}
			if (matches.Count < 2)
				return id;
			PickCowForm pcf = new PickCowForm();
			pcf.setList(matches);
			pcf.ShowDialog();
			id = pcf.getId();
			pcf.Dispose();
			return (id == null) ? "" : id;
		}

		private string prompt(string label)
		{
			InitNumberForm inf = new InitNumberForm();
			inf.setLabel(label);
			inf.ShowDialog();
			string id = inf.getText().Trim();
			inf.Dispose();
			return id;
		}

		/// <summary>
		/// Every cow of the herd file.
		/// </summary>
		public ArrayList getCows()
		{
			ArrayList cows = new ArrayList();
			byte[] file = File.ReadAllBytes(herd.getFileName());
			int size = herd.overhead.blockSize;
			for (int at = 0; at + size <= file.Length; at += size)
			{
				byte[] block = new byte[size];
				Array.Copy(file, at, block, 0, size);
				CowRecord cow = new CowRecord(herd.overhead, block);
				if (cow.intId != 0)
					cows.Add(cow);
			}
			return cows;
		}

		/// <summary>
		/// Starts the reader on the port of the settings (MainForm.rfidPort). Throws with a message
		/// for the user when the port cannot be opened.
		/// </summary>
		public void enableRFID()
		{
			if (rfid != null)
				return;
			rfid = new Serial.RFIDCommPort(MainForm.rfidPort);
			rfid.DataReceived += new Serial.RFIDPort.CommEvent(rfid_DataReceived);
			rfid.ComClosed += new Serial.RFIDPort.CommClosedEvent(rfid_ComClosed);
			try
			{
				rfid.Open();
			}
			catch (Exception e)
			{
				rfid = null;
				throw new Exception(Translation.Translator.XL2("RFID reader not found") + ": " +
					MainForm.rfidPort + " " + e.Message);
			}
		}

		public void disableRFID()
		{
			if (rfid != null)
				rfid.Close();
			rfid = null;
		}

		private void rfid_ComClosed()
		{
			rfid = null;
		}

		private void rfid_DataReceived()
		{
			Serial.RFIDPort port = rfid;
			if (port != null)
				MainForm.instance.BeginInvoke(new EidHandler(processEid), new object[] {port.getEid()});
		}

		private delegate void EidHandler(long eid);

		/// <summary>
		/// Hands a scanned EID to the newest open form that takes scans; with none, the cow is
		/// queued for the cow card. A tag the herd does not know is given a cow id from the
		/// keypad and stored as a NewCow.
		/// </summary>
		public void processEid(long eid)
		{
			Form target = null;
			for (int i = Application.OpenForms.Count - 1; i >= 0 && target == null; i--)
			{
				Form f = Application.OpenForms[i];
				if (f is BatchBredEventsForm || f is BreedingGridForm || f is CalfForm)
					target = f;
			}
			if (target is CalfForm)
			{
				((CalfForm) target).processScan(eid.ToString());
				return;
			}
			if (herd == null)
				return;
			string shortId = herd.getIdFromEid(eid.ToString());
			if (shortId == null)
			{
				shortId = prompt(Translation.Translator.XL2("New EID") + " " + eid);
				if (shortId.Equals(""))
					return;
				herd.addEid(eid.ToString(), shortId);
				Prevayler.Transaction.persistAsXml(new string[] {"id", "eid", "ObjectType"},
					new object[] {shortId, eid.ToString(), "NewCow"});
			}
			if (target is BatchBredEventsForm)
			{
				((BatchBredEventsForm) target).setEid(eid);
				((BatchBredEventsForm) target).processScan(shortId, "R");
			}
			else if (target is BreedingGridForm)
			{
				((BreedingGridForm) target).processScan(shortId, "R");
			}
			else
			{
				QueuedCow qc = new QueuedCow(shortId, true);
				if (!queue.Contains(qc))
					queue.Enqueue(qc);
				MainForm.instance.workQueue();
			}
		}
	}
}
