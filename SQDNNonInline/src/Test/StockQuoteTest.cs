/*
 * Starts the host once per fixture, on a free loopback port and in a new temporary folder. The
 * tests then check the WSDL the host serves, and the answers to RPC and document calls made
 * through a hand-written proxy. Teardown stops the host and then deletes the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Services;
using System.Web.Services.Protocols;
using NUnit.Framework;

namespace SQDNNonInline.Test
{
	/// <summary>
	/// Serves the sample from an application folder of its own (the .asmx, and bin/ with the sample and
	/// the host) on the host stand-in, and calls it as a client would, through a SOAP proxy.
	/// </summary>
	[TestFixture]
	public class StockQuoteTest
	{
		private string appDir;
		private AsmxHost.Host host;
		private string url;

		[TestFixtureSetUp]
		public void StartHost()
		{
			// CodeBase is a URI, so it is turned into a local path to find the folder that holds
			// the built sample files.
			string bin = Path.GetDirectoryName(new Uri(typeof(StockQuoteTest).Assembly.CodeBase).LocalPath);
			// A new GUID for each run gives every run its own folder.
			appDir = Path.Combine(Path.GetTempPath(), "asmxhost-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(appDir, "bin"));
			File.Copy(Path.Combine(bin, "SQDNNonInline.asmx"), Path.Combine(appDir, "SQDNNonInline.asmx"));
			foreach (string file in new string[] { "SQDNNonInline.dll", "asmxhost.exe" })
				File.Copy(Path.Combine(bin, file), Path.Combine(Path.Combine(appDir, "bin"), file));
			// Binding to port 0 lets the system pick a free port. The listener is stopped again so
			// the host can bind that port.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			host = AsmxHost.Host.Start(port, appDir);
			url = "http://127.0.0.1:" + port + "/SQDNNonInline.asmx";
		}

		[TestFixtureTearDown]
		public void StopHost()
		{
			host.Stop();
			// The delete is recursive and comes after host.Stop, so the host has stopped before
			// its files are removed.
			Directory.Delete(appDir, true);
		}

		[Test]
		public void WsdlDescribesTheService()
		{
			string wsdl = new WebClient().DownloadString(url + "?WSDL");
			// The namespace must match the one the proxy below binds to, and the document-style
			// method must be described.
			StringAssert.Contains("targetNamespace=\"http://stock.samples\"", wsdl);
			StringAssert.Contains("name=\"getNonInlineQuoteDOC\"", wsdl);
		}

		[Test]
		public void RpcAndDocumentMethodsAnswer()
		{
			StockQuote quote = new StockQuote();
			quote.Url = url;
			// Each call goes over SOAP to the hosted service. asyncNonInlineQuote must echo the 25
			// it is sent, and the two quote methods must give fixed prices.
			Assert.AreEqual(88.88f, quote.getNonInlineQuote("IBM"));
			Assert.AreEqual(25, quote.asyncNonInlineQuote(25));
			Assert.AreEqual(77.77f, quote.getNonInlineQuoteDOC("IBM"));
		}

		/// <summary>
		/// This namespace has to equal the targetNamespace checked in WsdlDescribesTheService, or
		/// the calls would not match the service.
		/// </summary>
		[WebServiceBinding(Namespace = "http://stock.samples")]
		private class StockQuote : SoapHttpClientProtocol
		{
			/// <summary>
			/// Two methods use RPC style and the third uses document style, matching how the
			/// service describes them.
			/// </summary>
			[SoapRpcMethod("http://stock.samples/getNonInlineQuote", RequestNamespace = "http://stock.samples", ResponseNamespace = "http://stock.samples")]
			public float getNonInlineQuote(string symbol)
			{
				// Invoke returns the response parts as an object array. The first part is the
				// return value, unboxed here to float.
				return (float)Invoke("getNonInlineQuote", new object[] { symbol })[0];
			}

			[SoapRpcMethod("http://stock.samples/asyncNonInlineQuote", RequestNamespace = "http://stock.samples", ResponseNamespace = "http://stock.samples")]
			public int asyncNonInlineQuote(int delay)
			{
				return (int)Invoke("asyncNonInlineQuote", new object[] { delay })[0];
			}

			[SoapDocumentMethod("http://stock.samples/getNonInlineQuoteDOC", RequestNamespace = "http://stock.samples", ResponseNamespace = "http://stock.samples")]
			public float getNonInlineQuoteDOC(string symbol)
			{
				return (float)Invoke("getNonInlineQuoteDOC", new object[] { symbol })[0];
			}
		}
	}
}
