/*
 * Holds one event entry for a cow, stamped with the current clock time and the date Overhead gives
 * for today.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Xml.Serialization;
using BRINENOR;

namespace CowCardAxim {
	/// <summary>
	/// Summary description for VetEvent.
	/// </summary>
	public class VetEvent {

		public int CowId;
		public DateTime currentTime;
		public DateTime selectedDate;
		public DateTime enteredTimeStamp;
		public string remark;
		public int selectedEvt;
		public string evtTech;
		public string remark2 = "";
		public string remark3 = "";

		/// <summary>
		/// cowId must parse as an integer, and each remark must be non-null because Trim is called
		/// on it.
		/// </summary>
		public VetEvent(string cowId, string remark, string remark2, string remark3, int evtCode, string evtTech) {
			this.CowId = int.Parse(cowId);
			currentTime = DateTime.Now;
			selectedDate = Overhead.dateForDays(Overhead.Today);
			enteredTimeStamp = currentTime;
			this.remark = remark.Trim();
			this.remark2 = remark2.Trim();
			this.remark3 = remark3.Trim();
			// A remark that is blank after trimming, such as "  ", is stored as "_".
			if(this.remark.Equals("")) {
				this.remark = "_";
			}
			if(this.remark2.Equals("")) {
				this.remark2 = "_";
			}
			if(this.remark3.Equals("")) {
				this.remark3 = "_";
			}
			selectedEvt = evtCode;
			this.evtTech = evtTech;
		}
	}
}
