using System.Data;
using System.Data.OleDb;
namespace DAC
{
	/// <summary>
	/// Base class of the objects that DataAccessComponent
	/// saves and reads. A derived class writes the SQL
	/// of each operation through Command
	/// </summary>
	public abstract class DataAccessContainer
	{
		OleDbConnection cnn;
		OleDbCommand cmd;
		DataRowState rowState;

		#region properties
		/// <summary>
		/// Connection
		/// </summary>
		public OleDbConnection Connection
		{
			get{return cnn;}
			set{cnn=value;}
		}//EO P:Connection

		/// <summary>
		/// Command
		/// </summary>
		public OleDbCommand Command
		{
			get{return cmd;}
			set{cmd=value;}
		}//EO P:Command

		/// <summary>
		/// State of the row, it decides the operation to execute
		/// </summary>
		public DataRowState RowState
		{
			get{return rowState;}
			set{rowState=value;}
		}//EO P:RowState
		#endregion

		#region methods
		/// <summary>
		/// Inserts the row
		/// </summary>
		/// <returns>True if the execution success</returns>
		public abstract bool Add();//EOM

		/// <summary>
		/// Updates the row
		/// </summary>
		/// <returns>True if the execution success</returns>
		public abstract bool Edit();//EOM

		/// <summary>
		/// Deletes the row
		/// </summary>
		/// <returns>True if the execution success</returns>
		public abstract bool Delete();//EOM

		/// <summary>
		/// Reads the row
		/// </summary>
		/// <returns>True if the row was read</returns>
		public abstract bool Read();//EOM
		#endregion
	}//EOC
}
