using System.Data;
using System.Data.OleDb;
using System.Collections;
namespace DAC
{
	/// <summary>
	/// This class allow to manage the comunication
	/// with data base. In this case with MSAccess
	/// </summary>
	public class DataAccessComponent
	{
		OleDbCommand cmd;
		OleDbTransaction tr;
		OleDbConnection cnn;
		bool bUseTransaction=false;
		/// <summary>
		/// If the connection is open
		/// </summary>
		bool bOpenConnection=false;
		/// <summary>
		/// Save the string of connection
		/// </summary>
		string cnnString="";

		/// <summary>
		/// Default constructor
		/// </summary>
		public DataAccessComponent()
		{
			cnn = new OleDbConnection();
			cmd = new OleDbCommand();
		}//EOC
		
		/// <summary>
		/// Constructor with a string of connection
		/// </summary>
		/// <param name="cnnString">String of connection</param>
		public DataAccessComponent(string cnnString):this()
		{
			this.cnnString=cnnString;
			OpenConnection();
			// OpenConnection already sets this flag; the constructor opens the connection at once,
			// so a bad connection string fails here.
			bOpenConnection=true;
		}//EOC	
		
		#region connection

		#region properties
		/// <summary>
		/// Connection
		/// </summary>
		public OleDbConnection Connection
		{
			get{return cnn;}
		}//EO P:Connection

		/// <summary>
		/// Command 
		/// </summary>
		public OleDbCommand Command
		{
			get{return cmd;}
		}//EO P:Command
		#endregion

		#region methods
		/// <summary>
		/// Opens the connection if it is not open yet
		/// </summary>
		public void OpenConnection()
		{
			// The flag, not the connection's real state, decides whether to reopen, so it must
			// stay in step with every Open and Close.
			if(bOpenConnection==false)
			{
			// A new connection object is made on each open, so the Connection property returns a
			// different object after every reopen.
			cnn = new OleDbConnection(cnnString);
			cnn.Open();
			bOpenConnection=true;
			}
		}//EO M:OpenConnection
		/// <summary>
		/// Open the connection forcing it
		/// </summary>
		/// <param name="bForce">If is true then
		/// close the connection and open it again</param>
		public void OpenConnection(bool bForce)
		{
			if(bForce)
			{bOpenConnection=false;}
			OpenConnection();
		}//EO M:OpenConnection

		/// <summary>
		/// Close the connection
		/// </summary>
		public void CloseConnection()
		{
			// Clearing the flag lets the next call open the connection again with the current
			// ConnectionString.
			cnn.Close();
			bOpenConnection=false;
		}//EO M:CloseConnection
		/// <summary>
		/// String of connection
		/// </summary>
		public string ConnectionString
		{
			get{return cnnString;}
			// A new value takes effect only on the next open; an already open connection keeps the
			// old string.
			set{cnnString=value;}
		}
		#endregion

		#endregion

		#region embedded_logic
		#region methods
		/// <summary>
		/// Executes the specific operation from DataAccessContainer
		/// </summary>
		/// <param name="objDAC">DataAccessContainer object type</param>
		/// <param name="bConnected">If the database is connected</param>
		/// <returns>True if the execution success</returns>
		bool ExecuteOperation(DataAccessContainer objDAC, bool bConnected)
		{
			bool bResult=false;
			
			if(bConnected)
			{
				// A new command is created from the live connection for every row, and the cmd
				// field is replaced, so later calls that reuse cmd get this new command.
				cmd=cnn.CreateCommand();
				objDAC.Connection=cnn;
				objDAC.Command=cmd;
				// A command on a connection with an open transaction must be enlisted in that
				// transaction, or execution fails.
				if(bUseTransaction)
				{objDAC.Command.Transaction=tr;}
				// Only Added, Modified and Deleted rows do anything; any other row state leaves
				// the result false, which stops the batch as a failure.
				switch(objDAC.RowState)
				{
					case DataRowState.Added:
						bResult=objDAC.Add();
						break;
					case DataRowState.Modified:
						bResult=objDAC.Edit();
						break;
					case DataRowState.Deleted:
						bResult=objDAC.Delete();
						break;
				}
			}
			return bResult;
		}//EO M:ExecuteOperation
		#endregion
		#endregion

