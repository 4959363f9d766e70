namespace PDAChannels.com.innerhost.webs.zalvarix4 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Client proxy for business news, covering the category listing and per-industry headlines.
    /// Each comes in a trial form and a licensed form.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BusinessNewsSoap", Namespace="http://www.calvitec.com/")]
    public class BusinessNews : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public BusinessNews() {
            // Default endpoint. Reassign Url after construction to redirect.
            this.Url = "http://webservices.example/ws/businessnews.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetNewsCategory", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public NewsCategory[] GetNewsCategory() {
            // The trial category call takes no arguments, so an empty array is sent.
            object[] results = this.Invoke("GetNewsCategory", new object[0]);
            return ((NewsCategory[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetNewsCategory(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetNewsCategory", new object[0], callback, asyncState);
        }
        
        public NewsCategory[] EndGetNewsCategory(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((NewsCategory[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetLicNewsCategory", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public NewsCategory[] GetLicNewsCategory(string licNum) {
            object[] results = this.Invoke("GetLicNewsCategory", new object[] {
                        licNum});
            return ((NewsCategory[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetLicNewsCategory(string licNum, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLicNewsCategory", new object[] {
                        licNum}, callback, asyncState);
        }
        
        public NewsCategory[] EndGetLicNewsCategory(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((NewsCategory[])(results[0]));
        }
        
        /// <summary>
        /// The industry string is sent as given, with no check here.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetIndustryNews", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BusinessShortNews[] GetIndustryNews(string industry) {
            object[] results = this.Invoke("GetIndustryNews", new object[] {
                        industry});
            return ((BusinessShortNews[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetIndustryNews(string industry, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetIndustryNews", new object[] {
                        industry}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginGetIndustryNews. Remote faults are thrown here.
        /// </summary>
        public BusinessShortNews[] EndGetIndustryNews(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((BusinessShortNews[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetLicIndustryNews", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BusinessShortNews[] GetLicIndustryNews(string industry, string LicNum) {
            object[] results = this.Invoke("GetLicIndustryNews", new object[] {
                        industry,
                        LicNum});
            return ((BusinessShortNews[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetLicIndustryNews(string industry, string LicNum, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLicIndustryNews", new object[] {
                        industry,
                        LicNum}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginGetLicIndustryNews. Remote faults are thrown
        /// here.
        /// </summary>
        public BusinessShortNews[] EndGetLicIndustryNews(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((BusinessShortNews[])(results[0]));
        }
    }
    
    /// <summary>
    /// Name, Channel and Feed are plain strings as received.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.calvitec.com/")]
    public class NewsCategory {
        
        public string Name;
        
        public string Channel;
        
        public string Feed;
    }
    
    /// <summary>
    /// DocumentUrl and Url are separate fields, and both arrive as unvalidated strings. Field names
    /// are XML element names, and a renamed field would stay null after deserialization.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.calvitec.com/")]
    public class BusinessShortNews {
        
        public string Source;
        
        public string DocumentUrl;
        
        public string Time;
        
        public string Cluster;
        
        public string Type;
        
        public string Url;
        
        public string Headline;
    }
}
