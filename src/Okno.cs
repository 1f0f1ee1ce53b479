/*
 * Windows Forms window for the "W" action. It lists certificates from the current user's store and
 * lets the user pick one. Podpisz signs through Podpis.Wykonaj and then sends through
 * Wysylka.Wykonaj. Certyfikaty holds the Cert objects in the same order as the combo box items, so
 * a selected index maps straight to a certificate. The chosen certificate is published in the
 * static Certyfikat. The static lOkno lets other classes write to the action log and lets the
 * static helpers switch button states. Cancelling records code 291 and writes the response file
 * before exiting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Chilkat;

namespace Bramki
{
    public class Okno : Form
    {
        /// <summary>
        /// Set in the constructor before InitializeComponent. Every static helper here dereferences
        /// it, so they can only run after a window exists.
        /// </summary>
        public static Okno lOkno;
        public static Chilkat.Cert Certyfikat;

        /// <summary>
        /// Kept index-aligned with cmb_Certyfikat.Items: Certyfikaty_Czytaj clears both together
        /// and appends to both together.
        /// </summary>
        List<Chilkat.Cert> Certyfikaty = new List<Chilkat.Cert>();
        /// <summary>
        /// Makes the Activated handler read certificates only on the first activation, not every
        /// time the window regains focus.
        /// </summary>
        private bool Start = true;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button btn_Odswiez;
        private System.Windows.Forms.Label lab_Dostawca;
        private System.Windows.Forms.Label lab_Certyfikat;
        private System.Windows.Forms.ComboBox cmb_Certyfikat;
        private System.Windows.Forms.TextBox txt_Dostawca;
        private System.Windows.Forms.Button btn_Podpisz;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txt_PlikXml;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txt_Akcja;
        private System.Windows.Forms.Label lab_Akcja;
        private System.Windows.Forms.Button btn_Zamknij;
        private System.Windows.Forms.CheckBox chb_Wszystkie;

        public Okno()
        {
            lOkno = this;
            InitializeComponent();

            // "S" matches no case in Formatuj, so this call changes no button and only refreshes
            // the window and focuses the close button.
            Formatuj("S");

            txt_PlikXml.Text = Zmienne.FolderXml + Zmienne.PlikXml;
            this.Refresh();

            return;
        }

        public static void Aktywuj()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Okno());
        }
        private void Okno_Activated(object sender, System.EventArgs e)
        {
            if (Start)
            {
                Certyfikaty_Czytaj();

                Start = false;
            }
            return;
        }

        private void btn_Odswiez_Click(object sender, System.EventArgs e)
        {
            Certyfikaty_Czytaj();

            return;
        }

        private void btn_Podpisz_Click(object sender, System.EventArgs e)
        {
            Wykonaj();
        }

        private void btn_Zamknij_Click(object sender, System.EventArgs e)
        {
            Zakoncz();
        }

        private void chb_Wszystkie_CheckedChanged(object sender, System.EventArgs e)
        {
            Certyfikaty_Czytaj();

            return;
        }
        private void cmb_Certyfikat_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Relies on the index alignment with Certyfikaty. The issuer's common name fills the
            // read-only supplier box.
            Chilkat.Cert xCert = Certyfikaty[cmb_Certyfikat.SelectedIndex];
            txt_Dostawca.Text = xCert.IssuerCN;
        }

        private void Wykonaj()
        {
            // The combo box is a drop-down list, so empty text means nothing is selected, for
            // example when no certificate passed the filter.
            if (string.IsNullOrEmpty(cmb_Certyfikat.Text))
            {
                MessageBox.Show("Nie został wybrany certyfikat", "Podpis cyfrowy");
                return;
            }

            // Disables every button while signing and sending, so the action cannot be started
            // twice.
            Formatuj("W");

            Certyfikat = Certyfikaty[cmb_Certyfikat.SelectedIndex];
            // A certificate without a reachable private key cannot sign. "G" re-enables the
            // buttons so the user can pick another one.
            if (!Certyfikat.HasPrivateKey())
            {
                MessageBox.Show("Nie można się połączyć z kartą", "Podpis cyfrowy");
                Formatuj("G");
                return;
            }

            // A failed signature records 292 without logging it, writes the response file and
            // exits. Wysylka.Wykonaj runs only after a successful signature.
            if (!Podpis.Wykonaj())
            {
                Funkcje.Odpowiedz("292", "Nieprawidłowy podpis", false);
                Program.Zapisz();
                Zakoncz();
                return;
            }

            Wysylka.Wykonaj();

            return;
        }

        public static void Zakoncz()
        {
            Application.Exit();
        }

        /// <summary>
        /// Records 291 without logging it, writes the response file and exits. btn_Zamknij is wired
        /// here, so this runs whether that button reads "Anuluj" or "Zamknij".
        /// </summary>
        private void btn_Anuluj_Click(object sender, System.EventArgs e)
        {
            Funkcje.Odpowiedz("291", "Anulowanie podpisu", false);
            Program.Zapisz();
            Application.Exit();
        }

        /// <summary>
        /// Sets button state from a one-letter code. "C" (reading) and "W" (working) disable every
        /// button, "G" enables the window and every button, and "Z" leaves only the close button,
        /// relabelled. Any other code changes no button. The final refresh and close-button focus
        /// run after every case.
        /// </summary>
        private static void Formatuj(string lAkcja)
        {
            switch (lAkcja)
            {
                case "C":               // Czytanie certyfikatów
                    lOkno.btn_Zamknij.Text = "&Anuluj";
                    lOkno.btn_Odswiez.Enabled = false;
                    lOkno.btn_Podpisz.Enabled = false;
                    lOkno.btn_Zamknij.Enabled = false;

                    lOkno.Refresh();

                    lOkno.txt_Akcja.Focus();
                    break;

                case "G":               // Gotowy do pracy
                    lOkno.Enabled = true;
                    lOkno.btn_Zamknij.Text = "&Anuluj";
                    lOkno.btn_Odswiez.Enabled = true;
                    lOkno.btn_Podpisz.Enabled = true;
                    lOkno.btn_Zamknij.Enabled = true;

                    lOkno.Refresh();

                    lOkno.btn_Podpisz.Focus();
                    break;

                case "W":               // Wykonanie
                    lOkno.btn_Zamknij.Text = "&Anuluj";
                    lOkno.btn_Odswiez.Enabled = false;
                    lOkno.btn_Podpisz.Enabled = false;
                    lOkno.btn_Zamknij.Enabled = false;

                    lOkno.Refresh();

                    lOkno.txt_Akcja.Focus();
                    break;

                case "Z":               // Zamknij
                    lOkno.btn_Zamknij.Text = "&Zamknij";
                    lOkno.btn_Odswiez.Enabled = false;
                    lOkno.btn_Podpisz.Enabled = false;
                    lOkno.btn_Zamknij.Enabled = true;

                    lOkno.Refresh();

                    lOkno.btn_Zamknij.Focus();
                    break;
            }
            lOkno.Refresh();
            lOkno.btn_Zamknij.Focus();
        }

        private void Certyfikaty_Czytaj()
        {
            int xC;
            bool xDodaj;

            DateTime xDzis = DateTime.Today;

            // Locks the buttons for the whole read. "G" at the end unlocks them again even when
            // the store could not be opened.
            Formatuj("C");

            Akcja_Zeruj();
            Akcja_Linia("Czytanie ceryfikatów ...", false);

            Chilkat.CertStore xMagazyn = new Chilkat.CertStore();
            // The list and the combo items are cleared together so their indexes stay aligned.
            Certyfikaty.Clear();

            cmb_Certyfikat.Items.Clear();
            txt_Dostawca.Text = "  ";
            txt_Dostawca.Refresh();

            // If the store cannot be opened, both lists stay empty and no error is shown, only the
            // trailing "OK".
            bool success = xMagazyn.OpenCurrentUserStore(true);
            if (success)
            {
                for (xC = 0; xC < xMagazyn.NumCertificates; xC++)
                {
                    Chilkat.Cert xCert = xMagazyn.GetCertificate(xC);
                    xDodaj = false;

                    if (chb_Wszystkie.Checked)
                    {
                        xDodaj = true;
                    }
                    else
                    {
                        // Without "show all", a certificate is listed only if it has a key
                        // container, a reachable private key, and today falls between ValidFrom
                        // and ValidTo inclusive. For example, one that expired yesterday is
                        // skipped.
                        if ((xCert.HasKeyContainer) && (xDzis >= xCert.ValidFrom) && (xDzis <= xCert.ValidTo) && (xCert.HasPrivateKey()))
                        {
                            xDodaj = true;
                        }
                    }

                    if (xDodaj)
                    {
                        cmb_Certyfikat.Items.Add("Wystawiony dla : " + xCert.SubjectCN + "     Ważny od : " + xCert.ValidFrom.ToString("yyyy-MM-dd") + "  do : " + xCert.ValidTo.ToString("yyyy-MM-dd"));
                        Certyfikaty.Add(xCert);
                    }
                }
                if (cmb_Certyfikat.Items.Count > 0)
                {
                    // Selecting the first entry raises SelectedIndexChanged, which fills the
                    // supplier box.
                    cmb_Certyfikat.SelectedIndex = 0;
                }
            }

            // "OK" is appended to the reading message and then cleared at once by Akcja_Zeruj.
            Akcja_Linia("OK", false);
            Akcja_Zeruj();
            Formatuj("G");
        }

        /// <summary>
        /// Empties the action log and repaints it immediately.
        /// </summary>
        public static void Akcja_Zeruj()
        {
            lOkno.txt_Akcja.Text = "";
            lOkno.txt_Akcja.SelectedText = "";
            lOkno.txt_Akcja.Refresh();
        }

        /// <summary>
        /// Appends text to the action log, on a new line when lNowa is true. It then moves the
        /// caret to the end and repaints, so the message shows during long synchronous work on the
        /// UI thread.
        /// </summary>
        public static void Akcja_Linia(string lLinia, bool lNowa = true)
        {
            if (lNowa)
            {
                lOkno.txt_Akcja.Text = lOkno.txt_Akcja.Text + "\r\n" + lLinia;
            }
            else
            {
                lOkno.txt_Akcja.Text = lOkno.txt_Akcja.Text + lLinia;
            }
            lOkno.txt_Akcja.SelectionStart = lOkno.txt_Akcja.TextLength;
            lOkno.txt_Akcja.SelectionLength = 0;
            lOkno.txt_Akcja.Refresh();
        }

        private void Okno_Load(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// btn_Zamknij's Click is routed to btn_Anuluj_Click and the button is the form's
        /// CancelButton, so Escape also cancels. The title bar has no control box.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_Odswiez = new System.Windows.Forms.Button();
            this.lab_Dostawca = new System.Windows.Forms.Label();
            this.lab_Certyfikat = new System.Windows.Forms.Label();
            this.cmb_Certyfikat = new System.Windows.Forms.ComboBox();
            this.txt_Dostawca = new System.Windows.Forms.TextBox();
            this.btn_Podpisz = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txt_PlikXml = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txt_Akcja = new System.Windows.Forms.TextBox();
            this.lab_Akcja = new System.Windows.Forms.Label();
            this.btn_Zamknij = new System.Windows.Forms.Button();
            this.chb_Wszystkie = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btn_Odswiez
            // 
            this.btn_Odswiez.Location = new System.Drawing.Point(510, 29);
            this.btn_Odswiez.Name = "btn_Odswiez";
            this.btn_Odswiez.Size = new System.Drawing.Size(75, 23);
            this.btn_Odswiez.TabIndex = 2;
            this.btn_Odswiez.Text = "&Odśwież";
            this.btn_Odswiez.UseVisualStyleBackColor = true;
            this.btn_Odswiez.Click += new System.EventHandler(this.btn_Odswiez_Click);
            // 
            // lab_Dostawca
            // 
            this.lab_Dostawca.AutoSize = true;
            this.lab_Dostawca.Location = new System.Drawing.Point(5, 60);
            this.lab_Dostawca.Name = "lab_Dostawca";
            this.lab_Dostawca.Size = new System.Drawing.Size(55, 13);
            this.lab_Dostawca.TabIndex = 14;
            this.lab_Dostawca.Text = "Dostawca";
            // 
            // lab_Certyfikat
            // 
            this.lab_Certyfikat.AutoSize = true;
            this.lab_Certyfikat.Location = new System.Drawing.Point(5, 34);
            this.lab_Certyfikat.Name = "lab_Certyfikat";
            this.lab_Certyfikat.Size = new System.Drawing.Size(51, 13);
            this.lab_Certyfikat.TabIndex = 15;
            this.lab_Certyfikat.Text = "Certyfikat";
            // 
            // cmb_Certyfikat
            // 
            this.cmb_Certyfikat.BackColor = System.Drawing.SystemColors.Window;
            this.cmb_Certyfikat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_Certyfikat.FormattingEnabled = true;
            this.cmb_Certyfikat.Location = new System.Drawing.Point(60, 29);
            this.cmb_Certyfikat.Name = "cmb_Certyfikat";
            this.cmb_Certyfikat.Size = new System.Drawing.Size(440, 21);
            this.cmb_Certyfikat.TabIndex = 1;
            this.cmb_Certyfikat.SelectedIndexChanged += new System.EventHandler(this.cmb_Certyfikat_SelectedIndexChanged);
            // 
            // txt_Dostawca
            // 
            this.txt_Dostawca.BackColor = System.Drawing.Color.White;
            this.txt_Dostawca.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txt_Dostawca.Location = new System.Drawing.Point(60, 55);
            this.txt_Dostawca.Name = "txt_Dostawca";
            this.txt_Dostawca.ReadOnly = true;
            this.txt_Dostawca.Size = new System.Drawing.Size(440, 20);
            this.txt_Dostawca.TabIndex = 3;
            // 
            // btn_Podpisz
            // 
            this.btn_Podpisz.Location = new System.Drawing.Point(205, 180);
            this.btn_Podpisz.Name = "btn_Podpisz";
            this.btn_Podpisz.Size = new System.Drawing.Size(75, 23);
            this.btn_Podpisz.TabIndex = 6;
            this.btn_Podpisz.Text = "&Podpisz";
            this.btn_Podpisz.UseVisualStyleBackColor = true;
            this.btn_Podpisz.Click += new System.EventHandler(this.btn_Podpisz_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 19;
            this.label1.Text = "Plik XML";
            // 
            // txt_PlikXml
            // 
            this.txt_PlikXml.BackColor = System.Drawing.Color.White;
            this.txt_PlikXml.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txt_PlikXml.Location = new System.Drawing.Point(60, 5);
            this.txt_PlikXml.Name = "txt_PlikXml";
            this.txt_PlikXml.ReadOnly = true;
            this.txt_PlikXml.Size = new System.Drawing.Size(440, 20);
            this.txt_PlikXml.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(510, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 23;
            this.label3.Text = "(do podpisania)";
            // 
            // txt_Akcja
            // 
            this.txt_Akcja.BackColor = System.Drawing.SystemColors.Window;
            this.txt_Akcja.Location = new System.Drawing.Point(5, 100);
            this.txt_Akcja.Multiline = true;
            this.txt_Akcja.Name = "txt_Akcja";
            this.txt_Akcja.ShortcutsEnabled = false;
            this.txt_Akcja.Size = new System.Drawing.Size(584, 70);
            this.txt_Akcja.TabIndex = 5;
            // 
            // lab_Akcja
            // 
            this.lab_Akcja.AutoSize = true;
            this.lab_Akcja.Location = new System.Drawing.Point(5, 85);
            this.lab_Akcja.Name = "lab_Akcja";
            this.lab_Akcja.Size = new System.Drawing.Size(34, 13);
            this.lab_Akcja.TabIndex = 28;
            this.lab_Akcja.Text = "Akcja";
            // 
            // btn_Zamknij
            // 
            this.btn_Zamknij.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Zamknij.Location = new System.Drawing.Point(315, 180);
            this.btn_Zamknij.Name = "btn_Zamknij";
            this.btn_Zamknij.Size = new System.Drawing.Size(75, 23);
            this.btn_Zamknij.TabIndex = 7;
            this.btn_Zamknij.Text = "&Anuluj";
            this.btn_Zamknij.UseVisualStyleBackColor = true;
            this.btn_Zamknij.Click += new System.EventHandler(this.btn_Anuluj_Click);
            // 
            // chb_Wszystkie
            // 
            this.chb_Wszystkie.Location = new System.Drawing.Point(359, 78);
            this.chb_Wszystkie.Name = "chb_Wszystkie";
            this.chb_Wszystkie.Size = new System.Drawing.Size(154, 20);
            this.chb_Wszystkie.TabIndex = 4;
            this.chb_Wszystkie.Text = "Pokaż wszystkie certyfikaty";
            this.chb_Wszystkie.UseVisualStyleBackColor = true;
            this.chb_Wszystkie.CheckedChanged += new System.EventHandler(this.chb_Wszystkie_CheckedChanged);
            // 
            // Okno
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.CancelButton = this.btn_Zamknij;
            this.ClientSize = new System.Drawing.Size(594, 210);
            this.ControlBox = false;
            this.Controls.Add(this.chb_Wszystkie);
            this.Controls.Add(this.btn_Zamknij);
            this.Controls.Add(this.lab_Akcja);
            this.Controls.Add(this.txt_Akcja);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txt_PlikXml);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btn_Podpisz);
            this.Controls.Add(this.txt_Dostawca);
            this.Controls.Add(this.cmb_Certyfikat);
            this.Controls.Add(this.lab_Certyfikat);
            this.Controls.Add(this.lab_Dostawca);
            this.Controls.Add(this.btn_Odswiez);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Location = new System.Drawing.Point(200, 200);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Okno";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Wykonanie podpisu i wysyłka pliku";
            this.Activated += new System.EventHandler(this.Okno_Activated);
            this.Load += new System.EventHandler(this.Okno_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
