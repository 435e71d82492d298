// Stand-in for the licence service (outside code that can't be had here). An in-process HTTP
// listener on the address the setting LicensingServiceUrl names (this machine): it records each
// SOAP request's action and answers every one with a fault that refuses it. It never issues a
// licence, a status or a deactivation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs
{
  public sealed class RefusingLicenseServer : IDisposable
  {
    public const string FaultCodeName = "KeyInvalidException";

    private readonly HttpListener listener = new HttpListener();
    private readonly List<string> actions = new List<string>();

    /// <param name="url">http address on this machine, e.g. the value of the setting.</param>
    public RefusingLicenseServer(string url)
    {
      Uri uri = new Uri(url);
      listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
      listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>
    /// The SOAP actions of the requests received so far.
    /// </summary>
    public string[] Actions
    {
      get { lock (actions) return actions.ToArray(); }
    }

    private void Serve()
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = listener.GetContext();
        }
        catch (Exception)
        {
          return;
        }
        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        Match action = Regex.Match(body, "<(?:\\w+:)?Action[^>]*>([^<]*)</");
        Match id = Regex.Match(body, "<(?:\\w+:)?MessageID[^>]*>([^<]*)</");
        lock (actions)
          actions.Add(action.Success ? action.Groups[1].Value : context.Request.Headers["SOAPAction"]);
        string fault =
          "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
          "<s:Header><a:Action s:mustUnderstand=\"1\">http://www.w3.org/2005/08/addressing/soap/fault</a:Action>" +
          (id.Success ? "<a:RelatesTo>" + id.Groups[1].Value + "</a:RelatesTo>" : "") + "</s:Header>" +
          "<s:Body><s:Fault><s:Code><s:Value>s:Sender</s:Value><s:Subcode><s:Value>" + FaultCodeName + "</s:Value></s:Subcode></s:Code>" +
          "<s:Reason><s:Text xml:lang=\"en\">The licence server refuses this request.</s:Text></s:Reason></s:Fault></s:Body></s:Envelope>";
        byte[] reply = Encoding.UTF8.GetBytes(fault);
        context.Response.StatusCode = 500;
        context.Response.ContentType = "application/soap+xml; charset=utf-8";
        context.Response.ContentLength64 = reply.Length;
        context.Response.OutputStream.Write(reply, 0, reply.Length);
        context.Response.OutputStream.Close();
      }
    }

    public void Dispose()
    {
      listener.Close();
    }
  }
}
