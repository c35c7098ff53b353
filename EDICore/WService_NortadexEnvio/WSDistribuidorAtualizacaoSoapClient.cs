namespace EDICore.WService_NortadexEnvio {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AtualizarPedidoPeloDistribuidorRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizarPedidoPeloDistribuidor", Namespace="http://tempuri.org/", Order=0)]
        public AtualizarPedidoPeloDistribuidorRequestBody Body;
        
        public AtualizarPedidoPeloDistribuidorRequest() {
        }
        
        public AtualizarPedidoPeloDistribuidorRequest(AtualizarPedidoPeloDistribuidorRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AtualizarPedidoPeloDistribuidorResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizarPedidoPeloDistribuidorResponse", Namespace="http://tempuri.org/", Order=0)]
        public AtualizarPedidoPeloDistribuidorResponseBody Body;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AtualizarPedidoPeloProvedorRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizarPedidoPeloProvedor", Namespace="http://tempuri.org/", Order=0)]
        public AtualizarPedidoPeloProvedorRequestBody Body;
        
        public AtualizarPedidoPeloProvedorRequest() {
        }
        
        public AtualizarPedidoPeloProvedorRequest(AtualizarPedidoPeloProvedorRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class AtualizarPedidoPeloProvedorResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AtualizarPedidoPeloProvedorResponse", Namespace="http://tempuri.org/", Order=0)]
        public AtualizarPedidoPeloProvedorResponseBody Body;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WSDistribuidorAtualizacaoSoapClient : System.ServiceModel.ClientBase<WSDistribuidorAtualizacaoSoap> {
        
        public WSDistribuidorAtualizacaoSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public string AtualizarPedidoPeloDistribuidor(string _TVS, string _CNPJ, int _IDCampanhaPedido, string _Detalhe, string _MensagemDistribuidor) {
            AtualizarPedidoPeloDistribuidorRequest inValue = new AtualizarPedidoPeloDistribuidorRequest(new AtualizarPedidoPeloDistribuidorRequestBody(_TVS, _CNPJ, _IDCampanhaPedido, _Detalhe, _MensagemDistribuidor));
            return base.Channel.AtualizarPedidoPeloDistribuidor(inValue).Body.AtualizarPedidoPeloDistribuidorResult;
        }
        
        public string AtualizarPedidoPeloProvedor(string _TVS, string _CNPJ, int _IDCampanhaPedido, string _Detalhe, string _MensagemDistribuidor) {
            AtualizarPedidoPeloProvedorRequest inValue = new AtualizarPedidoPeloProvedorRequest(new AtualizarPedidoPeloProvedorRequestBody(_TVS, _CNPJ, _IDCampanhaPedido, _Detalhe, _MensagemDistribuidor));
            return base.Channel.AtualizarPedidoPeloProvedor(inValue).Body.AtualizarPedidoPeloProvedorResult;
        }
    }
}
