/*
 * Holds the program's settings and results as static strings that the gateway, status and
 * validation classes read and overwrite. The last writer wins, and values persist between calls.
 * Every field starts as an empty string rather than null.
 */
namespace Bramki
{
    public static class Zmienne
    {
        public static string Bramka = "";
        public static string Akcja = "";
        /// <summary>
        /// Endpoint names are appended directly, as in Adres+"Status/", so this value must end with
        /// the path separator.
        /// </summary>
        public static string Adres = "";
        public static string Gdzie = "";

        public static string NumRef = "";

        public static string PlikOdp = "";
        public static string PlikXml = "";
        public static string PlikAes = "";
        public static string PlikXades = "";
        public static string PlikZip = "";
        public static string PlikNaz = "";
        public static string PlikWyn = "";
        public static string PlikCer = "";

        /// <summary>
        /// Folders are joined to file names by plain concatenation, so each needs a trailing
        /// separator.
        /// </summary>
        public static string FolderTmp = "";
        public static string FolderXml = "";
        public static string FolderZip = "";

        public static string PlikXsd = "";
        public static string AdresXsd = "";
        public static string lTekstOdp = "";
        public static string lStatOdp = "";
        public static string lOpisOdp = "";

        public static string StartKod = "";
        public static string StartTekst = "";

        public static string PodpisKod = "";
        public static string PodpisTekst = "";

        /// <summary>
        /// Written by Bramka.Blad, Upo and Wysylka, and each of them replaces both fields.
        /// </summary>
        public static string BramkaKod = "";
        public static string BramkaTekst = "";

        public static string BramkaNumRef = "";
        public static string BramkaBlobId = "";
        public static string BramkaUPO = "";

        public static string WalidacjaKod = "";

    }
}
