/*
 * Checks DataAccessComponent against a live MariaDB database, with Row as the container for table
 * dac_test. xUnit builds a new class instance for each test, so the constructor drops and
 * recreates the table and both procedures, and every test starts empty. dac_test_from returns two
 * result sets: the rows from an id, then the row count. Helpers wrap parameter building, lookups
 * and inserts. The first region checks that each call does its job. The second checks edge cases:
 * unchanged rows, failures inside lists, transactions, null results, bad credentials and closed
 * connections.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Xunit;

namespace DAC.Tests
{
	/// <summary>
	/// A row of table dac_test, the tests' own container
	/// </summary>
	class Row : DataAccessContainer
	{
		public int Id;
		public string Name;

		public Row(int id, string name, DataRowState state)
		{
			Id=id;
			Name=name;
			RowState=state;
		}//EOC

		/// <summary>
		/// Binds values by position and returns true only when some row was affected. It uses
		/// Command as it arrives, without setting Connection or clearing Parameters.
		/// </summary>
		bool Run(string sql, params object[] values)
		{
			Command.CommandText=sql;
			foreach(object value in values)
			{Command.Parameters.Add(new OleDbParameter("", value));}
			return Command.ExecuteNonQuery()>0;
		}//EOM

		public override bool Add() { return Run("INSERT INTO dac_test (id, name) VALUES (?, ?)", Id, Name); }
		public override bool Edit() { return Run("UPDATE dac_test SET name=? WHERE id=?", Name, Id); }
		public override bool Delete() { return Run("DELETE FROM dac_test WHERE id=?", Id); }

		public override bool Read()
		{
			Command.Connection=Connection;
			Command.CommandType=CommandType.Text;
			Command.Parameters.Clear();
			Command.CommandText="SELECT name FROM dac_test WHERE id=?";
			Command.Parameters.Add(new OleDbParameter("id", Id));
			// Unlike Customer.Read, this tests Name itself, so a NULL name also returns false,
			// because DBNull becomes null through the as cast.
			Name=Command.ExecuteScalar() as string;
			return Name!=null;
		}//EOM
	}//EOC

	public class DataAccessComponentTests
	{
		const string Cnn="Provider=MariaDB;Server=localhost;Database=dac;User ID=dac;Password=dac";
		/// <summary>
		/// Each test gets its own component, created before the constructor body runs.
		/// </summary>
		DataAccessComponent objDAC = new DataAccessComponent(Cnn);

		public DataAccessComponentTests()
		{
			objDAC.ExecuteSQL("DROP TABLE IF EXISTS dac_test", null);
			objDAC.ExecuteSQL("DROP PROCEDURE IF EXISTS dac_test_from", null);
			objDAC.ExecuteSQL("DROP PROCEDURE IF EXISTS dac_test_add", null);
			objDAC.ExecuteSQL("CREATE TABLE dac_test (id INT PRIMARY KEY, name VARCHAR(50))", null);
			// The two SELECTs make ReadDataSetSP return two tables, while the readers and
			// GetValueSP see only the first result set.
			objDAC.ExecuteSQL("CREATE PROCEDURE dac_test_from(IN pid INT) BEGIN SELECT id, name FROM dac_test WHERE id>=pid ORDER BY id; SELECT COUNT(*) FROM dac_test; END", null);
			objDAC.ExecuteSQL("CREATE PROCEDURE dac_test_add(IN pid INT, IN pname VARCHAR(50)) INSERT INTO dac_test VALUES (pid, pname)", null);
		}//EOC

		/// <summary>
		/// Empty names suffice because values bind to the ? marks by position.
		/// </summary>
		static OleDbParameter[] P(params object[] values) { return values.Select(v => new OleDbParameter("", v)).ToArray(); }
		static Row Added(int id) { return new Row(id, "N"+id, DataRowState.Added); }
		object Name(int id) { return objDAC.GetValueSQL("SELECT name FROM dac_test WHERE id=?", P(id)); }
		/// <summary>
		/// MariaDB returns COUNT(*) as a long, hence the cast and the 2L in the asserts.
		/// </summary>
		long Count() { return (long)objDAC.GetValueSQL("SELECT COUNT(*) FROM dac_test", null); }
		void Insert(params int[] ids) { foreach(int id in ids) {objDAC.ExecuteSQL("INSERT INTO dac_test VALUES (?, ?)", P(id, "N"+id));} }

		/// <summary>
		/// Appends each name with a trailing semicolon and closes the reader, so rows N1 and N2
		/// give "N1;N2;".
		/// </summary>
		static string Names(OleDbDataReader dr)
		{
			string names="";
			while(dr.Read()) {names+=dr["name"]+";";}
			dr.Close();
			return names;
		}//EOM

		#region jobs
		/// <summary>
		/// The table is empty, so a fresh component without OpenConnection should return false
		/// rather than throw.
		/// </summary>
		[Fact]
		public void ConstructorOpensTheConnection()
		{
			// Read runs on the connection as it is, so it works only when the constructor opened it
			Assert.False(new DataAccessComponent(Cnn).Read(new Row(1, null, DataRowState.Unchanged)));
		}

		[Fact]
		public void ExecuteOperationSavesByRowState()
		{
			// One Row goes through all three states, and each change is checked by reading the
			// name back.
			Row objRow = Added(1);
			Assert.True(objDAC.ExecuteOperation(objRow));
			Assert.Equal("N1", Name(1));
			objRow.Name="Ann";
			objRow.RowState=DataRowState.Modified;
			Assert.True(objDAC.ExecuteOperation(objRow));
			Assert.Equal("Ann", Name(1));
			objRow.RowState=DataRowState.Deleted;
			Assert.True(objDAC.ExecuteOperation(objRow));
			Assert.Null(Name(1));
		}

		[Fact]
		public void ExecuteOperationsSavesAList()
		{
			Assert.True(objDAC.ExecuteOperations(new ArrayList { Added(1), Added(2) }));
			Assert.Equal(2L, Count());
		}

		[Fact]
		public void ExecuteOperationsSavesAListInATransaction()
		{
			Assert.True(objDAC.ExecuteOperations(new ArrayList { Added(1), Added(2) }, true));
			Assert.Equal(2L, Count());
		}

		[Fact]
		public void ReadFillsAContainer()
		{
			Insert(1);
			// OpenConnection is needed because Read works on the connection as it stands.
			objDAC.OpenConnection();
			Row objRow = new Row(1, null, DataRowState.Unchanged);
			Assert.True(objDAC.Read(objRow));
			Assert.Equal("N1", objRow.Name);
		}

		[Fact]
		public void ReadReturnsADataReader()
		{
			Insert(1, 2);
			Assert.Equal("N1;N2;", Names(objDAC.ReadSQL("SELECT name FROM dac_test WHERE id>=? ORDER BY id", P(1))));
			// From id 2 only N2 matches; the procedure's second result set, the count, is not read
			// by Names.
			Assert.Equal("N2;", Names(objDAC.ReadSP("dac_test_from", P(2))));
			// A failed read leaves the next call a working connection
			Assert.Throws<OleDbException>(() => objDAC.ReadSQL("SELECT * FROM no_table", null));
			Assert.Equal("N1", Name(1));
		}

		[Fact]
		public void ReadDataTableReturnsTheRows()
		{
			Insert(1, 2);
			Assert.Equal(2, objDAC.ReadDataTableSQL("SELECT * FROM dac_test WHERE id>=?", P(1)).Rows.Count);
			// Only the procedure's first result set fills the table: 1 row from id 2.
			Assert.Equal(1, objDAC.ReadDataTableSP("dac_test_from", P(2)).Rows.Count);
		}

		[Fact]
		public void ReadDataSetReturnsEachSelect()
		{
			Insert(1, 2);
			DataSet ds=objDAC.ReadDataSetSQL("SELECT * FROM dac_test WHERE id>=?", P(2));
			Assert.Single(ds.Tables);
			Assert.Single(ds.Tables[0].Rows);
			ds=objDAC.ReadDataSetSP("dac_test_from", P(2));
			// The two SELECTs become two tables: the row N2, then the count 2 as a long.
			Assert.Equal(2, ds.Tables.Count);
			Assert.Equal("N2", ds.Tables[0].Rows[0]["name"]);
			Assert.Equal(2L, ds.Tables[1].Rows[0][0]);
		}

		[Fact]
		public void ExecuteRunsAStatement()
		{
			Assert.True(objDAC.ExecuteSQL("INSERT INTO dac_test VALUES (?, ?)", P(1, "Ann")));
			Assert.True(objDAC.ExecuteSP("dac_test_add", P(2, "Bob")));
			Assert.Equal("Ann", Name(1));
			Assert.Equal("Bob", Name(2));
		}

		[Fact]
		public void GetValueReturnsTheFirstValue()
		{
			Insert(1, 2);
			Assert.Equal("N2", objDAC.GetValueSQL("SELECT name FROM dac_test WHERE id=?", P(2)));
			// The value is the first column of the first row, id 2, not the count.
			Assert.Equal(2, objDAC.GetValueSP("dac_test_from", P(2)));
		}
		#endregion

		#region rules
		[Fact]
		public void UnchangedRowIsNotSaved()
		{
			// An unchanged row runs no operation, returns false and writes nothing.
			Assert.False(objDAC.ExecuteOperation(new Row(1, "Ann", DataRowState.Unchanged)));
			Assert.Equal(0L, Count());
		}

		[Fact]
		public void ListStopsAtTheFirstFailureAndKeepsTheRowsBefore()
		{
			// Editing a row that isn't there returns false
			Assert.False(objDAC.ExecuteOperations(new ArrayList { Added(1), new Row(9, "X", DataRowState.Modified), Added(2) }));
			// Id 1 was saved before the failing edit, and Added(2) never ran, so one row remains.
			Assert.Equal("N1", Name(1));
			Assert.Equal(1L, Count());
			// An empty list also returns false.
			Assert.False(objDAC.ExecuteOperations(new ArrayList()));
		}

		[Fact]
		public void TransactionKeepsNothingOfAFailedList()
		{
			// Inside a transaction, the failed edit also undoes the add of id 1, so the count
			// stays 0.
			Assert.False(objDAC.ExecuteOperations(new ArrayList { Added(1), new Row(9, "X", DataRowState.Modified) }, true));
			Assert.Equal(0L, Count());
			// A duplicate key throws instead of returning false, keeps nothing, and the next
			// transactional list still succeeds.
			OleDbException e=Assert.Throws<OleDbException>(() => objDAC.ExecuteOperations(new ArrayList { Added(1), Added(1) }, true));
			Assert.Contains("Duplicate", e.Message);
			Assert.Equal(0L, Count());
			Assert.True(objDAC.ExecuteOperations(new ArrayList { Added(1) }, true));
			Assert.Equal(1L, Count());
		}

		[Fact]
		public void ExecuteThatAffectsNoRowReturnsFalse()
		{
			// Deleting a missing row affects 0 rows, so ExecuteSQL reports false.
			Assert.False(objDAC.ExecuteSQL("DELETE FROM dac_test WHERE id=?", P(1)));
		}

		[Fact]
		public void GetValueGivesNullForNoRowAndDBNullForNull()
		{
			// No row gives null, while a row whose name is NULL gives DBNull.Value.
			Assert.Null(Name(1));
			objDAC.ExecuteSQL("INSERT INTO dac_test (id) VALUES (?)", P(1));
			Assert.Equal(DBNull.Value, Name(1));
		}

		[Fact]
		public void WrongPasswordThrowsOleDbException()
		{
			// The constructor connects at once, so a bad password fails during construction.
			Assert.Throws<OleDbException>(() => new DataAccessComponent(Cnn.Replace("Password=dac", "Password=wrong")));
		}

		[Fact]
		public void NextCallAfterAClosedReaderOpensANewConnection()
		{
			objDAC.ReadSQL("SELECT name FROM dac_test", null).Close();
			// Read passes on the connection as it is, and the reader has closed it
			Assert.Throws<InvalidOperationException>(() => objDAC.Read(new Row(1, null, DataRowState.Unchanged)));
			// ExecuteOperation succeeds here, so it opens a connection of its own.
			Assert.True(objDAC.ExecuteOperation(Added(1)));
		}
		#endregion
	}//EOC
}
