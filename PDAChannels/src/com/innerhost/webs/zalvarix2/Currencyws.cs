namespace PDAChannels.com.innerhost.webs.zalvarix2 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    
    
    /// <summary>
    /// Client proxy for currency rates, with a trial form and a licensed form.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CurrencywsSoap", Namespace="http://www.calvitec.com/")]
    public class Currencyws : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public Currencyws() {
            // Default endpoint. Reassign Url after construction to redirect.
            this.Url = "http://webservices.example/ws/Currencyws.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetRate", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetRate(string srcCurrency, string destCurrency) {
            object[] results = this.Invoke("GetRate", new object[] {
                        srcCurrency,
                        destCurrency});
            // The rate comes back as a string, not a number, and callers convert it themselves.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetRate(string srcCurrency, string destCurrency, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRate", new object[] {
                        srcCurrency,
                        destCurrency}, callback, asyncState);
        }
        
        public string EndGetRate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// In wrapped literal style, parameter names become the request's element names. That means
        /// LicNumber must keep this exact spelling and casing.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetLicRate", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLicRate(string srcCurrency, string destCurrency, string LicNumber) {
            object[] results = this.Invoke("GetLicRate", new object[] {
                        srcCurrency,
                        destCurrency,
                        LicNumber});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetLicRate(string srcCurrency, string destCurrency, string LicNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLicRate", new object[] {
                        srcCurrency,
                        destCurrency,
                        LicNumber}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginGetLicRate. Remote faults are thrown here.
        /// </summary>
        public string EndGetLicRate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