		#region DataAccessContainer
		#region methods
		/// <summary>
		/// This method executes a operation in database
		/// </summary>
		/// <param name="objDAC">Object with a specific data</param>
		/// <returns>True if the execution success</returns>
		public bool ExecuteOperation(DataAccessContainer objDAC)
		{
			bool bResult=false;
			try
			{
				// The connection is always closed in finally, so each call opens and closes its
				// own connection.
				OpenConnection();
				bResult = ExecuteOperation(objDAC, true);
			}
			catch(System.Exception e)
			{
				throw e;
			}
			finally{CloseConnection();}
			return bResult;
		}//EOM

		/// <summary>
		/// Executes the operations in the ArrayList
		/// </summary>
		/// <param name="arrObjectsDAC">Array list of DataAccessContainer</param>
		/// <returns>True if it execution success</returns>
		public bool ExecuteOperations(ArrayList arrObjectsDAC)
		{
			bool bResult=false;
			try
			{
				OpenConnection();

				//Execute the operations one by one
				foreach(DataAccessContainer objDAC in arrObjectsDAC)
				{
					bResult=ExecuteOperation(objDAC, true);
					// The loop stops at the first failed row; rows already saved without a
					// transaction stay saved. An empty list returns false.
					if(!bResult)
					{
						CloseConnection();
						return false;
					}
				}

			}
			catch(System.Exception e)
			{
				throw e;
			}
			finally{CloseConnection();}
			return bResult;
		}//EOM

		/// <summary>
		/// Executes the operations in the ArrayList
		/// </summary>
		/// <param name="arrObjectsDAC">Array list of DataAccessContainer</param>
		/// <param name="bUseTransaction">If true, then use a transaction</param>
		/// <returns>True if it execution success</returns>
		public bool ExecuteOperations(ArrayList arrObjectsDAC, bool bUseTransaction)
		{
			// This sets the field that the private ExecuteOperation reads; without it no command
			// would be attached to the transaction.
			this.bUseTransaction=bUseTransaction;
			if(bUseTransaction==false)
			{return ExecuteOperations(arrObjectsDAC);}
			bool bResult=false;
			try
			{
				OpenConnection();
				// The transaction is kept in a field so the private ExecuteOperation can attach it
				// to each command it creates; it must be begun before the loop for all rows to
				// share it.
				tr = cnn.BeginTransaction(IsolationLevel.ReadCommitted);

				//Execute the operations one by one
				foreach(DataAccessContainer objDAC in arrObjectsDAC)
				{
					bResult=ExecuteOperation(objDAC, true);
					if(bResult==false)
					{
						// Rolling back on the first false result undoes every row already saved in
						// this batch, so the list is applied all-or-nothing.
						tr.Rollback();
						CloseConnection();
						return false;
					}
				}
				tr.Commit();
				bUseTransaction=false;
			}
			catch(System.Exception e)
			{
				// The rollback is attempted before rethrowing the original error, only on a
				// transaction that is begun and not yet ended. An OleDbException from the rollback
				// is rethrown only while the transaction still has a connection; otherwise it is
				// dropped and the original exception is rethrown.
				try{if(tr!=null && tr.Connection!=null){tr.Rollback();}}
					catch(OleDbException ex)
				{	if(tr.Connection!=null){throw ex;}}
				catch(System.Exception ex){throw ex;}

				throw e;
			}
			finally
			{
				// The field is reset here as well as after commit, because the parameter of the
				// same name hides it, so only this.bUseTransaction clears the field that the
				// private ExecuteOperation reads.
				this.bUseTransaction=false;
				CloseConnection();
			}
			return bResult;
		}//EOM

		#endregion
		#endregion

		#region raw_data
		#region methods
		public bool Read(DataAccessContainer objDAC)
		{
			// Unlike the other calls, this passes the current connection and command without
			// opening them first, so the container's Read relies on the state they are in.
			objDAC.Connection=cnn;
			objDAC.Command=cmd;
			return objDAC.Read();
		}//EOM Read

