/*
 * Holds one stall's row of a turn as strings: stall, cow, weight, sample, pen, timestamp, event
 * remark and sick code. Assigning Weight stamps timestamp with the current time, but the
 * constructor keeps the timestamp it is given.
 */
using System;

namespace PocketTester
{
	/// <summary>
	/// Summary description for StallTurn.
	/// </summary>
	public class StallTurn
	{
		private string stall;
		private string cow;
		private string weight;
		private string sample;
		private string pen;
		public string timestamp;
		private string sickCode;

		private bool validatedWeight;

		public StallTurn()
		{}

		public StallTurn(string stall, string cow, string weight, string sample, string pen, string timeStamp, string eventRemark, string sickCode)
		{
			this.stall = stall;
			this.cow = cow;
			this.weight = weight;
			this.sample = sample;
			this.pen = pen;
			this.timestamp = timeStamp;
			this.eventRemark = eventRemark;
			this.sickCode = sickCode;
			// Marks the weight validated only when one was supplied, so "" gives false; a null
			// weight makes Equals throw.
			this.validatedWeight = !weight.Equals(string.Empty);
		}

		public string Stall
		{
			get{return stall;}
			set{this.stall = value;}
		}

		public string Cow
		{
			get{return cow;}
			set{this.cow = value;}
		}

		public string Weight
		{
			get{ return weight;}
			// Every assignment stamps the time again, even with an unchanged or empty value.
			set{this.weight = value; this.timestamp = System.DateTime.Now.ToString();}
		}

		public string Sample
		{
			get{ return sample;}
			set{this.sample = value;}
		}

		public string Pen
		{
			get{ return pen;}
			set{this.pen = value;}
		}

		public string SickCode
		{
			get{ return this.sickCode;}
			set{this.sickCode = value;}
		}

		public bool ValidatedWeight
		{
			get{return validatedWeight;}
			set{this.validatedWeight = value;}
		}

		/// <summary>
		/// MilkTestModel's row insert and delete reach this field by the name "eventRemark", so
		/// renaming it breaks them.
		/// </summary>
		public string eventRemark = "";
	}
}
