using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Bramki;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bramki.Tests
{
    /// <summary>
    /// Test data, the user's certificate store and the program's start behind the licence check.
    /// </summary>
    internal static class Pomoc
    {
        public static readonly string Dane = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dane") + "/";

        static Pomoc()
        {
            // The signer's certificate with its private key, and the MF certificate without one.
            Certmgr("-add -c -p test My " + Dane + "signer.pfx");
            Certmgr("-add -c My " + Dane + "mf.cer");
        }

        private static void Certmgr(string argumenty)
        {
            using (Process proces = Process.Start(new ProcessStartInfo("certmgr", argumenty) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                proces.StandardOutput.ReadToEnd();
                proces.WaitForExit();
            }
        }

        /// <summary>
        /// A new folder holding a copy of the test document.
        /// </summary>
        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
            Directory.CreateDirectory(folder);
            File.Copy(Dane + "deklaracja.xml", folder + "deklaracja.xml");
            return folder;
        }

        /// <summary>
        /// What Main does after the licence check: the parameters, then the temporary folders.
        /// </summary>
        public static bool Start(params string[] args)
        {
            Wysylka.Konfiguruj();
            return Parametry.Wykonaj(args) && Program.Foldery_Tworz();
        }

        /// <summary>
        /// The e-dokumenty stand-in's base address, on a free port of this machine.
        /// </summary>
        public static string AdresBramki()
        {
            var gniazdo = new TcpListener(IPAddress.Loopback, 0);
            gniazdo.Start();
            int port = ((IPEndPoint)gniazdo.LocalEndpoint).Port;
            gniazdo.Stop();
            return "http://127.0.0.1:" + port + "/api/Storage/";
        }

        /// <summary>
        /// Runs the action, closing each message box that it shows; returns their titles.
        /// </summary>
        public static string Komunikaty(Action akcja)
        {
            string tytuly = "";
            using (var zegar = new Timer { Interval = 200 })
            {
                zegar.Tick += (nadawca, e) =>
                {
                    foreach (Form okno in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        tytuly += okno.Text;
                        okno.Close();
                    }
                };
                zegar.Start();
                akcja();
            }
            return tytuly;
        }

        public static Chilkat.Cert Certyfikat(string wystawionyDla)
        {
            var magazyn = new Chilkat.CertStore();
            magazyn.OpenCurrentUserStore(true);
            for (int i = 0; i < magazyn.NumCertificates; i++)
            {
                if (magazyn.GetCertificate(i).SubjectCN == wystawionyDla)
                {
                    return magazyn.GetCertificate(i);
                }
            }
            return null;
        }
    }
}
