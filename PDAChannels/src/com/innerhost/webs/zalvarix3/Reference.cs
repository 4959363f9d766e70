namespace PDAChannels.com.innerhost.webs.zalvarix3 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Client proxy for historical prices. It shares the GetQuotes and GetLicQuotes action names
    /// with StockServices, and only the Url tells the two apart.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="HistoricalStockQuotesSoap", Namespace="http://www.calvitec.com/")]
    public class HistoricalStockQuotes : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public HistoricalStockQuotes() {
            // Default endpoint. Reassign Url after construction to redirect.
            this.Url = "http://webservices.example/ws/HistoricalStockQuotes.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/testGetQuotes", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public object testGetQuotes() {
            // This operation takes no parameters, so an empty argument array is sent.
            object[] results = this.Invoke("testGetQuotes", new object[0]);
            return ((object)(results[0]));
        }
        
        public System.IAsyncResult BegintestGetQuotes(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("testGetQuotes", new object[0], callback, asyncState);
        }
        
        public object EndtestGetQuotes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((object)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetQuotes", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public HistoricalStock[] GetQuotes(HistoricalStockRequest tickerrequest) {
            object[] results = this.Invoke("GetQuotes", new object[] {
                        tickerrequest});
            return ((HistoricalStock[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetQuotes(HistoricalStockRequest tickerrequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetQuotes", new object[] {
                        tickerrequest}, callback, asyncState);
        }
        
        public HistoricalStock[] EndGetQuotes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((HistoricalStock[])(results[0]));
        }
        
        /// <summary>
        /// LicNum becomes an element name in the wrapped request, so the parameter name must stay
        /// as it is.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetLicQuotes", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public HistoricalStock[] GetLicQuotes(HistoricalStockRequest tickerrequest, string LicNum) {
            object[] results = this.Invoke("GetLicQuotes", new object[] {
                        tickerrequest,
                        LicNum});
            return ((HistoricalStock[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetLicQuotes(HistoricalStockRequest tickerrequest, string LicNum, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLicQuotes", new object[] {
                        tickerrequest,
                        LicNum}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginGetLicQuotes. Remote faults are thrown here.
        /// </summary>
        public HistoricalStock[] EndGetLicQuotes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((HistoricalStock[])(results[0]));
        }
    }
    
    /// <summary>
    /// All values, including prices and volume, are strings as received.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.calvitec.com/")]
    public class HistoricalStock {
        
        public string DateTraded;
        
        public string Open;
        
        public string High;
        
        public string Low;
        
        public string Close;
        
        public string Volume;
        
        public string AdjClose;
    }
    
    /// <summary>
    /// The date bounds travel as separate month, day and year strings. No check happens here on the
    /// dates, the ticker or the time frame, and they are sent as given.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.calvitec.com/")]
    public class HistoricalStockRequest {
        
        public string BeginMonth;
        
        public string BeginDay;
        
        public string BeginYear;
        
        public string EndMonth;
        
        public string EndDay;
        
        public string EndYear;
        
        public string TimeFrame;
        
        public string Ticker;
    }
}
