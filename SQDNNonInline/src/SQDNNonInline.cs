/*
 * Serves SOAP quote methods that return fixed prices, sleeping first when the symbol is "DELAY" in
 * any letter case.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

[WebService(Namespace="http://stock.samples")]
public class SQDNNonInline:WebService {
  
    /// <summary>
    /// One-way: the caller gets no reply, so the method returns nothing.
    /// </summary>
    [SoapRpcMethod(OneWay=true)][WebMethod]
    public void getNonInlineQuoteOneWay(String symbol) {
        if (symbol.ToUpper().Equals("DELAY")) {
            System.Threading.Thread.Sleep(5000);
        }   
        Console.WriteLine("getNonInlineQuoteOneWay was invoked.");
    }
    
    [WebMethod][SoapRpcMethod] 
    public float getNonInlineQuote(String symbol) {  
        if (symbol.ToUpper().Equals("DELAY")) {
            System.Threading.Thread.Sleep(10000);
        }   
        return 88.88f;
    }
    
    [WebMethod][SoapRpcMethod] 
    public int asyncNonInlineQuote(int delay) {   
        // The delay is in milliseconds and is echoed back; for example, 2000 waits two seconds and
        // returns 2000.
        System.Threading.Thread.Sleep(delay);
        return delay;  
    }
    
    /// <summary>
    /// Without SoapRpcMethod, this method uses the default document-style SOAP formatting.
    /// </summary>
    [WebMethod]
    public float getNonInlineQuoteDOC(String symbol) {
        return 77.77f;
    }
}
