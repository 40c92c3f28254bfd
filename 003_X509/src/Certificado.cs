/*
 * Looks up a certificate in the current user's personal store, keeping only those valid now and
 * carrying the digital-signature key usage, then matches one by serial number or lets the user
 * pick one from a dialog. It can then warn when the chosen certificate has expired or will expire
 * within a given number of days. Errors appear in message boxes rather than being thrown, and a
 * certificate object is returned either way.
 */
using System;
using System.Security.Cryptography;             // X509 certificates
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;


namespace X509
{
    // certificado digital que esteja no repositório do navegador Intenert Explorer

    public class Certificado
    {
        public X509Certificate2 BuscaNroSerie(string NroSerie, bool trace = false)
        {
            // Passes an empty warning value, so this overload never runs the expiry check.
            return BuscaNroSerie(NroSerie, "", trace);
        }

        public X509Certificate2 BuscaNroSerie(string NroSerie, string avisaExpira, bool trace)
        {
            // The value "xxx" is handled like an empty serial, which sends the caller to the
            // selection dialog.
            NroSerie = (NroSerie == "xxx" ? string.Empty : NroSerie);
            // Starts as an empty certificate, which is what comes back when nothing is found or
            // the lookup fails.
            var cert = new X509Certificate2();
            try
            {
                var x509 = new X509Store("MY", StoreLocation.CurrentUser);
                // OpenExistingOnly makes a missing store raise an exception, which the outer catch
                // reports.
                x509.Open(OpenFlags.OpenExistingOnly);                                                  // repositório de certificados
                var validos = x509.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false); // separa apenas os certificados válidos
                var comAssinatura = validos.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);  // separa os certificados com asssinatura digital
                if (String.IsNullOrEmpty(NroSerie))
                {
                    X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(comAssinatura, "Certificados Digitais", "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (scollection.Count == 0)
                    {
                        cert.Reset();
                        MessageBox.Show("Nenhum certificado válido foi encontrado com o número de série informado: " + NroSerie, "Atenção");
                    }
                    else
                        cert = scollection[0];
                }
                else
                {
                    // If several certificates share the serial number, the first match is used.
                    var porSerie = comAssinatura.Find(X509FindType.FindBySerialNumber, NroSerie, false); // separa os certificado pelo número de série
                    if (porSerie.Count == 0)
                    {
                        cert.Reset();
                        MessageBox.Show("Nenhum certificado válido foi encontrado com o número de série informado: " + NroSerie, "Atenção");
                    }
                    else                                                                        // mais de um certificado com o mesmo número de série
                        cert = porSerie[0];
                }
                x509.Close();
                // "0" or an empty string turns the warning off; a non-numeric value makes
                // Convert.ToInt32 throw into the inner catch.
                if (avisaExpira != "0" & avisaExpira != string.Empty)
                {
                    try
                    {
                        var diasAvisa = Convert.ToInt32(avisaExpira);                               // dias para avisar que certificado está para expirar
                        if (diasAvisa > 0)
                        {
                            if (trace)MessageBox.Show("Verifica expiração de Certificado\r\n" + cert.GetExpirationDateString());
                            // Keeps the first ten characters of the expiration string and parses
                            // them as a date. For example, with a warning value of "30" and expiry
                            // ten days from today, Days is 10, which is at most 30, so a "10
                            // dia(s)" notice appears; at -1 the expired warning appears instead.
                            var dtExpira = Convert.ToDateTime(cert.GetExpirationDateString().Substring(0,10));
                            var diffDt = dtExpira.Subtract(DateTime.Today);
                            if (diffDt.Days < 0)
                                MessageBox.Show("Atenção! Este certificado expirou em: "+cert.GetExpirationDateString()+".", "Expiração de Certificado", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            else if (diffDt.Days <= diasAvisa)
                                MessageBox.Show("Atenção! Este certificado irá expirar em " + diffDt.Days.ToString() + " dia(s).", "Expiração de Certificado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    catch (Exception e)
                    {
                        // Expiry-check errors are shown only when trace is on, and the certificate
                        // is still returned.
                        if (trace) MessageBox.Show(e.Message, "Expiração de Certificado", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                return cert;
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
                return cert;
            }
        }
    }
}
