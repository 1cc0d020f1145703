using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Xunit;

namespace KSoGraveBD.Tests
{
	/// <summary>
	/// Each test opens the stand-in server in-process on a free port and calls it through
	/// KSoGrave as a COM caller would.
	/// </summary>
	public class KSoGraveTests : IDisposable
	{
		private static readonly object[] login = { "PRG", "ana", "01", "secret" };
		private readonly int port;
		private ServiceHost host;
		private readonly KSoGrave grave = new KSoGrave();
		private object owner;

		public KSoGraveTests()
		{
			// Binding to port 0 lets the OS choose a free port. The listener is stopped at once so
			// that the service host can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			host = KSoGraveWCF.Program.Open(port);
			grave.Set_Appserver("localhost", port.ToString());
		}

		public void Dispose()
		{
			// Abort drops the host at once instead of waiting for open sessions to close.
			host.Abort();
		}

		private void Login()
		{
			object row;
			string error;
			Assert.Equal(0, grave.ProgramLogin(login, out row, out error));
		}

		private static string Text(object packet)
		{
			return Encoding.UTF8.GetString((byte[])packet);
		}

		private object[] Sql(string sql)
		{
			object rows;
			string error;
			// The helper asserts success. Each element of the result is one row, as an object[].
			Assert.Equal(0, grave.EjecutarSQL(new object[] { sql }, out rows, out error));
			return (object[])rows;
		}

		[Fact]
		public void ProgramLoginReturnsTheRowOrTheError()
		{
			object data;
			string error;
			Assert.Equal(0, grave.ProgramLogin(login, out data, out error));
			var row = (object[])((object[])data)[0];
			Assert.Equal(23, row.Length);
			Assert.Equal("PRG.dll", row[0]);
			Assert.Equal("ana", row[3]);
			Assert.Equal("01", row[8]);

			Assert.Equal(1, grave.ProgramLogin(new object[] { "PRG", "ana", "01", "" }, out data, out error));
			Assert.NotEmpty(error);
			Assert.Empty((object[])data);
		}

		[Fact]
		public void EjecutarSQLReturnsRowsOrTheError()
		{
			Login();
			var rows = Sql("create table sql1(a, b); insert into sql1 values (1, 'x'); select * from sql1");
			// SQLite returns integers as long. The rows come from every result set, and only the
			// select yields any.
			Assert.Equal(new object[] { 1L, "x" }, (object[])Assert.Single(rows));

			object data;
			string error;
			Assert.Equal(1, grave.EjecutarSQL(new object[] { "selec 1" }, out data, out error));
			Assert.Contains("syntax error", error);
			Assert.Empty((object[])data);
		}

		[Fact]
		public void ApplyUpdatesThenGetRecords()
		{
			Login();
			Sql("create table upd(a, b)");
			int errors;
			Assert.Equal(DBNull.Value, grave.AS_ApplyUpdates("upd", Encoding.UTF8.GetBytes("1\tx\n2\ty"), -1, out errors, ref owner));
			Assert.Equal(0, errors);

			int count;
			object parameters = DBNull.Value;
			// A null command text is expected to read the whole table, and Count -1 means no
			// limit. The fields come back as text because the delta bound them as strings.
			Assert.Equal("1\tx\n2\ty", Text(grave.AS_GetRecords("upd", -1, out count, 0, null, ref parameters, ref owner)));
			Assert.Equal(2, count);
			Assert.Equal("", parameters);
		}

		[Fact]
		public void ProviderNamesParamsAndRowRequest()
		{
			Login();
			Sql("create table prov(id, name); insert into prov values (1, 'x'), (2, 'y')");
			Assert.Contains("prov", Text(grave.AS_GetProviderNames()).Split('\n'));
			Assert.Equal("id\tname", Text(grave.AS_GetParams("prov", ref owner)));
			// RowRequest compares the first column as text, so 2 selects the row "2\ty".
			Assert.Equal("2\ty", Text(grave.AS_RowRequest("prov", 2, 0, ref owner)));
		}

