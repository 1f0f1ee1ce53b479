// Starts the stand-in for the e-dokumenty Storage API:
//   mono EDokumenty.exe <base address> <gateway key file> [password]
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace EDokumenty
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new Storage(args[0], new X509Certificate2(args[1], args.Length > 2 ? args[2] : null));
            Console.WriteLine("e-dokumenty stand-in listening at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
