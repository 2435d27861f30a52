using System;
using System.Collections;
using System.ComponentModel;

namespace CowCardAxim
{
	public class PenTree
	{
		public Hashtable penIndex;
		public ArrayList orderedDoneList;
		public Herd herd;
		public object[] queryItems;
		public IList items;

		public ArrayList headers;
		public PropertyDescriptorCollection propertyDescriptorCollection;

		public PenTree(IList cowIds,Herd herd,IList items,object[] queryItems)
		{
			this.herd = herd;
			this.queryItems = queryItems;
			this.items = items;

			orderedDoneList = new ArrayList(cowIds.Count);
			penIndex = new Hashtable();
			PenTable all = new PenTable();
			// The "" and "Other" keys hold a plain string, not a PenTable, so the per-pen list
			// methods fail the cast on them and return an empty list.
			penIndex.Add("","");	// Null Pen
			penIndex.Add("ALL",all);
			penIndex.Add("Other","");

			herd.batchOpen();
			try{
				// go through each cow and add it to its pen and ALL pen
				for(int i=0;i<cowIds.Count;i++)
				{
					try{
						object cowId = cowIds[i];
						// An id that converts to int is kept as a boxed int, so pen lookups and
						// PenComparer treat it as a number; otherwise the original object is used.
						try {cowId = System.Convert.ToInt32(cowId);}
						catch(Exception){}
						CowRecord cow = herd.batchGetCow(cowId.ToString(),herd.overhead.blockSize);
						int pen = cow.getItemAsNumber(Overhead.NPEN);
						object[] values = new object[items.Count];
						for(int j=0;j<items.Count;j++)
						{
							values[j] = cow.getItemAsString((int)items[j]);
						}
						
						ListCow listCow = new ListCow(cowId,values,queryItems == null ? 0 : queryItems.Length);

						all.Add(cowId,listCow);
						// Pen numbers are boxed ints, and Hashtable matches them by value, so
						// every cow with pen 12 lands in the same table.
						if(!penIndex.ContainsKey(pen))
						{
							PenTable newPen = new PenTable();
							penIndex.Add(pen,newPen);
						}
						((PenTable)penIndex[pen]).Add(cowId,listCow);

					}catch(CowCacheException){;}
				}

				int cols = items.Count;
				if(queryItems != null)
					cols += queryItems.Length;

				headers = new ArrayList();
				headers.Add("ID");
				for(int i=0;i<items.Count;i++)
				{
					// Item numbers are 1-based while itemDefs is 0-based, so item 5 reads
					// itemDefs[4].
					int item = (int)items[i]-1;
					string name = herd.overhead.itemDefs[item].name;
					if(!headers.Contains(name))
					{
						headers.Add(name);
					}
					else
					{
						// A repeated item name gets its loop index appended, for example a second
						// "PEN" at i=3 becomes "PEN3", so every item keeps its own column;
						// repeated query names are skipped instead.
						headers.Add(name+i);
					}
				}

				if(queryItems != null)
				{
					for(int i=0;i<queryItems.Length;i++)
					{
						string name = queryItems[i].ToString();
						if(!headers.Contains(name))
						{
							headers.Add(name);
						}
					}
				}
				
			}finally{
				// This runs even if reading headers throws, so batchOpen is always paired with a
				// close.
				herd.batchClose();
			}
		
			// how many columns?
			int ncols = headers.Count;


			// Build a property description collection to define columns when needed
			PropertyDescriptor[] descriptors = new PropertyDescriptor[ncols];
			for(int i=0;i<ncols;i++)
			{
				// Descriptor i describes headers[i], and index 0 is the "ID" column.
				descriptors[i] = new DC305CowListPropertyDescriptor(this,i);
			}
			propertyDescriptorCollection = new PropertyDescriptorCollection(descriptors);
		}

		public ListCow markCow(object cowId,bool done)
		{
			ListCow listCow = getListCow(cowId);
			listCow.markAsDone(done);
			updateOrderedDoneList(listCow);
			return listCow;
		}

		public ListCow toggleCow(object cowId)
		{
			ListCow listCow = getListCow(cowId);
			listCow.markAsDone(!listCow.Done);
			updateOrderedDoneList(listCow);
			return listCow;
		}

