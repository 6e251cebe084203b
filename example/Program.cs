// Plays the part of the client application that creates KNmBonif through COM (ProgId
// KNmBonifBD.KNmBonif): it logs in against the server at host:port, writes two rows to a
// provider, reads them back and asks the server's date.
// Usage: Example.exe host port user
using System;
using KNmBonifBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmBonif bonif = new KNmBonif();
            bonif.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int code = bonif.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: {0} {1}", code, error);
            if (code == 1)
            {
                bonif.Dispose();
                return 1;
            }

            bonif.AsignaEmpresa(new object[] { "01" });

            object ownerData = null;
            int errorCount;
            bonif.AS_ApplyUpdates("Empleados", new object[] { new object[] { 1, "Ana", 1000m }, new object[] { 2, "Luis", 1500m } },
                -1, out errorCount, ref ownerData);

            object parameters = DBNull.Value;
            int recsOut;
            object[] records = (object[])bonif.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: {0} registros", recsOut);
            foreach (object[] row in records)
                Console.WriteLine("  " + string.Join(" | ", row));

            Console.WriteLine("BuscarFechaServidor: {0}", bonif.BuscarFechaServidor());
            bonif.Dispose();
            return 0;
        }
    }
}
