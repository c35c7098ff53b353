/*
 * Data shapes for an exchange file and what came of it: the file record with its EDI and file-type
 * codes and names, status, stored and original names, path and date, plus lists of
 * inconsistencies, related orders and logged events. The child records repeat EDIArqCod, so each
 * can be matched to its file on its own.
 */
using System;
using System.Collections.Generic;

namespace PE_TorlaTix_v10.Controllers
{
    public class EDIArquivo
    {
        public long EDIArqCod { get; set; }
        public long EDICod { get; set; }
        public string EDINome { get; set; }
        public long TipoArqCod { get; set; }
        public string TipoArqNome { get; set; }
        public int Status { get; set; }
        public long EDIArqCodOrigem { get; set; }
        public string NomeArquivo { get; set; }
        public string NomeArquivoOriginal { get; set; }
        public string CaminhoArquivo { get; set; }
        public DateTime Data { get; set; }

        public List<EDIArquivo_RetornoInconsistencias> Inconsistencias { get; set; }
        public List<Pedido> Pedidos { get; set; }
        public List<EDIArquivo_Eventos> Eventos { get; set; }
    }

    public class EDIArquivo_RetornoInconsistencias
    {
        public long EDIArqCod { get; set; }
        public long PedCod { get; set; }
        public int TipoInconsistencia { get; set; }
        public long TipoRetorno { get; set; }
        public string ConteudoRetorno { get; set; }
        public long Quantidade { get; set; }
    }

    public class EDIArquivo_Eventos
    {
        public long EDIArqCod { get; set; }
        public DateTime Data { get; set; }
        public string Evento { get; set; }
    }
}
