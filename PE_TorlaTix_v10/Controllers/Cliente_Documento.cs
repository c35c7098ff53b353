/*
 * A document type with code and name, and a client's numbered document of that type; Vencido is
 * stored, not computed from DataVencimento.
 */
using System;

namespace PE_TorlaTix_v10.Controllers
{
    public class Documento
    {
        public long DOCCod { get; set; }
        public string Nome { get; set; }
    }

    public class Cliente_Documento
    {
        public Documento Documento { get; set; }
        public Cliente Cliente { get; set; }
        public string Numero { get; set; }
        public DateTime DataVencimento { get; set; }
        public bool Vencido { get; set; }
    }
}
