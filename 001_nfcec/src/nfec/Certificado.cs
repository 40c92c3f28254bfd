/*
 * Picks a certificate from the current user's personal store, limited to certificates valid now
 * whose key usage includes digital signature. The search is by subject name or by serial number,
 * and an empty key opens a selection dialog instead. When nothing is chosen or matched, the result
 * is an empty, reset X509Certificate2 rather than null, and the reason is written to the console.
 * BuscaNroSerie can also show message boxes when the chosen certificate has expired or is close to
 * expiring.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace nfec
{
    /// <summary>
    /// Classe de suporte ao certificado digital
    /// </summary>
    public class Certificado
    {

        /// <summary>
        /// Recuperar um X509Certificate2 do repositório apartir do nome da
        /// autortidade certificadora
        /// </summary>
        /// <param name="Nome">Nome distinto do titular do certificado. Exemplo:CN=log, OU=BH, O=LOG, S=AM, C=BR</param>
        /// <returns>X509Certificate2</returns>
        public X509Certificate2 BuscaNome(string Nome)
        {
            // Starting from an empty certificate means every return path has a non-null object to
            // hand back.
            var X509Cert = new X509Certificate2();
            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection storeCerts = store.Certificates;
                // The filter runs in two steps: FindByTimeValid checks against the local clock,
                // then FindByKeyUsage requires DigitalSignature. Passing false for validOnly means
                // chain trust is not checked, only these two criteria.
                X509Certificate2Collection fcollection = storeCerts.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2Collection fcollection1 = fcollection.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);

                // An empty Nome opens the selection dialog over the filtered list. SingleSelection
                // allows at most one pick, and cancelling yields an empty collection.
                if (Nome == "")
                {
                    X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(fcollection1,
                                                   "Certificado(s) Digital(is) disponível(is)",
                                                   "Selecione o Certificado Digital para uso no aplicativo",
                                                   X509SelectionFlag.SingleSelection);
                    if (scollection.Count == 0)
                    {
                        X509Cert.Reset();
                        Console.WriteLine("Nenhum certificado escolhido");
                    }
                    else
                    {
                        X509Cert = scollection[0];
                    }

                }
                else
                {
                    // If several valid certificates share the distinguished name, the first match
                    // is used.
                    X509Certificate2Collection fcollection2 = fcollection1.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);
                    if (fcollection2.Count == 0)
                    {
                        Console.WriteLine("Nenhum certificado válido foi encontrado com o nome informado: " + Nome);
                        X509Cert.Reset();
                    }
                    else
                    {
                        X509Cert = fcollection2[0];
                    }
                }

                store.Close();
                return X509Cert;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return X509Cert;
            }
        }

        /// <summary>
        /// Recuperar um X509Certificate2 do repositório apartir do número de série
        /// </summary>
        /// <param name="NroSerie">Número de Série</param>
        /// <returns>X509Certificate2</returns>
        public X509Certificate2 BuscaNroSerie(string NroSerie, Boolean avisaExpira, Boolean trace)
        {
            // The literal "xxx" is treated like an empty serial and also opens the selection
            // dialog.
            NroSerie = NroSerie == "xxx" ? string.Empty : NroSerie;
            var X509Cert = new X509Certificate2();
            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection collection = store.Certificates;
                X509Certificate2Collection collection1 = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2Collection collection2 = collection1.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);

                if (NroSerie == "")
                    {
                        X509Certificate2Collection collection3 = X509Certificate2UI.SelectFromCollection(
                            collection2,
                            "Certificados Digitais",
                            "Selecione o Certificado Digital para uso no aplicativo",
                            X509SelectionFlag.SingleSelection);

                        if (collection3.Count == 0)
                        {
                            X509Cert.Reset();
                            Console.WriteLine("Nenhum certificado válido foi encontrado com o número de série informado: " + NroSerie);
                        }
                        else
                        {
                            X509Cert = collection3[0];
                        }
                    }
                    else
                    {
                        // Serial-number search runs only within the valid, signature-capable
                        // certificates, and the first match is used.
                        X509Certificate2Collection collection3 = collection2.Find(
                X509FindType.FindBySerialNumber,
                NroSerie,
                false);
                        if (collection3.Count == 0)
                        {
                            X509Cert.Reset();
                            Console.WriteLine("Nenhum certificado válido foi encontrado com o número de série informado: " + NroSerie);
                        }
                        else
                        {
                            X509Cert = collection3[0];
                        }
                    }
                store.Close();

                // The expiry check runs after the store is closed and reads
                // AvisoExpiraCertificado, which defaults to 20 days; zero or a negative value
                // turns it off.
                if (avisaExpira)
                {
                    try
                    {
                        int i = Convert.ToInt32(util.ParametroConfig("AvisoExpiraCertificado", "20")); 
                        if (i > 0)
                        {
                            if (trace) MessageBox.Show("Verifica expiração de Certificado\r\n" + X509Cert.GetExpirationDateString());
                            // Parses the first ten characters of the expiry text with the current
                            // culture and compares whole days with today. With a threshold of 20,
                            // an expiry 15 days away shows "15 dia(s)", one 25 days away shows
                            // nothing, and a past date shows the expired warning.
                            DateTime d = Convert.ToDateTime(X509Cert.GetExpirationDateString().Substring(0, 10));
                            TimeSpan t = d.Subtract(DateTime.Today);
                            
                            if (t.Days < 0)
                                MessageBox.Show("Atenção! Este certificado expirou em: " + X509Cert.GetExpirationDateString() + ".", "Expiração de Certificado", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            else if (t.Days <= i)
                                MessageBox.Show("Atenção! Este certificado irá expirar em " + t.Days.ToString() + " dia(s).", "Expiração de Certificado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in this block, such as a non-numeric setting or an
                        // unparseable date, is swallowed. The dialog appears only when trace is
                        // on, and the certificate is still returned.
                        if (trace) MessageBox.Show(ex.Message, "Expiração de Certificado", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                return X509Cert;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return X509Cert;
            }
        }

    }

}
