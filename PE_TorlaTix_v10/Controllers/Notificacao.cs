/*
 * Plain record of one notification: code, date, text, URL, class name and icon, with read and
 * popup flags.
 */
using System;

namespace PE_TorlaTix_v10.Controllers
{
    public class Notificacao
    {
        public long NTFCod { get; set; }
        public DateTime Data { get; set; }
        public string Descricao { get; set; }
        public string URL { get; set; }
        public string ClassName { get; set; }
        public string Icon { get; set; }
        public bool Lida { get; set; }
        public bool Popup { get; set; }
    }
}
