namespace EDICore.WService_NortadexEnvio {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class AtualizarPedidoPeloDistribuidorRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _TVS;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _CNPJ;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int _IDCampanhaPedido;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string _Detalhe;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string _MensagemDistribuidor;

        public AtualizarPedidoPeloDistribuidorRequestBody() {
        }

        public AtualizarPedidoPeloDistribuidorRequestBody(string _TVS, string _CNPJ, int _IDCampanhaPedido, string _Detalhe, string _MensagemDistribuidor) {
            this._TVS = _TVS;
            this._CNPJ = _CNPJ;
            this._IDCampanhaPedido = _IDCampanhaPedido;
            this._Detalhe = _Detalhe;
            this._MensagemDistribuidor = _MensagemDistribuidor;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class AtualizarPedidoPeloDistribuidorResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string AtualizarPedidoPeloDistribuidorResult;

        public AtualizarPedidoPeloDistribuidorResponseBody() {
        }

        public AtualizarPedidoPeloDistribuidorResponseBody(string AtualizarPedidoPeloDistribuidorResult) {
            this.AtualizarPedidoPeloDistribuidorResult = AtualizarPedidoPeloDistribuidorResult;
        }
    }
}
