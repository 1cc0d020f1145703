/*
 * Logs in to the application server named by the arguments, prints two fields of the login row,
 * runs the SQL argument and prints its result rows, then prints the server date and disposes the
 * client. Each failing call prints its code and error message instead of data.
 */
using System;
using KSoGraveBD;

namespace Example
{
	/// <summary>
	/// A caller of KSoGrave: Example host port program user company password sql
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			var grave = new KSoGrave();
			grave.Set_Appserver(args[0], args[1]);
			object data;
			string error;
			int code = grave.ProgramLogin(new object[] { args[2], args[3], args[4], args[5] }, out data, out error);
			if (code != 0)
			{
				Console.WriteLine("ProgramLogin returned " + code + ": " + error);
			}
			else
			{
				var row = (object[])((object[])data)[0];
				Console.WriteLine("User " + row[12] + ", company " + row[8]);
			}
			code = grave.EjecutarSQL(new object[] { args[6] }, out data, out error);
			if (code != 0)
			{
				Console.WriteLine("EjecutarSQL returned " + code + ": " + error);
			}
			else
			{
				// string.Join writes a null field as an empty string, so each row prints as one
				// tab-separated line.
				foreach (object[] row in (object[])data)
				{
					Console.WriteLine(string.Join("\t", row));
				}
			}
			Console.WriteLine("Server date " + grave.BuscarFechaServidor());
			grave.Dispose();
		}
	}
}
