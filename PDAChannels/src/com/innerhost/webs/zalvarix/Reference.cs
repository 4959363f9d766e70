namespace PDAChannels.com.innerhost.webs.zalvarix {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Generated SOAP client proxy for the weather service. Each call is a blocking HTTP round
    /// trip, so the Begin/End pairs exist for callers that must not stall the UI thread.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WeatherFetcherSoap", Namespace="http://www.calvitec.com/")]
    public class WeatherFetcher : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public WeatherFetcher() {
            // Default endpoint. Callers can reassign Url after construction to point at another
            // host.
            this.Url = "http://webservices.example/ws/WeatherFetcher.asmx";
        }
        
        /// <summary>
        /// The action URI and namespaces must match the service's contract exactly, or the request
        /// is rejected or misread.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetWeather", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Weather GetWeather(string zipCode) {
            object[] results = this.Invoke("GetWeather", new object[] {
                        zipCode});
            // Invoke returns the response parts in order, and the single return value is at index
            // 0.
            return ((Weather)(results[0]));
        }
        
        public System.IAsyncResult BeginGetWeather(string zipCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetWeather", new object[] {
                        zipCode}, callback, asyncState);
        }
        
        public Weather EndGetWeather(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Weather)(results[0]));
        }
        
        /// <summary>
        /// Licensed variant with the same reply shape, sending the licence number as an extra
        /// parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.calvitec.com/GetLicWeather", RequestNamespace="http://www.calvitec.com/", ResponseNamespace="http://www.calvitec.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Weather GetLicWeather(string zipCode, string licNumber) {
            object[] results = this.Invoke("GetLicWeather", new object[] {
                        zipCode,
                        licNumber});
            return ((Weather)(results[0]));
        }
        
        public System.IAsyncResult BeginGetLicWeather(string zipCode, string licNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLicWeather", new object[] {
                        zipCode,
                        licNumber}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginGetLicWeather. Remote faults are thrown here,
        /// not in Begin.
        /// </summary>
        public Weather EndGetLicWeather(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Weather)(results[0]));
        }
    }
    
    /// <summary>
    /// Every field is a string exactly as the service sends it, so callers parse numbers and units
    /// themselves.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.calvitec.com/")]
    public class Weather {
        
        public string Time;
        
        public string Temperature;
        
        public string Windchill;
        
        public string Heatindex;
        
        public string Humidity;
        
        public string Dewpoint;
        
        public string Wind;
        
        public string Pressure;
        
        public string Conditions;
        
        public string Visibility;
        
        public string Sunrise;
        
        public string Sunset;
        
        public string City;
        
        public string State;
        
        public string Moonrise;
        
        public string Moonset;
    }
}
