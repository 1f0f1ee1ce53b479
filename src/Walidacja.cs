/*
 * Validates the XML file at FolderXml+PlikXml against the schema PlikXsd in two passes and writes
 * the collected messages to PlikOdp. The first pass ignores schema errors and only catches
 * exceptions such as a missing file or malformed XML, which set Blad. Only when that pass succeeds
 * does the second pass append every schema error and warning to Wynik. Wynik and Blad are static
 * and shared by both passes.
 */
namespace Bramki
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Schema;

    public class Walidacja
    {
        public static string Wynik = "";
        public static bool Blad = false;
        #region Public methods

        /// <summary>
        /// Blad is reset on each run but Wynik is not, so messages from an earlier run in the same
        /// process stay in the written file.
        /// </summary>
        public static void Wykonaj()
        {
            // Struktura plików
            Blad = false;
            Struktura_Wykonaj();
            if (!Blad) 
            {
                // An exception in this pass is not caught, so Wykonaj exits before Odpowiedz
                // writes the file.
                Schemat_Wykonaj();
            }
            Odpowiedz();
        }

        public static void Struktura_Wykonaj()
        {
            try { 
                // Setup validation.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(Zmienne.AdresXsd, Zmienne.PlikXsd);
                // With a handler attached, schema violations go to the empty Struktura_Handler and
                // are not thrown, so only load failures reach the catch.
                settings.ValidationEventHandler += new ValidationEventHandler(Struktura_Handler);
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                settings.ValidationType = ValidationType.Schema;

                // Create the XmlReader object for file
                using (XmlReader reader = XmlReader.Create(Zmienne.FolderXml+Zmienne.PlikXml, settings))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(reader);
                    ValidationEventHandler eventHandler = new ValidationEventHandler(Struktura_Handler);
                    document.Validate(eventHandler);
                }
            }
            catch (Exception e)
            {
                Wynik += e.Message;
                Blad = true;
            }
        }

        private static void Struktura_Handler(object sender, ValidationEventArgs lBlad)
        {
        }

        public static void Schemat_Wykonaj()
        {
            XmlSchemaSet schema_st = new XmlSchemaSet();
            schema_st.Add(Zmienne.AdresXsd, Zmienne.PlikXsd);

            XmlDocument document = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(Zmienne.FolderXml + Zmienne.PlikXml))
            {
                document.Load(reader);
            }
            // The loaded document is turned back into a string so the second pass reads it from
            // memory with its own validating reader.
            string lXml = document.InnerXml;

            Schemat_Sprawdz(lXml, schema_st);
        }

        public class schemat_handler
        {
            public void Schemat_Handler(object sender, ValidationEventArgs ve)
            {
                // Each message goes on a new line, so Wynik starts with a line break when the
                // first pass added nothing.
                if (ve.Severity == XmlSeverityType.Error|| ve.Severity == XmlSeverityType.Warning)
                {
                    Walidacja.Wynik = Walidacja.Wynik + "\r\n" + ve.Exception.Message;
                }
            }
        }
        public static void Schemat_Sprawdz( string XMLSourceDocument, XmlSchemaSet validatingSchemas )
        {
            if (validatingSchemas == null)
            {
                    throw new ArgumentNullException(
                        "In ValidateAgainstSchema: No schema loaded.");
            }

            schemat_handler lHandler= new schemat_handler();

            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.CloseInput = true;
            xmlReaderSettings.ValidationType = ValidationType.Schema;
            xmlReaderSettings.ValidationEventHandler +=
                new ValidationEventHandler(lHandler.Schemat_Handler);
            xmlReaderSettings.Schemas.Add(validatingSchemas);
            // Schemas named inline or by schemaLocation in the document are also applied, and
            // identity constraints are checked.
            xmlReaderSettings.ValidationFlags =
                System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema
                |
                System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation
                |
                System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings
                |
                System.Xml.Schema.XmlSchemaValidationFlags.ProcessIdentityConstraints;

            using (XmlReader rdr = XmlReader.Create(new System.IO.StringReader(XMLSourceDocument), xmlReaderSettings))
            {
                // Validation happens as the reader advances, so reading to the end is what runs
                // it, and the loop body stays empty.
                do { } while (rdr.Read());
            }

        }

        public static bool Odpowiedz()
        {

            // The old file is removed first. If it still exists after Delete, nothing is written
            // and false is returned, a result that Wykonaj does not check.
            if (System.IO.File.Exists(Zmienne.PlikOdp))
            {
                System.IO.File.Delete(Zmienne.PlikOdp);
                if (System.IO.File.Exists(Zmienne.PlikOdp))
                {
                    return false;
                }
            }
            System.IO.File.WriteAllText(Zmienne.PlikOdp, Wynik, Encoding.UTF8);
            return true;

        }

        #endregion Public methods
    }
}
