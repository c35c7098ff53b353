/*
 * Plain data holder pairing a CliCod with four other long codes; it has no logic.
 */
namespace PE_TorlaTix_v10.Controllers
{
    public class Cliente_Auxiliar
    {
        public long CliCod { get; set; }
        public long Tributacao { get; set; }
        public long EstCod { get; set; }
        public long CodIn { get; set; }
        public long DescRep { get; set; }
    }
}
