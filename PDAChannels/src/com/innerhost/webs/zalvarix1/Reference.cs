namespace PDAChannels.com.innerhost.webs.zalvarix1 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Client proxy for live stock quotes. Full and quick quotes each come in a trial form and a
    /// licensed form, and the licensed form takes the licence number last.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="StockServicesSoap", Namespace="http://www.calvitec.com/")]
    public class StockServices : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public StockServices() {
            // Default endpoint. Reassign Url after construction to redirect.
            this.Url = "http://webservices.example/ws/StockServices.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetQuotes", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Stock[] GetQuotes(string[] tickers, string stocktype) {
            // The object array must list the arguments in this method's parameter order, because
            // Invoke pairs them with the signature by position.
            object[] results = this.Invoke("GetQuotes", new object[] {
                        tickers,
                        stocktype});
            // The whole quote array comes back as the first result part.
            return ((Stock[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetQuotes(string[] tickers, string stocktype, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetQuotes", new object[] {
                        tickers,
                        stocktype}, callback, asyncState);
        }
        
        public Stock[] EndGetQuotes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Stock[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetLicQuotes", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Stock[] GetLicQuotes(string[] tickers, string stocktype, string licNumber) {
            object[] results = this.Invoke("GetLicQuotes", new object[] {
                        tickers,
                        stocktype,
                        licNumber});
            return ((Stock[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetLicQuotes(string[] tickers, string stocktype, string licNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLicQuotes", new object[] {
                        tickers,
                        stocktype,
                        licNumber}, callback, asyncState);
        }
        
        public Stock[] EndGetLicQuotes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Stock[])(results[0]));
        }
        
        /// <summary>
        /// Quick quotes take no stocktype argument, unlike GetQuotes.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetQuickQuotes", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Stock[] GetQuickQuotes(string[] tickers) {
            object[] results = this.Invoke("GetQuickQuotes", new object[] {
                        tickers});
            return ((Stock[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetQuickQuotes(string[] tickers, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetQuickQuotes", new object[] {
                        tickers}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginGetQuickQuotes. Remote faults are thrown here.
        /// </summary>
        public Stock[] EndGetQuickQuotes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Stock[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetQuickLicQuotes", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Stock[] GetQuickLicQuotes(string[] tickers, string licNumber) {
            object[] results = this.Invoke("GetQuickLicQuotes", new object[] {
                        tickers,
                        licNumber});
            return ((Stock[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetQuickLicQuotes(string[] tickers, string licNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetQuickLicQuotes", new object[] {
                        tickers,
                        licNumber}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginGetQuickLicQuotes. Remote faults are thrown
        /// here.
        /// </summary>
        public Stock[] EndGetQuickLicQuotes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Stock[])(results[0]));
        }
    }
    
    /// <summary>
    /// Prices, changes, volumes and ranges all arrive as strings, and this layer does no numeric
    /// conversion, so parse failures belong to the caller. Field names serve as XML element names,
    /// and a renamed field would stay null after deserialization.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.calvitec.com/")]
    public class Stock {
        
        public string Symbol;
        
        public string CompanyName;
        
        public string LastPrice;
        
        public string LastTradeDate;
        
        public string LastTradeTime;
        
        public string PriceChange;
        
        public string PercentageChange;
        
        public string Volume;
        
        public string AvgDialyVol;
        
        public string BidPrice;
        
        public string AskPrice;
        
        public string PreviousClose;
        
        public string TodayOpen;
        
        public string DayRange;
        
        public string YearRange;
        
        public string PE;
        
        public string Dividend;
        
        public string MarketCap;
        
        public string StockExchange;
    }
}
