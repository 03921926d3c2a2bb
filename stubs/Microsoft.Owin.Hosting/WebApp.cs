// Stand-in for Microsoft.Owin.Hosting.WebApp (Microsoft.Owin.Hosting and Microsoft.Owin.Host.HttpListener, not served):
// an HttpListener on the URL running the middleware the startup class hands to IAppBuilder.Use, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Calls TStartup's Configuration(IAppBuilder) and serves the built pipeline at the URL (a prefix ending in '/')
        /// until the returned object is disposed.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var builder = new AppBuilder();
            typeof(TStartup).GetMethod("Configuration").Invoke(Activator.CreateInstance(typeof(TStartup)), new object[] { builder });
            var pipeline = builder.Build();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = await listener.GetContextAsync();
                        Task.Run(() => Serve(pipeline, context));
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            });
            return listener;
        }

        /// <summary>
        /// The OWIN response is written back once the whole pipeline has answered.
        /// </summary>
        private static async Task Serve(OwinMiddleware pipeline, HttpListenerContext listenerContext)
        {
            var context = new OwinContext();
            context.Request.Method = listenerContext.Request.HttpMethod;
            context.Request.Uri = listenerContext.Request.Url;
            context.Request.Body = listenerContext.Request.InputStream;
            foreach (string name in listenerContext.Request.Headers)
            {
                context.Request.Headers[name] = new[] { listenerContext.Request.Headers[name] };
            }

            context.Response.Body = new MemoryStream();
            try
            {
                await pipeline.Invoke(context);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }

            var response = listenerContext.Response;
            response.StatusCode = context.Response.StatusCode;
            foreach (var header in context.Response.Headers.Where(h => !h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)))
            {
                response.AddHeader(header.Key, string.Join(", ", header.Value));
            }

            response.ContentLength64 = context.Response.Body.Length;
            context.Response.Body.Position = 0;
            await context.Response.Body.CopyToAsync(response.OutputStream);
            response.Close();
        }

        /// <summary>
        /// Each middleware is an OwinMiddleware type, created with the next one and the arguments given to Use.
        /// </summary>
        private class AppBuilder : IAppBuilder
        {
            private readonly List<(Type Type, object[] Args)> _middleware = new List<(Type, object[])>();

            public IAppBuilder Use(object middleware, params object[] args)
            {
                _middleware.Add(((Type)middleware, args));
                return this;
            }

            public OwinMiddleware Build()
            {
                OwinMiddleware next = null;
                foreach (var (type, args) in Enumerable.Reverse(_middleware))
                {
                    next = (OwinMiddleware)Activator.CreateInstance(type, new object[] { next }.Concat(args).ToArray());
                }

                return next;
            }
        }
    }
}
