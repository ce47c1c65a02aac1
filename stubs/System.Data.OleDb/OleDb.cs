// Stand-in for the OLE DB classes and the Jet provider with its Access data file, with only the
// members that CWrapperData calls. It hands the SQL to SQLite on the file that the connect string's
// Data Source names; the password part is accepted and not checked. A stored query is SQL text kept
// by name in a table StoredProcedures (Name, Body), run with the command's parameters bound by name.
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.OleDb
{
  public sealed class OleDbException : Exception
  {
    internal OleDbException(string message) : base(message)
    {
    }
  }

  public sealed class OleDbConnection
  {
    private readonly string _ConnectString;
    internal SqliteDb Db;

    public OleDbConnection(string connectionString)
    {
      _ConnectString = connectionString;
    }

    public ConnectionState State
    {
      get { return Db == null ? ConnectionState.Closed : ConnectionState.Open; }
    }

    public void Open()
    {
      DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder();
      oBuilder.ConnectionString = _ConnectString;
      try
      {
        // Jet reads a backslash in the path as a separator.
        Db = new SqliteDb(oBuilder["Data Source"].ToString().Replace('\\', '/'), false);
      }
      catch (DataException ex)
      {
        throw new OleDbException(ex.Message);
      }
    }

    public void Close()
    {
      Db.Dispose();
      Db = null;
    }
  }

  public sealed class OleDbCommand : IDisposable
  {
    private readonly string _CommandText;
    private readonly OleDbConnection _oConnection;

    public OleDbCommand(string cmdText, OleDbConnection connection)
    {
      _CommandText = cmdText;
      _oConnection = connection;
    }

    public CommandType CommandType { get; set; }

    public List<OleDbParameter> Parameters { get; } = new List<OleDbParameter>();

    internal DataTable Execute()
    {
      try
      {
        Dictionary<string, string> args = new Dictionary<string, string>();
        foreach (OleDbParameter oParam in Parameters)
          args[oParam.ParameterName] = Convert.ToString(oParam.Value);
        if (CommandType != CommandType.StoredProcedure)
          return _oConnection.Db.Execute(_CommandText, args);
        DataTable oBody = _oConnection.Db.Execute("SELECT Body FROM StoredProcedures WHERE Name = @Name", new Dictionary<string, string> { { "@Name", _CommandText } });
        if (oBody.Rows.Count == 0)
          throw new OleDbException("The stored query '" + _CommandText + "' is not found.");
        return _oConnection.Db.Execute(oBody.Rows[0][0].ToString(), args);
      }
      catch (DataException ex)
      {
        throw new OleDbException(ex.Message);
      }
    }

    public object ExecuteScalar()
    {
      DataTable oTable = Execute();
      return oTable != null && oTable.Rows.Count > 0 ? oTable.Rows[0][0] : null;
    }

    public int ExecuteNonQuery()
    {
      Execute();
      return _oConnection.Db.Changes;
    }

    public void Dispose()
    {
    }
  }

  public sealed class OleDbParameter
  {
    public string ParameterName { get; set; }
    public object Value { get; set; }
    public ParameterDirection Direction { get; set; }
  }

  public sealed class OleDbDataAdapter : IDisposable
  {
    private readonly OleDbCommand _oSelectCommand;

    public OleDbDataAdapter(OleDbCommand selectCommand)
    {
      _oSelectCommand = selectCommand;
    }

    public int Fill(DataTable dataTable)
    {
      DataTable oTable = _oSelectCommand.Execute();
      if (oTable != null)
        dataTable.Merge(oTable);
      return dataTable.Rows.Count;
    }

    public void Dispose()
    {
    }
  }
}
