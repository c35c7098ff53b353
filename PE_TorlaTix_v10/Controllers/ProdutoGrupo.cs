/*
 * Plain record pairing a PGCod with a name.
 */
namespace PE_TorlaTix_v10.Controllers
{
    public class ProdutoGrupo
    {
        public long PGCod { get; set; }
        public string Nome { get; set; }
    }
}