		public ListCow setVetCheck(object cowId,int eventCode,string remark)
		{
			ListCow listCow = getListCow(cowId);
			object[] done = new object[]{eventCode,remark};
			listCow.markAsDone(done);
			updateOrderedDoneList(listCow);
			return listCow;
		}
		
		public ListCow getListCow(object cowid)
		{
			PenTable all = (PenTable)penIndex["ALL"];
			// Unknown ids give null here, so the marking methods then throw when they call
			// markAsDone.
			ListCow listCow = (ListCow)all.getCow(cowid);
			return listCow;

		}
		public static PenComparer defaultListComparer = new PenComparer();
		
		/// <summary>
		/// Gets a list of pen ids, named pens first, then numbered pens in ascending order
		/// </summary>
		/// <returns></returns>
		public IList getPenList()
		{
			ArrayList penUnsorted = new ArrayList(penIndex.Keys);
			penUnsorted.Sort(defaultListComparer);
			return penUnsorted;

		}
		
		public IList getDonePen(string penID)
		{
			return null;
		}

		public bool allDone()
		{
			PenTable all = (PenTable)penIndex["ALL"];
			IEnumerator enumer = all.Values.GetEnumerator();
			while(enumer.MoveNext())
			{
				ListCow cow = (ListCow)enumer.Current;
				if(!cow.Done) return false;
			}
			return true;
		}
		
		/// <summary>
		/// Maintains the list of done cows for the purposes of the donelist
		/// </summary>
		/// <param name="cow"></param>
		public void updateOrderedDoneList(ListCow cow)
		{
			// Removing first means a cow that is marked again moves to the front instead of
			// appearing twice, and a cow that is un-marked simply drops out.
			orderedDoneList.Remove(cow);
			if(cow.Done)
			{
				if(orderedDoneList.Count==0)
				{
					orderedDoneList.Add(cow);
				}else{
					orderedDoneList.Insert(0,cow);
				}
			}
		}
			
		// return a list of current done cows ordered by when they were last marked as done
		public CowList GetDoneListForPen(object penId)
		{
			CowList doneList = new CowList(this);
			try
			{
				// An unknown pen key gives null, and the resulting exception is swallowed, giving
				// an empty list; the order of orderedDoneList is kept.
				PenTable pen = (PenTable)penIndex[penId];
				foreach(ListCow cow in orderedDoneList)
				{
					if(pen.HasCow(cow.ID)) doneList.Add(cow);
				}
			}catch(Exception){}
			return doneList;
		}

		public CowList GetTodoListForPen(object penId)
		{
			CowList todoList = new CowList(this);
			try
			{
				PenTable pen = (PenTable)penIndex[penId];
				IEnumerator enumer = pen.Values.GetEnumerator();
				while(enumer.MoveNext())
				{
					ListCow cow = (ListCow)enumer.Current;
					if(!cow.Done)
					{
						todoList.Add(cow);
					}
				}
			}catch(Exception)
			{
			}
			return todoList;
		}

		

	}

	public class PenComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object o1, object o2)
		{
			// unwrap stuff
			if(o1 is ListCow) o1 = ((ListCow)o1).ID;
			if(o2 is ListCow) o2 = ((ListCow)o2).ID;

			// ensure numbers are less than text
			if(o1 is string & o2 is int) return -1;
			// Ints sort before strings, so numbered pens come before named ones.
			if(o2 is string & o1 is int) return 1;

			// Do a numeric comparison using obtuse casting
			if(o1 is int & o2 is int) return (int)o1 - (int)o2;
			// do alpha comparison
			if(o1 is string & o2 is string) return String.Compare((string)o1,(string)o2);
			// do string comparison
			return o1.ToString().CompareTo(o2.ToString());
		}

		#endregion
	}

	public class PenTable
	{
		Hashtable cowIndex = new Hashtable();
		ArrayList cowList = new ArrayList();

		public void Add(object key,object o)
		{
			// A duplicate key is ignored, so the first value added stays and the list order is not
			// disturbed.
			if(!cowIndex.ContainsKey(key))
			{
				cowIndex.Add(key,o);
				cowList.Add(o);
			}
		}

		public System.Collections.ICollection Values
		{
			get{return cowList;}
		}

		public object getCow(object key)
		{
			return cowIndex[key];
		}

		public bool HasCow(object key)
		{
			return cowIndex.ContainsKey(key);
		}

	}
}
