namespace EDICore.Entity
{
    public class Enumerators
    {
        /// <summary>
        /// How a file is taken from the transmission folder (EDI.TipoLeituraArquivo): 0 moves it,
        /// 1 copies it and leaves the original in place.
        /// </summary>
        public static class EDITipoLeituraArquivo
        {
            public const int Move = 0;
            public const int Copia = 1;
        }

        /// <summary>
        /// Status of a read file: 1 new, as the app counts it (2 answered, 3 return generated).
        /// Espelho marks a mirror file, which is never answered.
        /// </summary>
        public enum EDIArquivoStatus
        {
            Novo = 1,
            Espelho = 9
        }
    }
}

namespace EDICore
{
    public class Layout
    {
        public enum Eventos
        {
            Phoenix_v66 = 66
        }
    }

    public class Status
    {
        /// <summary>Order statuses: 5 partly served, 6 served.</summary>
        public enum Eventos
        {
            PedidoDivergente = 5,
            PedidoOK = 6
        }
    }

    public class Files
    {
        public enum StatusEventos
        {
            Pendente_Envio = 1
        }
    }
}
