/*
 * A receivable for one client, with an amount, a date and flags for received, returned and boleto
 * availability.
 */
using System;

namespace PE_TorlaTix_v10.Controllers
{
    public class Titulo
    {
        public Int64 TITCod { get; set; }
        public string TITCodBI { get; set; }
        public Cliente Cliente { get; set; }
        public string Descricao { get; set; }
        public decimal Valor { get; set; }
        public DateTime Data { get; set; }
        public bool Recebido { get; set; }
        public bool Devolvido { get; set; }
        public bool BoletoDisponivel { get; set; }
        /// <summary>
        /// Kept as a string, not a DateTime like Data.
        /// </summary>
        public string DataDownloadBoleto { get; set; }
    }
}