		/// <summary>
		/// Read a DataReader using sql queries or stored
		/// procedures with parameters
		/// </summary>
		/// <param name="sql_OR_spName">The sql or the stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <param name="bIsSP">If this query is a stored procedure</param>
		/// <returns>DataReader</returns>
		public OleDbDataReader Read(string sql_OR_spName, OleDbParameter[] parameters, bool bIsSP)
		{
			OpenConnection();

			cmd.Connection=cnn;
			// The shared command keeps its parameters between calls, so they are cleared before
			// each call adds its own.
			cmd.Parameters.Clear();
			if(parameters!=null)
			{
				// OleDb binds parameters by position, not by name, so the array order must match
				// the placeholders in the query or procedure.
				foreach(OleDbParameter spParam in parameters)
				{
					cmd.Parameters.Add(spParam);
				}
			}
			cmd.CommandType= (bIsSP==true)?CommandType.StoredProcedure:CommandType.Text;
			cmd.CommandText=sql_OR_spName;

			// CommandBehavior.CloseConnection hands the connection to the reader, so the caller
			// must close or dispose the reader to release it; the connection stays open until
			// then.
			// If the command throws, the connection is closed and the flag cleared before the error
			// goes on.
			OleDbDataReader dr;
			try{dr=cmd.ExecuteReader(CommandBehavior.CloseConnection);}
			catch{CloseConnection(); throw;}

			// The flag is cleared while the reader still holds the connection open, so the next
			// OpenConnection builds a new connection instead of reusing this busy one.
			bOpenConnection=false;
			return dr;
		}//EOM

		/// <summary>
		/// Read a DataReader using stored
		/// procedures with parameters
		/// </summary>
		/// <param name="spName">The stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>DataReader</returns>
		public OleDbDataReader ReadSP(string spName, OleDbParameter[] parameters)
		{
			return Read(spName, parameters, true);
		}//EOM

		/// <summary>
		/// Read a DataReader using sql 
		/// queries with parameters
		/// </summary>
		/// <param name="sql">The sql query</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>DataReader</returns>
		public OleDbDataReader ReadSQL(string sql, OleDbParameter[] parameters)
		{
			return Read(sql, parameters, false);
		}//EOM


		/// <summary>
		/// Read a DataTable using sql queries or stored
		/// procedures with parameters
		/// </summary>
		/// <param name="sql_OR_spName">The sql or the stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <param name="bIsSP">If this query is a stored procedure</param>
		/// <returns>DataTable</returns>
		public DataTable ReadDataTable(string sql_OR_spName, OleDbParameter[] parameters, bool bIsSP)
		{
			OpenConnection();

			cmd.Connection=cnn;
			cmd.Parameters.Clear();
			if(parameters!=null)
			{
				foreach(OleDbParameter spParam in parameters)
				{
					cmd.Parameters.Add(spParam);
				}
			}
			cmd.CommandType= (bIsSP==true)?CommandType.StoredProcedure:CommandType.Text;
			cmd.CommandText=sql_OR_spName;

			OleDbDataAdapter da = new OleDbDataAdapter();
			da.SelectCommand=cmd;
			DataTable dt = new DataTable();
			// Fill runs the select on the connection that is already open, and the connection is
			// closed right after, even when Fill throws.
			try{da.Fill(dt);}
			finally{CloseConnection();}
			return dt;
		}//EOM

		/// <summary>
		/// Read a DataTable using stored
		/// procedures with parameters
		/// </summary>
		/// <param name="spName">The stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>DataTable</returns>
		public DataTable ReadDataTableSP(string spName, OleDbParameter[] parameters)
		{
			return ReadDataTable(spName, parameters, true);
		}//EOM

		/// <summary>
		/// Read a DataTable using sql 
		/// queries with parameters
		/// </summary>
		/// <param name="sql">The sql query</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>DataTable</returns>
		public DataTable ReadDataTableSQL(string sql, OleDbParameter[] parameters)
		{
			return ReadDataTable(sql, parameters, false);
		}//EOM

		/// <summary>
		/// Read a DataSet using sql queries or stored
		/// procedures with parameters
		/// </summary>
		/// <param name="sql_OR_spName">The sql or the stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <param name="bIsSP">If this query is a stored procedure</param>
		/// <returns>DataSet</returns>
		public DataSet ReadDataSet(string sql_OR_spName, OleDbParameter[] parameters, bool bIsSP)
		{
			OpenConnection();

			cmd.Connection=cnn;
			cmd.Parameters.Clear();
			if(parameters!=null)
			{
				foreach(OleDbParameter spParam in parameters)
				{
					cmd.Parameters.Add(spParam);
				}
			}
			cmd.CommandType= (bIsSP==true)?CommandType.StoredProcedure:CommandType.Text;
			cmd.CommandText=sql_OR_spName;

			OleDbDataAdapter da = new OleDbDataAdapter();
			da.SelectCommand=cmd;
			DataSet ds = new DataSet();
			try{da.Fill(ds);}
			finally{CloseConnection();}
			return ds;
		}//EOM

