/*
 * Plain record for a file type: code, name and the ConfiguraHorario flag.
 */
namespace PE_TorlaTix_v10.Controllers
{
    public class TipoArquivo
    {
        public long TipoArqCod { get; set; }
        public string Nome { get; set; }
        public bool ConfiguraHorario { get; set; }
    }
}
