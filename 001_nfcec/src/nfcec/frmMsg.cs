using System.Windows.Forms;

namespace nfcec
{
    /// <summary>
    /// Janela de mensagens das validações (ValidaRegistro e ValidarArquivoXML)
    /// </summary>
    public partial class frmMsg : Form
    {
        public frmMsg()
        {
            InitializeComponent();
        }
    }
}
