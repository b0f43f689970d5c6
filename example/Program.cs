/*
 * Exercises DataAccessComponent end to end against a MariaDB database. It rebuilds a customer
 * table and two stored procedures, then saves Customer objects one at a time, as a list and as a
 * list in a transaction. It then reads the data back as a container, readers, tables, data sets
 * and single values, printing each result. Customer turns its RowState-chosen Add, Edit and Delete
 * into positional SQL on the Command it is given. Each step sees the rows left by the steps before
 * it, so the printed counts depend on this order.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using DAC;

/// <summary>
/// A customer row, saved and read through DataAccessComponent
/// </summary>
class Customer : DataAccessContainer
{
	public int Id;
	public string Name;

	public Customer(int id, string name, DataRowState state)
	{
		Id=id;
		Name=name;
		RowState=state;
	}//EOC

	/// <summary>
	/// Binds the values to the ? marks in the order given, so callers must list them as they appear
	/// in the SQL. It returns true only when at least one row was affected, so updating or deleting
	/// a missing id gives false. Unlike Read, it leaves Connection, CommandType and any existing
	/// Parameters as Command arrives.
	/// </summary>
	bool Run(string sql, params object[] values)
	{
		Command.CommandText=sql;
		foreach(object value in values)
		{Command.Parameters.Add(new OleDbParameter("", value));}
		return Command.ExecuteNonQuery()>0;
	}//EOM

	public override bool Add() { return Run("INSERT INTO customer (id, name) VALUES (?, ?)", Id, Name); }
	/// <summary>
	/// Name comes before Id because the SET placeholder precedes the WHERE placeholder.
	/// </summary>
	public override bool Edit() { return Run("UPDATE customer SET name=? WHERE id=?", Name, Id); }
	public override bool Delete() { return Run("DELETE FROM customer WHERE id=?", Id); }

	public override bool Read()
	{
		Command.Connection=Connection;
		Command.CommandType=CommandType.Text;
		// Clearing leaves only id bound to the single ? in the query.
		Command.Parameters.Clear();
		Command.CommandText="SELECT name FROM customer WHERE id=?";
		Command.Parameters.Add(new OleDbParameter("id", Id));
		object name=Command.ExecuteScalar();
		// A missing row makes ExecuteScalar return null, so Read returns false. A NULL name comes
		// back as DBNull, which is not null, so Read returns true while Name is left null by the
		// as cast.
		Name=name as string;
		return name!=null;
	}//EOM
}//EOC

class Program
{
	static OleDbParameter[] Id(int id) { return new OleDbParameter[] { new OleDbParameter("pid", id) }; }

	static void Main(string[] args)
	{
		// A first command-line argument, when given, replaces the built-in connection string.
		string cnnString=args.Length>0?args[0]:"Provider=MariaDB;Server=localhost;Database=dac;User ID=dac;Password=dac";
		DataAccessComponent objDAC = new DataAccessComponent(cnnString);
		Console.WriteLine("Connected");

		// Dropping and recreating the table and procedures lets every run start from an empty
		// table.
		objDAC.ExecuteSQL("DROP TABLE IF EXISTS customer", null);
		objDAC.ExecuteSQL("DROP PROCEDURE IF EXISTS customer_from", null);
		objDAC.ExecuteSQL("DROP PROCEDURE IF EXISTS customer_add", null);
		objDAC.ExecuteSQL("CREATE TABLE customer (id INT PRIMARY KEY, name VARCHAR(50))", null);
		objDAC.ExecuteSQL("CREATE PROCEDURE customer_from(IN pid INT) SELECT id, name FROM customer WHERE id>=pid ORDER BY id", null);
		objDAC.ExecuteSQL("CREATE PROCEDURE customer_add(IN pid INT, IN pname VARCHAR(50)) INSERT INTO customer VALUES (pid, pname)", null);

		// One object moves through Added, Modified and Deleted, and its RowState picks the
		// operation, so id 1 is gone afterwards.
		Customer objCustomer = new Customer(1, "Ann", DataRowState.Added);
		Console.WriteLine("Added: " + objDAC.ExecuteOperation(objCustomer));
		objCustomer.Name="Anna";
		objCustomer.RowState=DataRowState.Modified;
		Console.WriteLine("Modified: " + objDAC.ExecuteOperation(objCustomer));
		objCustomer.RowState=DataRowState.Deleted;
		Console.WriteLine("Deleted: " + objDAC.ExecuteOperation(objCustomer));

		ArrayList arrCustomers = new ArrayList { new Customer(1, "Ann", DataRowState.Added), new Customer(2, "Bob", DataRowState.Added) };
		Console.WriteLine("List: " + objDAC.ExecuteOperations(arrCustomers));
		// Adds id 3 and renames id 1 to Anna together, leaving 1 Anna, 2 Bob and 3 Cid.
		arrCustomers = new ArrayList { new Customer(3, "Cid", DataRowState.Added), new Customer(1, "Anna", DataRowState.Modified) };
		Console.WriteLine("List in a transaction: " + objDAC.ExecuteOperations(arrCustomers, true));

		// Opened first because Read works on the connection as it stands.
		objDAC.OpenConnection();
		objCustomer = new Customer(1, null, DataRowState.Unchanged);
		Console.WriteLine("Read: " + objDAC.Read(objCustomer) + " " + objCustomer.Name);

		// With ids 1 to 3 stored, the rows from id 2 are 2 Bob and 3 Cid.
		OleDbDataReader dr=objDAC.ReadSQL("SELECT id, name FROM customer WHERE id>=? ORDER BY id", Id(2));
		while(dr.Read()) {Console.WriteLine("ReadSQL: " + dr["id"] + " " + dr["name"]);}
		dr.Close();
		dr=objDAC.ReadSP("customer_from", Id(2));
		while(dr.Read()) {Console.WriteLine("ReadSP: " + dr["id"] + " " + dr["name"]);}
		dr.Close();

		// Expected: 3 rows from id 1, then 2 rows from id 2 through the procedure. The data sets
		// hold 1 table with 1 row, then 1 table with 3 rows, since customer_from has a single
		// SELECT.
		Console.WriteLine("ReadDataTableSQL rows: " + objDAC.ReadDataTableSQL("SELECT * FROM customer WHERE id>=?", Id(1)).Rows.Count);
		Console.WriteLine("ReadDataTableSP rows: " + objDAC.ReadDataTableSP("customer_from", Id(2)).Rows.Count);
		DataSet ds=objDAC.ReadDataSetSQL("SELECT * FROM customer WHERE id>=?", Id(3));
		Console.WriteLine("ReadDataSetSQL: " + ds.Tables.Count + " table, " + ds.Tables[0].Rows.Count + " rows");
		ds=objDAC.ReadDataSetSP("customer_from", Id(1));
		Console.WriteLine("ReadDataSetSP: " + ds.Tables.Count + " table, " + ds.Tables[0].Rows.Count + " rows");

		Console.WriteLine("ExecuteSQL: " + objDAC.ExecuteSQL("UPDATE customer SET name=? WHERE id=?", new OleDbParameter[] { new OleDbParameter("name", "Bert"), new OleDbParameter("id", 2) }));
		// After renaming id 2 to Bert and adding 4 Dee, the count is 4, and customer_from from id
		// 4 yields 4 as its first value.
		Console.WriteLine("ExecuteSP: " + objDAC.ExecuteSP("customer_add", new OleDbParameter[] { new OleDbParameter("pid", 4), new OleDbParameter("pname", "Dee") }));
		Console.WriteLine("GetValueSQL: " + objDAC.GetValueSQL("SELECT COUNT(*) FROM customer", null));
		Console.WriteLine("GetValueSP: " + objDAC.GetValueSP("customer_from", Id(4)));
	}//EOM
}//EOC
