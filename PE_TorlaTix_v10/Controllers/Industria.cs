/*
 * Plain record pairing an IndCod with a name.
 */
namespace PE_TorlaTix_v10.Controllers
{
    public class Industria
    {
        public long IndCod { get; set; }
        public string Nome { get; set; }
    }
}