		/// <summary>
		/// Read a DataSet using stored
		/// procedures with parameters
		/// </summary>
		/// <param name="spName">The stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>DataSet</returns>
		public DataSet ReadDataSetSP(string spName, OleDbParameter[] parameters)
		{
			return ReadDataSet(spName, parameters, true);
		}//EOM

		/// <summary>
		/// Read a DataSet using sql 
		/// queries with parameters
		/// </summary>
		/// <param name="sql">The sql query</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>DataSet</returns>
		public DataSet ReadDataSetSQL(string sql, OleDbParameter[] parameters)
		{
			return ReadDataSet(sql, parameters, false);
		}//EOM

		/// <summary>
		/// Execute a query using stored
		/// procedures with parameters
		/// </summary>
		/// <param name="sql_OR_spName">The sql or the stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <param name="bIsSP">If this query is a stored procedure</param>
		/// <returns>True if the execution success</returns>
		public bool ExecuteOperation(string sql_OR_spName, OleDbParameter[] parameters, bool bIsSP)
		{
			int iResult=-1;
			try
			{
				OpenConnection();

				cmd.Connection=cnn;
				cmd.Parameters.Clear();
				if(parameters!=null)
				{
					foreach(OleDbParameter spParam in parameters)
					{
						cmd.Parameters.Add(spParam);
					}
				}
				cmd.CommandType= (bIsSP==true)?CommandType.StoredProcedure:CommandType.Text;
				cmd.CommandText=sql_OR_spName;

				// ExecuteNonQuery returns the number of rows affected, so a statement that affects
				// no rows returns false even when it succeeds.
				iResult=cmd.ExecuteNonQuery();
			}
			catch(System.Exception e){throw e;}
			finally{CloseConnection();}
			return iResult>0;
		}//EOM

		/// <summary>
		/// Execute a query using stored
		/// procedures with parameters
		/// </summary>
		/// <param name="spName">The stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>True if the execution success</returns>
		public bool ExecuteSP(string spName, OleDbParameter[] parameters)
		{
			return ExecuteOperation(spName, parameters, true);
		}//EOM

		/// <summary>
		/// Execute a query using a sql query
		/// </summary>
		/// <param name="sql">The sql query</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>True if the execution success</returns>
		public bool ExecuteSQL(string sql, OleDbParameter[] parameters)
		{
			return ExecuteOperation(sql, parameters, false);
		}//EOM

		/// <summary>
		/// Gets the first value of the query
		/// returned
		/// </summary>
		/// <param name="sql_OR_spName">The sql or the stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <param name="bIsSP">If this query is a stored procedure</param>
		/// <returns>The first value returned</returns>
		public object GetValue(string sql_OR_spName, OleDbParameter[] parameters, bool bIsSP)
		{
			OpenConnection();

			cmd.Connection=cnn;
			cmd.Parameters.Clear();
			if(parameters!=null)
			{
				foreach(OleDbParameter spParam in parameters)
				{
					cmd.Parameters.Add(spParam);
				}
			}
			cmd.CommandType= (bIsSP==true)?CommandType.StoredProcedure:CommandType.Text;
			cmd.CommandText=sql_OR_spName;

			// ExecuteScalar returns the first column of the first row, null when there are no
			// rows, and DBNull when that value is null in the database.
			object result;
			try{result=cmd.ExecuteScalar();}
			finally{CloseConnection();}
			return result;
		}//EOM

		/// <summary>
		/// Gets the first value of the execution of
		/// a stored proccedure
		/// </summary>
		/// <param name="spName">The stored
		/// procedures name</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>The first value returned</returns>
		public object GetValueSP(string spName, OleDbParameter[] parameters)
		{
			return GetValue(spName, parameters, true);
		}//EOM

		/// <summary>
		/// Gets the first value of the execution of
		/// a sql query
		/// </summary>
		/// <param name="sql">The sql query</param>
		/// <param name="parameters">
		///		Is an array of OleDbParameter
		///		If you have no parameters set this parameter to null
		/// </param>
		/// <returns>The first value returned</returns>
		public object GetValueSQL(string sql, OleDbParameter[] parameters)
		{
			return GetValue(sql, parameters, false);
		}//EOM


		#endregion
		#endregion
	}//EOC		
}
