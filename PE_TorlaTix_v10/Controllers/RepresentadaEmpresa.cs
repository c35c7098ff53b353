/*
 * A represented company as a code and a name, plus its stock of one product keyed by RepEmpCod and
 * ProdCod.
 */
using System;

namespace PE_TorlaTix_v10.Controllers
{
    public class RepresentadaEmpresa
    {
        public Int64 RepEmpCod { get; set; }
        public string Nome { get; set; }
    }

    public class RepresentadaEmpresa_Estoque
    {
        public Int64 RepEmpCod { get; set; }
        public Int64 ProdCod { get; set; }
        public Int64 Estoque{ get; set; }
    }
}
