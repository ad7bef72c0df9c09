// A short run of KNmPreem against an application server, such as the stand-in under stubs/AppServer:
//   dotnet run --project example -- HOST:PORT KNmPreemWCF USER
using System;
using KNmPreemBD;

// Show prints nested object arrays recursively in braces, so {1, {2, "Ana"}} prints as "{1, {2,
// Ana}}". Any other value goes through Convert.ToString, which turns null into an empty string.
string Show(object value) => value is object[] items ? "{" + string.Join(", ", Array.ConvertAll(items, Show)) + "}" : Convert.ToString(value);

using (KNmPreem server = new KNmPreem())
{
    // The first two arguments become the server's address and service name. The third is the user
    // given to ProgramLogin.
    server.Set_Appserver(args[0], args[1]);
    object dataOut;
    string error;
    int login = server.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
    Console.WriteLine("ProgramLogin: " + login + " " + Show(dataOut));
    // Returns on any non-empty error text. The tests expect an unreachable server to give code 0
    // with the exception text in error, so the code alone cannot show a failed login.
    if (!string.IsNullOrEmpty(error))
    {
        Console.WriteLine(error);
        return;
    }

    object ownerData = null;
    int errorCount;
    object applied = server.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errorCount, ref ownerData);
    // The tests expect a successful apply to return DBNull.Value, which is printed here as Null.
    Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "Null" : Show(applied)) + ", errors " + errorCount);

    // The tests expect a DBNull parameter to come back as an empty string.
    object parameters = DBNull.Value;
    int records;
    // A count of -1 asks for every row of the provider.
    object rows = server.AS_GetRecords("EMPLEADOS", -1, out records, 0, null, ref parameters, ref ownerData);
    Console.WriteLine("AS_GetRecords: " + records + " " + Show(rows));

    int result = server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out dataOut, out error);
    Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " " + error);

    Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
}