		[Fact]
		public void DataRequestAndExecute()
		{
			Login();
			Sql("create table exe(a)");
			object parameters = null;
			grave.AS_Execute("exe", "insert into exe values (1), (2)", ref parameters, ref owner);
			// Params receives the affected-row count as an int. DataRequest gives the first column
			// of the first row, a long for count(*).
			Assert.Equal(2, parameters);
			Assert.Equal(2L, grave.AS_DataRequest("exe", new object[] { "select count(*) from exe" }));
		}

		[Fact]
		public void UnknownProviderReachesTheCallerAsCOMException()
		{
			Login();
			int count;
			object parameters = "";
			var exception = Assert.Throws<COMException>(() => grave.AS_GetRecords("nope", -1, out count, 0, "", ref parameters, ref owner));
			Assert.Contains("no such table: nope", exception.Message);
		}

		[Fact]
		public void GenericShowsCompanyAndProgramExit()
		{
			object data;
			Assert.Equal(1, grave.Generic(DBNull.Value, out data));

			Login();
			grave.AsignaEmpresa(new object[] { "02" });
			grave.ActualizarSalidas("PRG");
			Assert.Equal(0, grave.Generic(new object[] { "x" }, out data));
			// Generic prefixes the input with user, company and program. AsignaEmpresa changed the
			// company, and ActualizarSalidas emptied the program.
			Assert.Equal(new object[] { "ana", "02", "", "x" }, (object[])data);
		}

		[Fact]
		public void ServerDateProgramPathsAndRMT()
		{
			Login();
			Assert.InRange(grave.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			object paths;
			grave.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "", "", "ana", out paths);
			Assert.Equal(new object[] { "A.dll", "B.dll" }, (object[])paths);
			Assert.Equal(3, grave.GenerarRMT(new object[] { 1, 2, 3 }));
		}

		[Fact]
		public void DisposeClosesTheSession()
		{
			Login();
			grave.Dispose();
			object data;
			Assert.Throws<COMException>(() => grave.Generic(DBNull.Value, out data));
		}

		[Fact]
		public void GetRecordsLogsInAgainAfterTheServerRestarts()
		{
			Login();
			Sql("create table again(a); insert into again values (7)");
			// The new host has no session, so the call can succeed only if KSoGrave logs in again.
			host.Close();
			host = KSoGraveWCF.Program.Open(port);

			int count;
			object parameters = "";
			Assert.Equal("7", Text(grave.AS_GetRecords("again", -1, out count, 0, "", ref parameters, ref owner)));
			object data;
			Assert.Equal(0, grave.Generic(DBNull.Value, out data));
		}

		[Fact]
		public void WritesWhoseReplyIsLostAreNotSentAgain()
		{
			Login();
			Sql("create table lost(a)");
			var other = new KSoGrave();
			other.Set_Appserver("localhost", port.ToString());
			object row;
			string error;
			other.ProgramLogin(login, out row, out error);
			// The server still runs the insert and the queued delta when it restarts under both calls.
			Exception sql = null, updates = null;
			var first = new Thread(() => sql = Record.Exception(() => Sql("insert into lost values (1); with recursive c(x) as (select 1 union all select x + 1 from c where x < 20000000) select count(*) from c")));
			var second = new Thread(() => updates = Record.Exception(() =>
			{
				int errors;
				other.AS_ApplyUpdates("lost", Encoding.UTF8.GetBytes("2"), -1, out errors, ref owner);
			}));
			first.Start();
			Thread.Sleep(500);
			second.Start();
			Thread.Sleep(500);
			host.Close();
			host = KSoGraveWCF.Program.Open(port);
			first.Join();
			second.Join();
			Assert.IsType<COMException>(sql);
			Assert.IsType<COMException>(updates);

			grave.Set_Appserver("localhost", port.ToString());
			Login();
			// Each value appears once, so neither call was sent again. 1 comes back as a long,
			// while "2" comes back as text because it was bound as a string, and SQLite sorts
			// integers before text.
			Assert.Equal(new object[] { new object[] { 1L }, new object[] { "2" } }, Sql("select a from lost order by a"));
		}
	}
}
