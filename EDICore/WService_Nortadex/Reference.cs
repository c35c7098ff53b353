namespace EDICore.WService_Nortadex {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class clsArquivoListaPedidoDistribuidor {
        
        public int IDCampanha { get; set; }
        
        public int IDCampanhaPedido { get; set; }
        
        public System.DateTime DataPedido { get; set; }
        
        public string CNPJ { get; set; }
        
        public string IdentificacaoCampanhaOfertante { get; set; }
        
        public int IDCampanhaPedidoDetalhe { get; set; }
        
        public int IDPrazo { get; set; }
        
        public string CodigoEAN { get; set; }
        
        public int Quantidade { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class clsArquivoListaPedidoProvedor : clsArquivoListaPedidoDistribuidor {
        
        public string CNPJDistribuidor { get; set; }
        
        public string CNPJCentroDistribuicao { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class clsArquivoListaPedidoDistribuidorCentroDistribuicao : clsArquivoListaPedidoDistribuidor {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WSDistribuidorPedidoSoapClient : System.ServiceModel.ClientBase<WSDistribuidorPedidoSoap> {
        
        public WSDistribuidorPedidoSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public clsArquivoListaPedidoDistribuidor[] ListarPedidoDistribuidorLista(string _TVS, string _CNPJ, int _UltimoPedido) {
            return base.Channel.ListarPedidoDistribuidorLista(_TVS, _CNPJ, _UltimoPedido);
        }
        
        public clsArquivoListaPedidoProvedor[] ListarPedidoProvedorLista(string _TVS, string _CNPJ, int _UltimoPedido) {
            return base.Channel.ListarPedidoProvedorLista(_TVS, _CNPJ, _UltimoPedido);
        }
    }
}
