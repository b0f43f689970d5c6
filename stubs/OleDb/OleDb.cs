// Stand-in for the Windows-only OLE DB provider of System.Data.OleDb: each class
// holds only the members that DAC calls and hands every call to MariaDB through MySqlConnector.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using MySqlConnector;
namespace System.Data.OleDb
{
	/// <summary>
	/// An error that MariaDB reported
	/// </summary>
	public class OleDbException : DbException
	{
		OleDbException(MySqlException e):base(e.Message, e)
		{
		}//EOC

		/// <summary>
		/// Runs a call on MariaDB and turns its errors into OleDbException
		/// </summary>
		internal static T Run<T>(Func<T> call)
		{
			try
			{
				return call();
			}
			catch(MySqlException e)
			{
				throw new OleDbException(e);
			}
		}//EOM
	}//EOC

	/// <summary>
	/// Connection to MariaDB from an OleDb string of connection
	/// </summary>
	public class OleDbConnection
	{
		internal MySqlConnection cnn;

		public OleDbConnection():this("")
		{
		}//EOC

		/// <summary>
		/// The Provider key is dropped, the rest goes to MariaDB as it is
		/// </summary>
		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString=connectionString;
			builder.Remove("Provider");
			cnn = new MySqlConnection(builder.ConnectionString);
		}//EOC

		public void Open()
		{
			OleDbException.Run(() => { cnn.Open(); return 0; });
		}//EOM

		public void Close()
		{
			cnn.Close();
		}//EOM

		public OleDbCommand CreateCommand()
		{
			OleDbCommand cmd = new OleDbCommand();
			cmd.Connection=this;
			return cmd;
		}//EOM

		public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			return new OleDbTransaction(this, OleDbException.Run(() => cnn.BeginTransaction(isolationLevel)));
		}//EOM
	}//EOC

	/// <summary>
	/// Transaction on a connection; its Connection is null once it is committed or rolled back
	/// </summary>
	public class OleDbTransaction
	{
		internal MySqlTransaction tr;
		OleDbConnection cnn;

		internal OleDbTransaction(OleDbConnection cnn, MySqlTransaction tr)
		{
			this.cnn=cnn;
			this.tr=tr;
		}//EOC

		public OleDbConnection Connection
		{
			get{return cnn;}
		}//EO P:Connection

		public void Commit()
		{
			OleDbException.Run(() => { tr.Commit(); return 0; });
			cnn=null;
		}//EOM

		public void Rollback()
		{
			OleDbException.Run(() => { tr.Rollback(); return 0; });
			cnn=null;
		}//EOM
	}//EOC

	/// <summary>
	/// Parameter bound by position
	/// </summary>
	public class OleDbParameter
	{
		internal string name;
		internal object value;

		public OleDbParameter(string name, object value)
		{
			this.name=name;
			this.value=value;
		}//EOC
	}//EOC

	/// <summary>
	/// Command; each Execute builds its MySqlCommand from these properties
	/// </summary>
	public class OleDbCommand
	{
		public OleDbConnection Connection { get; set; }
		public OleDbTransaction Transaction { get; set; }
		public CommandType CommandType { get; set; }
		public string CommandText { get; set; }
		public List<OleDbParameter> Parameters { get; } = new List<OleDbParameter>();

		/// <summary>
		/// Text binds its ? by position; a stored procedure runs as CALL name(?, ?, ...)
		/// </summary>
		internal MySqlCommand Build()
		{
			string sql=CommandText;
			if(CommandType==CommandType.StoredProcedure)
			{sql="CALL "+CommandText+"("+string.Join(", ", Parameters.Select(p => "?"))+")";}
			// A transaction that has ended no longer applies to the command
			MySqlTransaction tr = (Transaction!=null && Transaction.Connection!=null)?Transaction.tr:null;
			MySqlCommand cmd = new MySqlCommand(sql, Connection.cnn, tr);
			foreach(OleDbParameter p in Parameters)
			{
				cmd.Parameters.Add(new MySqlParameter(p.name, p.value));
			}
			return cmd;
		}//EOM

		public OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new OleDbDataReader(OleDbException.Run(() => Build().ExecuteReader(behavior)));
		}//EOM

		public int ExecuteNonQuery()
		{
			return OleDbException.Run(() => Build().ExecuteNonQuery());
		}//EOM

		public object ExecuteScalar()
		{
			return OleDbException.Run(() => Build().ExecuteScalar());
		}//EOM
	}//EOC

	/// <summary>
	/// Forward-only reader of rows
	/// </summary>
	public class OleDbDataReader
	{
		MySqlDataReader dr;

		internal OleDbDataReader(MySqlDataReader dr)
		{
			this.dr=dr;
		}//EOC

		public object this[string name]
		{
			get{return dr[name];}
		}

		public bool Read()
		{
			return OleDbException.Run(() => dr.Read());
		}//EOM

		/// <summary>
		/// With CommandBehavior.CloseConnection this closes the connection too
		/// </summary>
		public void Close()
		{
			dr.Close();
		}//EOM
	}//EOC

	/// <summary>
	/// Fills a DataTable or a DataSet from SelectCommand
	/// </summary>
	public class OleDbDataAdapter
	{
		public OleDbCommand SelectCommand { get; set; }

		public int Fill(DataTable dataTable)
		{
			return OleDbException.Run(() => new MySqlDataAdapter(SelectCommand.Build()).Fill(dataTable));
		}//EOM

		public int Fill(DataSet dataSet)
		{
			return OleDbException.Run(() => new MySqlDataAdapter(SelectCommand.Build()).Fill(dataSet));
		}//EOM
	}//EOC
}
