/*
 * Two PropertyDescriptor subclasses let a Windows Forms DataGrid show columns for objects that
 * have no real property per column. DC305CowListPropertyDescriptor reads column col of a ListCow,
 * where column 0 is the ID, the next columns come from items, and the rest come from the object
 * array in state. MatrixPropertyDescriptor reads one element of an array row by its column index.
 * Its static helper builds one descriptor per header.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Franson.BlueTools;
using Microsoft.Win32;


namespace CowCardAxim
{
	#region class DC305cowlistpropertydescriptor
	/// <summary>
	/// Summary description for DC305CowListPropertyDescriptor.
	/// </summary>
	public class DC305CowListPropertyDescriptor : PropertyDescriptor
	{
		#region fields
		private static Attribute[] noAttributes = new Attribute[0];
		private int col;
		private PenTree penTree;
	
		Type type = Type.GetType ("System.Object");
		#endregion

		#region constructor
		/// <summary>
		/// The descriptor's name is the header text at index col, so col must be a valid index into
		/// penTree.headers.
		/// </summary>
		public DC305CowListPropertyDescriptor(PenTree penTree, int col) : base (penTree.headers [col].ToString(),noAttributes)
		{
			this.col = col;
			this.penTree = penTree;
		}

		#endregion

		#region properties
		public override bool IsReadOnly
		{
			get {return false;}
		}
		public override Type ComponentType
		{
			get
			{
				return typeof(System.Windows.Forms.DataGrid);
			}
		}

		public override Type PropertyType
		{
			get {return typeof(object);}
		}
		#endregion

		#region methods
		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override object GetValue(object component)
		{
			ListCow lc = (ListCow)component;
			if (col == 0)
			{
				return lc.ID;
			}

			// With 3 items, columns 1 to 3 map to items[0] to items[2], and column 4 maps to state
			// index 4 - 1 - 3 = 0.
			if (col < lc.items.Length + 1)
			{
				return lc.items[col - 1];
			}
			// If state is not an object array or the index is past its end, the exception is
			// swallowed and the cell shows "?".
			try
			{
				object[] stateArray = (object[])lc.state;
				int stateIndex = (col - 1) - lc.items.Length ;
				object val = stateArray[stateIndex];
				
				
				if (val is string)
				{
					// Underscores are removed only from string state values; other values are
					// returned unchanged.
					return val.ToString().Replace("_","");
				}
				else
				{
					return val;
				}
				
			}
			catch (Exception)
			{
			}
			return "?";
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}

		public override void ResetValue (object component)
		{
		}

		public override void SetValue(object component, object value)
		{
		}
		#endregion

	}
	#endregion
}

#region class MatrixPropertyDescriptor
/// <summary>
/// Summary description for MatrixPropertyDescriptor.
/// </summary>
public class MatrixPropertyDescriptor : PropertyDescriptor
{
	private static Attribute[] noAttributes = new Attribute[0];
	int column;
	string header;
	Type matrixType;

	public MatrixPropertyDescriptor(Type typeinfo, int column, string header) : base (header,noAttributes)
	{
		matrixType = typeinfo;
		this.column = column;
		this.header = header;
	}
	#region properties
	public override bool IsReadOnly
	{
		get {return false;}
	}
	public override Type ComponentType
	{
		get
		{
			return typeof(System.Windows.Forms.DataGrid);
		}
	}
	public override Type PropertyType
	{
		get {return typeof(object);}
	}
	#endregion

	#region methods
	public override bool CanResetValue(object component)
	{
		return false;
	}
	public override object GetValue(object component)
	{
		System.Array array = (System.Array)component;
		if (matrixType == typeof(DailyMilkWeights))
		{
			// For DailyMilkWeights the element is cast to int and integer-divided by 10, so 257
			// shows as 25.
			return((int)(array.GetValue(column)))/10;
		}
		else
		{return array.GetValue(column);}
	}

	public override bool ShouldSerializeValue(object component)
	{
		return false;
	}

	public override void ResetValue (object component)
	{
	}

	public override void SetValue(object component, object value)
	{
	}
	#endregion
	
	#region methods static
	/// <summary>
	/// Descriptor i reads element i and is named headers[i], so the order of the headers sets the
	/// column order.
	/// </summary>
	public static PropertyDescriptorCollection
		getPropertyDescriptorCollection (Type matrixType, string[] headers)
	{
		int count = headers.Length;
		MatrixPropertyDescriptor[] descriptors = new MatrixPropertyDescriptor[count];
		for (int i=0; i<count; i++)
		{
			descriptors[i] = new MatrixPropertyDescriptor(matrixType,i,headers[i]);
		}
		return new PropertyDescriptorCollection(descriptors);
	}
	#endregion
}
#endregion
