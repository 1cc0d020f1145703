// Stand-in for the application server behind IKSoGraveWCF: each session keeps its login, and all
// data lives in one in-memory SQLite database shared by the whole process. Under Mono a part typed
// object carries only scalars and byte[], so a data packet is UTF-8 text, a row a line, fields
// separated by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Mono.Data.Sqlite;
using KSoGraveBD.ServiceReference;

namespace KSoGraveWCF
{
	// Mono's dispatcher sends the reason of a thrown FaultException only when exception details
	// are included; otherwise every fault reaches the caller as a generic internal error.
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class KSoGraveService : IKSoGraveWCF
	{
		private static readonly SqliteConnection db = Open();
		private string user;
		private string company;
		private string program;

		private static SqliteConnection Open()
		{
			var connection = new SqliteConnection("Data Source=:memory:");
			connection.Open();
			return connection;
		}

		/// <summary>
		/// Runs sql with values as its parameters @p0, @p1, … and hands the command to run. An
		/// SQLite error is thrown as a FaultException with its message, so the session stays open.
		/// </summary>
		private static T Sql<T>(string sql, IEnumerable<object> values, Func<SqliteCommand, T> run)
		{
			lock (db)
			{
				try
				{
					using (var command = new SqliteCommand(sql, db))
					{
						int i = 0;
						foreach (var value in values)
						{
							command.Parameters.AddWithValue("@p" + i++, value);
						}
						return run(command);
					}
				}
				catch (SqliteException exception)
				{
					throw new FaultException(exception.Message);
				}
			}
		}

		/// <summary>The rows of every result set of sql, each an object[] of its values.</summary>
		private static List<object[]> Rows(string sql)
		{
			return Sql(sql, new object[0], command =>
			{
				var rows = new List<object[]>();
				using (var reader = command.ExecuteReader())
				{
					do
					{
						while (reader.Read())
						{
							var row = new object[reader.FieldCount];
							reader.GetValues(row);
							rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
						}
					}
					while (reader.NextResult());
				}
				return rows;
			});
		}

		private static byte[] Packet(IEnumerable<object[]> rows)
		{
			return Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(row => string.Join("\t", row))));
		}

		private static IEnumerable<string[]> Unpack(object packet)
		{
			return Encoding.UTF8.GetString((byte[])packet).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split('\t'));
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			ErrorCount = 0;
			foreach (var row in Unpack(Delta))
			{
				try
				{
					Sql("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", row.Select((v, i) => "@p" + i)) + ")", row, command => command.ExecuteNonQuery());
				}
				catch (FaultException)
				{
					ErrorCount++;
				}
			}
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			var rows = Rows(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText);
			if (Count > 0)
			{
				rows = rows.Take(Count).ToList();
			}
			RecsOut = rows.Count;
			return Packet(rows);
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			return Rows((string)Data[0]).Select(row => row[0]).FirstOrDefault();
		}

		public object AS_GetProviderNames()
		{
			return Packet(Rows("SELECT name FROM sqlite_master WHERE type = 'table'"));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			var names = Sql("SELECT * FROM " + ProviderName, new object[0], command =>
			{
				using (var reader = command.ExecuteReader())
				{
					return Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray();
				}
			});
			return Packet(new[] { names });
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			return Packet(Rows("SELECT * FROM " + ProviderName).Where(row => Convert.ToString(row[0]) == Convert.ToString(Row)));
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Params = Sql(CommandText, new object[0], command => command.ExecuteNonQuery());
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pDataOUT = new object[0];
			if ((string)pDataIN[1] == "" || (string)pDataIN[3] == "")
			{
				pStError = "Usuario y password son obligatorios";
				return 1;
			}
			program = (string)pDataIN[0];
			user = (string)pDataIN[1];
			company = (string)pDataIN[2];
			var row = Enumerable.Repeat((object)"", 23).ToArray();
			row[0] = row[15] = program + ".dll";
			row[3] = row[11] = row[12] = user;
			row[7] = row[8] = company;
			row[9] = program;
			pDataOUT = new object[] { row };
			pStError = "";
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			if (user == null)
			{
				pDataOUT = new object[0];
				return 1;
			}
			pDataOUT = new object[] { user, company, program }.Concat(pDataIN).ToArray();
			return 0;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			if (pStCodProg == program)
			{
				program = "";
			}
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			pDataOUT = pArrPrograma.Select(p => (object)(p + ".dll")).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			company = (string)pDataIN[0];
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			try
			{
				pDataOUT = Rows((string)pDataIN[0]).ToArray<object>();
				pStError = "";
				return 0;
			}
			catch (FaultException exception)
			{
				pDataOUT = new object[0];
				pStError = exception.Message;
				return 1;
			}
		}
	}
}
