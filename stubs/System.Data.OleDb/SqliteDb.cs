// SQLite through Debian's libsqlite3: the engine that the OLE DB and SQL Server stand-ins hand their
// SQL to.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Data
{
  internal sealed class SqliteDb : IDisposable
  {
    private const string Lib = "libsqlite3.so.0";
    [DllImport(Lib)] private static extern int sqlite3_open_v2(byte[] filename, out IntPtr db, int flags, IntPtr vfs);
    [DllImport(Lib)] private static extern int sqlite3_close_v2(IntPtr db);
    [DllImport(Lib)] private static extern IntPtr sqlite3_errmsg16(IntPtr db);
    [DllImport(Lib)] private static extern int sqlite3_total_changes(IntPtr db);
    [DllImport(Lib)] private static extern int sqlite3_prepare16_v2(IntPtr db, IntPtr sql, int nByte, out IntPtr stmt, out IntPtr tail);
    [DllImport(Lib)] private static extern int sqlite3_bind_parameter_index(IntPtr stmt, byte[] name);
    [DllImport(Lib, CharSet = CharSet.Unicode)] private static extern int sqlite3_bind_text16(IntPtr stmt, int index, string value, int nByte, IntPtr destructor);
    [DllImport(Lib)] private static extern int sqlite3_step(IntPtr stmt);
    [DllImport(Lib)] private static extern int sqlite3_finalize(IntPtr stmt);
    [DllImport(Lib)] private static extern int sqlite3_column_count(IntPtr stmt);
    [DllImport(Lib)] private static extern IntPtr sqlite3_column_name16(IntPtr stmt, int index);
    [DllImport(Lib)] private static extern int sqlite3_column_type(IntPtr stmt, int index);
    [DllImport(Lib)] private static extern long sqlite3_column_int64(IntPtr stmt, int index);
    [DllImport(Lib)] private static extern double sqlite3_column_double(IntPtr stmt, int index);
    [DllImport(Lib)] private static extern IntPtr sqlite3_column_text16(IntPtr stmt, int index);

    private const int SQLITE_ROW = 100, SQLITE_DONE = 101;
    private IntPtr _db;

    // The rows that the last Execute inserted, updated or deleted.
    public int Changes;

    public SqliteDb(string pPath, bool pCreate)
    {
      // SQLITE_OPEN_READWRITE, and SQLITE_OPEN_CREATE when asked
      int rc = sqlite3_open_v2(Encoding.UTF8.GetBytes(pPath + "\0"), out _db, pCreate ? 6 : 2, IntPtr.Zero);
      if (rc != 0)
      {
        string msg = Error();
        Dispose();
        throw new DataException(msg + " (" + pPath + ")");
      }
    }

    // Runs each statement of pSql in turn, with pArgs bound by name; returns the rows of the last
    // statement that has columns, or null when none has.
    public DataTable Execute(string pSql, IDictionary<string, string> pArgs)
    {
      DataTable oTable = null;
      int before = sqlite3_total_changes(_db);
      IntPtr text = Marshal.StringToHGlobalUni(pSql);
      try
      {
        IntPtr next = text;
        // Each statement in the text runs in turn, unlike the Jet provider, which takes one
        // statement per command.
        while (true)
        {
          IntPtr stmt;
          Check(sqlite3_prepare16_v2(_db, next, -1, out stmt, out next));
          if (stmt == IntPtr.Zero)
            break;
          try
          {
            if (pArgs != null)
              foreach (KeyValuePair<string, string> arg in pArgs)
              {
                // Arguments are matched to the statement's parameters by name, and a name that the
                // statement lacks is skipped, unlike OLE DB, which binds parameters by position.
                int index = sqlite3_bind_parameter_index(stmt, Encoding.UTF8.GetBytes(arg.Key + "\0"));
                if (index > 0)
                  Check(sqlite3_bind_text16(stmt, index, arg.Value, -1, new IntPtr(-1)));
              }
            int columns = sqlite3_column_count(stmt);
            DataTable oRows = new DataTable();
            for (int i = 0; i < columns; i++)
              oRows.Columns.Add(Marshal.PtrToStringUni(sqlite3_column_name16(stmt, i)), typeof(object));
            int rc;
            while ((rc = sqlite3_step(stmt)) == SQLITE_ROW)
            {
              object[] values = new object[columns];
              for (int i = 0; i < columns; i++)
                values[i] = Value(stmt, i);
              oRows.Rows.Add(values);
            }
            if (rc != SQLITE_DONE)
              Check(rc);
            if (columns > 0)
              oTable = oRows;
          }
          finally
          {
            sqlite3_finalize(stmt);
          }
        }
      }
      finally
      {
        Marshal.FreeHGlobal(text);
      }
      Changes = sqlite3_total_changes(_db) - before;
      return oTable;
    }

    private static object Value(IntPtr stmt, int index)
    {
      switch (sqlite3_column_type(stmt, index))
      {
        case 1: return sqlite3_column_int64(stmt, index);
        case 2: return sqlite3_column_double(stmt, index);
        case 5: return DBNull.Value;
        default: return Marshal.PtrToStringUni(sqlite3_column_text16(stmt, index));
      }
    }

    private void Check(int rc)
    {
      if (rc != 0)
        throw new DataException(Error());
    }

    private string Error()
    {
      return Marshal.PtrToStringUni(sqlite3_errmsg16(_db));
    }

    public void Dispose()
    {
      sqlite3_close_v2(_db);
      _db = IntPtr.Zero;
    }
  }
}
