using System;
using System.Windows.Forms;




using Nwc.XmlRpc;

namespace CowCardAxim
{
	public interface TodoListener {
		void markTodo(int id, string scMethod, bool isDone); 
	}

	//helper class for viewing, editing an entire table
	//a datagrid view of the table will be used
	public interface TableModel {
		int getRowCount(); 
		int getColumnCount();
		string getColumnName(int columnIndex); 
		Type getColumnType(int columnIndex);
		bool isCellEditable(int rowIndex, int columnIndex); 
		object getValueAt(int rowIndex,int columnIndex); 
		/// <summary>
		/// The value comes first and row and column follow, unlike getValueAt, which starts with
		/// the row. Swapping the order still compiles when the value is boxed.
		/// </summary>
		void setValueAt(object aValue,  int rowIndex,int columnIndex); 

	}

	


	public delegate void CallBackHandler(); 
	public delegate bool ValidateString(string str); 

	public delegate void StatusHandler(string status); 



	public interface TestRoutine {
		string testIt(); 
	}


	public enum ValidationMode {Normal, DontAsk, Expert}; 
}
