/*
 * Data holders behind the home screen: HomeModel carries the banners to show, the order, invoiced
 * and discount totals, and a six-slot monthly series. Banner points an image file at a price table
 * and a product. VendaMes and VendaAgrupada each pair an ordered value with an invoiced value, one
 * keyed by month name and the other by a group name.
 */
using System;
using System.Collections.Generic;

namespace PE_TorlaTix_v10.Controllers
{
    public class HomeModel
    {
        public int QtdBannersExibidos { get; set; }
        public List<Banner> Banners { get; set; }

        public decimal totalDesconto { get; set; }
        public decimal totalPedido { get; set; }
        public decimal totalFaturado { get; set; }

        /// <summary>
        /// The six month slots are M5, M4, M3, M2, M1 and M, each with a label, an ordered total,
        /// an invoiced total and a service level. They are separate properties rather than a list,
        /// so adding another month means adding four more properties.
        /// </summary>
        public string strMesM5 { get; set; }
        public decimal totalPedidoM5 { get; set; }
        public decimal totalFaturadoM5 { get; set; }
        public decimal nivelServicoM5 { get; set; }

        public string strMesM4 { get; set; }
        public decimal totalPedidoM4 { get; set; }
        public decimal totalFaturadoM4 { get; set; }
        public decimal nivelServicoM4 { get; set; }

        public string strMesM3 { get; set; }
        public decimal totalPedidoM3 { get; set; }
        public decimal totalFaturadoM3 { get; set; }
        public decimal nivelServicoM3 { get; set; }

        public string strMesM2 { get; set; }
        public decimal totalPedidoM2 { get; set; }
        public decimal totalFaturadoM2 { get; set; }
        public decimal nivelServicoM2 { get; set; }

        public string strMesM1 { get; set; }
        public decimal totalPedidoM1 { get; set; }
        public decimal totalFaturadoM1 { get; set; }
        public decimal nivelServicoM1 { get; set; }

        public string strMesM { get; set; }
        public decimal totalPedidoM { get; set; }
        public decimal totalFaturadoM { get; set; }
        public decimal nivelServicoM { get; set; }

    }

    public class Banner
    {
        public string Arquivo { get; set; }
        public Int64 TPCod { get; set; }
        public Int64 ProdCod { get; set; }
    }

    public class VendaMes
    {
        public string NomeMes { get; set; }
        public decimal ValorPedido { get; set; }
        public decimal ValorFaturado { get; set; }
    }

    public class VendaAgrupada
    {
        public string Nome { get; set; }
        public decimal ValorPedido { get; set; }
        public decimal ValorFaturado { get; set; }
    }
}
