// Stand-in for the cloud state service: SetStateData keeps each session's last progress snapshot,
// GetProductInfo answers from the product catalogue products.json. Every request is printed, one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using IXVEVO.ProfileService.Models;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Service.Utilities;

namespace StateService
{
    static class Program
    {
        static void Main()
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            Dictionary<string, Dictionary<string, string>> products = json.Deserialize<Dictionary<string, Dictionary<string, string>>>(
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.json")));
            Dictionary<string, CacheInterchange> sessions = new Dictionary<string, CacheInterchange>();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(AWS.WebHostV1);
            listener.Start();
            Console.WriteLine("Listening on " + AWS.WebHostV1);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string method = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Console.WriteLine(method + " " + body);
                string answer = string.Empty;
                try
                {
                    if (method == "SetStateData")
                    {
                        SetCacheRequest request = SerializeUtil.Deserialize<SetCacheRequest>(body);
                        SetCacheResponse response = new SetCacheResponse { FaultItemList = new List<string>() };
                        if (request.CacheDetails == null || string.IsNullOrEmpty(request.CacheDetails.SessionId))
                        {
                            response.FaultItemList.Add("CacheDetails with a SessionId is required");
                        }
                        else
                        {
                            sessions[request.CacheDetails.SessionId] = request.CacheDetails;
                        }
                        answer = SerializeUtil.Serialize(response);
                    }
                    else if (method == "GetProductInfo")
                    {
                        Dictionary<string, string> product;
                        if (products.TryGetValue(json.Deserialize<Dictionary<string, object>>(body)["ProductNumber"] as string ?? string.Empty, out product))
                        {
                            answer = json.Serialize(product);
                        }
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Bad request: " + e.Message);
                    context.Response.StatusCode = 400;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
