/*
 * Flat record keyed by ProdCod and EstCod with boolean flags, long type and tax codes, a CST
 * string and many decimal values, among them PMC, four PMC_ variants, PMPF, IVA, reductions and
 * rates. It has no logic, so what each value means rests on the code that fills and reads it.
 */
namespace PE_TorlaTix_v10.Controllers
{
    public class Produto_Auxiliar
    {
        public long ProdCod { get; set; }
        public bool ProdutoEtico { get; set; }
        public bool ProdutoGenerico { get; set; }
        public long Tipo { get; set; }
        public decimal ValorDescontoPadrao { get; set; }
        public decimal PMCCat169 { get; set; }
        public bool BitCat169 { get; set; }
        public decimal DescIVA { get; set; }
        public bool BitCat1113 { get; set; }
        public decimal IVA { get; set; }
        public decimal ICMSFora { get; set; }
        public decimal AliquotaInterna { get; set; }
        public decimal AliquotaSubstituicao { get; set; }
        public decimal PMPF { get; set; }
        public long EstCod { get; set; }
        public decimal RedICMS { get; set; }
        public decimal RedST { get; set; }
        public decimal PMC { get; set; }
        public decimal DescPMC { get; set; }
        public string CST { get; set; }
        public decimal PMC_12 { get; set; }
        public decimal PMC_17 { get; set; }
        public decimal PMC_18 { get; set; }
        public decimal PMC_20 { get; set; }
        public long TipoPisCofins { get; set; }
        public long TipoGenerico { get; set; }
        public long CodTributacao { get; set; }
    }
}
