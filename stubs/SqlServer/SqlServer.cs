// Stand-in for SQL Server, for CWrapperData's "SQLSERVER" data source. It listens on 127.0.0.1 only,
// speaks only as much TDS as Mono's SqlClient needs without encryption (pre-login, login, SQL
// batches and RPC calls of stored procedures) and hands each statement to SQLite on the database
// file it is started with. Result values go back as text. A stored procedure is SQL text kept by
// name in the table StoredProcedures (Name, Body) of that database, and runs with the RPC's
// NVARCHAR and INT parameters bound by name. No password is checked.
// Run: mono SqlServer.exe PORT DATABASE-FILE
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
  public static class Program
  {
    private const ushort DONE_ERROR = 0x02, DONE_COUNT = 0x10, CMD_SELECT = 0xC1;

    public static void Main(string[] args)
    {
      Start(int.Parse(args[0]), args[1]);
      Thread.Sleep(Timeout.Infinite);
    }

    // Serves each connection on a thread of its own until the listener is stopped.
    public static TcpListener Start(int port, string database)
    {
      using (SqliteDb oDb = new SqliteDb(database, true))
        oDb.Execute("CREATE TABLE IF NOT EXISTS StoredProcedures (Name TEXT PRIMARY KEY, Body TEXT)", null);
      TcpListener oListener = new TcpListener(IPAddress.Loopback, port);
      oListener.Start();
      new Thread(() =>
      {
        try
        {
          while (true)
          {
            TcpClient oClient = oListener.AcceptTcpClient();
            new Thread(() => Serve(oClient, database)) { IsBackground = true }.Start();
          }
        }
        catch (SocketException)
        {
        }
      }) { IsBackground = true }.Start();
      return oListener;
    }

    private static void Serve(TcpClient client, string database)
    {
      using (client)
      using (SqliteDb oDb = new SqliteDb(database, true))
      {
        NetworkStream stream = client.GetStream();
        byte type;
        byte[] message;
        while ((message = Receive(stream, out type)) != null)
        {
          BinaryWriter reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
          if (type == 0x12)
            PreLogin(reply);
          else if (type == 0x10)
            Login(reply);
          else if (type == 0x01)
            Run(reply, oDb, Encoding.Unicode.GetString(message, Headers(message), message.Length - Headers(message)), null, 0xFD);
          else if (type == 0x03)
            Call(reply, oDb, message);
          Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
        }
      }
    }

    // A message is one or more packets, each with an 8-byte header; the last has status bit 1.
    private static byte[] Receive(NetworkStream stream, out byte type)
    {
      MemoryStream message = new MemoryStream();
      byte[] header = new byte[8];
      do
      {
        if (!Read(stream, header))
        {
          type = 0;
          return null;
        }
        byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
        Read(stream, body);
        message.Write(body, 0, body.Length);
      } while ((header[1] & 1) == 0);
      type = header[0];
      return message.ToArray();
    }

    private static bool Read(NetworkStream stream, byte[] buffer)
    {
      for (int done = 0, n; done < buffer.Length; done += n)
        if ((n = stream.Read(buffer, done, buffer.Length - done)) == 0)
          return false;
      return true;
    }

    // Replies go out as tabular-result packets of at most 4096 bytes, the default packet size.
    private static void Send(NetworkStream stream, byte[] data)
    {
      int offset = 0;
      do
      {
        int size = Math.Min(4088, data.Length - offset);
        bool last = offset + size == data.Length;
        byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 };
        stream.Write(header, 0, 8);
        stream.Write(data, offset, size);
        offset += size;
      } while (offset < data.Length);
    }

    private static void PreLogin(BinaryWriter reply)
    {
      // VERSION at offset 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported), terminator
      reply.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 14, 0, 0, 0, 0, 0, 0x02 });
    }

    private static void Login(BinaryWriter reply)
    {
      // The collation that SqlClient sends its string parameters with: LCID 0x0409, sort id 0
      Token(reply, 0xE3, w => w.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x00, 0 }));
      Token(reply, 0xAD, w =>
      {
        w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }); // interface, TDS 7.4
        BVarChar(w, "SqlServer stand-in");
        w.Write(new byte[] { 14, 0, 0, 0 });
      });
      Done(reply, 0xFD, 0, 0, 0);
    }

    // A batch and an RPC call start with ALL_HEADERS, whose first 4 bytes give its length.
    private static int Headers(byte[] message)
    {
      return BitConverter.ToInt32(message, 0);
    }

    // An RPC call: the procedure's name, option flags, then each parameter's name, status, type
    // and value. SqlClient sends string values as NVARCHAR, unless another type is declared.
    private static void Call(BinaryWriter reply, SqliteDb db, byte[] message)
    {
      BinaryReader oReader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
      oReader.BaseStream.Position = Headers(message);
      string name = Encoding.Unicode.GetString(oReader.ReadBytes(oReader.ReadUInt16() * 2));
      oReader.ReadUInt16();
      Dictionary<string, string> args = new Dictionary<string, string>();
      while (oReader.BaseStream.Position < message.Length)
      {
        string arg = Encoding.Unicode.GetString(oReader.ReadBytes(oReader.ReadByte() * 2));
        oReader.ReadByte();
        byte kind = oReader.ReadByte();
        if (kind == 0x26 && oReader.ReadByte() == 4) // INT: its length, then its value
        {
          args[arg] = oReader.ReadByte() == 0 ? null : oReader.ReadInt32().ToString(CultureInfo.InvariantCulture);
          continue;
        }
        if (kind != 0xE7)
        {
          Error(reply, "The stand-in takes NVARCHAR and INT parameters only.", 0xFE);
          return;
        }
        oReader.ReadBytes(2 + 5);
        int size = oReader.ReadUInt16();
        args[arg] = size == 0xFFFF ? null : Encoding.Unicode.GetString(oReader.ReadBytes(size));
      }
      DataTable oBody = db.Execute("SELECT Body FROM StoredProcedures WHERE Name = @Name", new Dictionary<string, string> { { "@Name", name } });
      if (oBody.Rows.Count == 0)
        Error(reply, "Could not find stored procedure '" + name + "'.", 0xFE);
      else
        Run(reply, db, oBody.Rows[0][0].ToString(), args, 0xFE);
    }

    // The rows of the last statement that has any, as NVARCHAR columns, or the rows changed.
    private static void Run(BinaryWriter reply, SqliteDb db, string sql, Dictionary<string, string> args, byte done)
    {
      DataTable oTable;
      try
      {
        oTable = db.Execute(sql, args);
      }
      catch (DataException ex)
      {
        Error(reply, ex.Message, done);
        return;
      }
      if (oTable == null)
      {
        Done(reply, done, DONE_COUNT, 0, db.Changes);
        return;
      }
      reply.Write((byte)0x81);
      reply.Write((ushort)oTable.Columns.Count);
      foreach (DataColumn oColumn in oTable.Columns)
      {
        reply.Write(0); // user type
        reply.Write((ushort)1); // nullable
        reply.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x00 }); // NVARCHAR(4000)
        BVarChar(reply, oColumn.ColumnName);
      }
      foreach (DataRow oRow in oTable.Rows)
      {
        reply.Write((byte)0xD1);
        foreach (object value in oRow.ItemArray)
        {
          if (value == DBNull.Value)
          {
            reply.Write((ushort)0xFFFF);
            continue;
          }
          byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
          reply.Write((ushort)text.Length);
          reply.Write(text);
        }
      }
      Done(reply, done, DONE_COUNT, CMD_SELECT, oTable.Rows.Count);
    }

    private static void Error(BinaryWriter reply, string message, byte done)
    {
      Token(reply, 0xAA, w =>
      {
        w.Write(50000); // number
        w.Write(new byte[] { 1, 16 }); // state, class
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(w, "127.0.0.1");
        BVarChar(w, "");
        w.Write(1); // line
      });
      Done(reply, done, DONE_ERROR, 0, 0);
    }

    private static void Done(BinaryWriter reply, byte token, ushort status, ushort command, long count)
    {
      reply.Write(token);
      reply.Write(status);
      reply.Write(command);
      reply.Write(count);
    }

    // A token whose body is preceded by its length in 2 bytes.
    private static void Token(BinaryWriter reply, byte token, Action<BinaryWriter> body)
    {
      MemoryStream data = new MemoryStream();
      body(new BinaryWriter(data, Encoding.Unicode));
      reply.Write(token);
      reply.Write((ushort)data.Length);
      reply.Write(data.ToArray());
    }

    private static void BVarChar(BinaryWriter writer, string text)
    {
      writer.Write((byte)text.Length);
      writer.Write(Encoding.Unicode.GetBytes(text));
    }
  }
}
