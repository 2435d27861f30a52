using System;
using System.Collections;
using System.ComponentModel;

namespace CowCardAxim
{
	/// <summary>
	/// A list of ListCows that binds with the columns of its PenTree.
	/// </summary>
	public class CowList : ArrayList, ITypedList
	{
		private PenTree penTree;

		public CowList(PenTree penTree)
		{
			this.penTree = penTree;
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return penTree.propertyDescriptorCollection;
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return "CowList";
		}
	}
}
