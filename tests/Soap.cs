/*
 * Builds a SOAP request by hand from name and value argument pairs, posts it to the program on the
 * local machine, and turns the one method Result element of the reply back into T. The chosen
 * service decides a single namespace. That namespace names the body element, every argument root,
 * the SOAPAction header and the result element alike.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

/// <summary>Calls a web method over SOAP on the running program: each argument is serialized
/// with XmlSerializer under its parameter name, and the result is read back the same way.</summary>
static class Soap
{
    public const string Service1 = "Service1.asmx", TVWebService = "TVWebService.asmx";
    const string Tempuri = "http://tempuri.org/", TravelService = "http://www.travelservice.example";

    public static T Call<T>(string service, string method, params object[] args)
    {
        // Only Service1 takes the first namespace; any other service name, TVWebService included,
        // takes the second.
        string ns = service == Service1 ? Tempuri : TravelService;
        var body = new XElement(XName.Get(method, ns));
        // Args alternate name then value, so Call(s, "Add", "a", 1, "b", 2) sends two elements, a
        // holding 1 and b holding 2.
        for (int i = 0; i < args.Length; i += 2)
        {
            // List items are replaced in place in the caller's own list, so the caller sees the
            // filled strings afterwards.
            if (args[i + 1] is IList items)
                for (int j = 0; j < items.Count; j++) items[j] = Filled(items[j]);
            var doc = new XDocument();
            using (var w = doc.CreateWriter())
                new XmlSerializer(args[i + 1].GetType(), new XmlRootAttribute((string)args[i]) { Namespace = ns }).Serialize(w, args[i + 1]);
            body.Add(doc.Root);
        }
        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        var envelope = new XElement(soap + "Envelope", new XElement(soap + "Body", body));
        var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:8080/" + service);
        request.Method = "POST";
        request.ContentType = "text/xml; charset=utf-8";
        // A slash is added only when the namespace lacks one: the first namespace already ends in
        // it, while the second gets one before the method name.
        request.Headers["SOAPAction"] = "\"" + ns + (ns.EndsWith("/") ? "" : "/") + method + "\"";
        using (var s = request.GetRequestStream())
            envelope.Save(s);
        XDocument response;
        try
        {
            using (var r = request.GetResponse())
                response = XDocument.Load(r.GetResponseStream());
        }
        catch (WebException e) when (e.Response != null)
        {
            // An error status that carries a body, such as a SOAP fault, surfaces as IOException
            // holding the whole reply text; a failure with no response passes on as the
            // WebException.
            throw new IOException(new StreamReader(e.Response.GetResponseStream()).ReadToEnd());
        }
        // Single throws unless the reply holds exactly one result element for this method in this
        // namespace.
        var result = response.Descendants(XName.Get(method + "Result", ns)).Single();
        return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(method + "Result") { Namespace = ns }).Deserialize(result.CreateReader());
    }

    /// <summary>A partner sends every field: the text fields left null go as empty text.</summary>
    static object Filled(object item)
    {
        // GetFields sees public fields only, so null string properties and private fields are left
        // as they are.
        foreach (var field in item.GetType().GetFields())
            if (field.FieldType == typeof(string) && field.GetValue(item) == null) field.SetValue(item, "");
        return item;
    }
}
