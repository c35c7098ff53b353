namespace EDICore.WService_Nortadex {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WService_Nortadex.WSDistribuidorPedidoSoap")]
    public interface WSDistribuidorPedidoSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListarPedidoDistribuidor", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataSet ListarPedidoDistribuidor(string _TVS, string _CNPJ, int _UltimoPedido);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListarPedidoDistribuidorLista", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        clsArquivoListaPedidoDistribuidor[] ListarPedidoDistribuidorLista(string _TVS, string _CNPJ, int _UltimoPedido);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListarPedidoDistribuidorCentroDistribuicao", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataSet ListarPedidoDistribuidorCentroDistribuicao(string _TVS, string _CNPJ, int _UltimoPedido);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListarPedidoDistribuidorCentroDistribuicaoLista", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        clsArquivoListaPedidoDistribuidorCentroDistribuicao[] ListarPedidoDistribuidorCentroDistribuicaoLista(string _TVS, string _CNPJ, int _UltimoPedido);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListarPedidoProvedor", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataSet ListarPedidoProvedor(string _TVS, string _CNPJ, int _UltimoPedido);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ListarPedidoProvedorLista", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        clsArquivoListaPedidoProvedor[] ListarPedidoProvedorLista(string _TVS, string _CNPJ, int _UltimoPedido);
    }
}
