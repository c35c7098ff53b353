/*
 * Data holders for EDI exchange settings: EDILayout names a layout, and each EDI row ties a layout
 * to a client, a represented company, a price table and a payment condition, along with local
 * folders and FTP connection details for outgoing and return files.
 */
using System;

namespace PE_TorlaTix_v10.Controllers
{
    public class EDILayout
    {
        public Int64 EDILayoutCod { get; set; }
        public string Nome { get; set; }
    }

    public class EDI
    {
        public Int64 EDICod { get; set; }
        public Int64 EDILayoutCod { get; set; }
        public Int64 CliCod { get; set; }
        public Int64 RepEmpCod { get; set; }
        public Int64 TPCod { get; set; }
        public Int64 CPCod { get; set; }
        public Int64 TipoTransmissao { get; set; }
        public string PastaEnvio { get; set; }
        public string PastaRetorno { get; set; }
        public string FTPCaminho { get; set; }
        /// <summary>
        /// Port number held as Int64, like every numeric code in these models.
        /// </summary>
        public Int64 FTPPorta { get; set; }
        public string FTPLogin { get; set; }
        public string FTPSenha { get; set; }
        public string FTPPastaEnvio { get; set; }
        public string FTPPastaRetorno { get; set; }
        public Int64 DicionarioPeriodo { get; set; }
        public Int64 EstoquePeriodo { get; set; }
        public Int64 TipoLeituraArquivo { get; set; }
    }
}
