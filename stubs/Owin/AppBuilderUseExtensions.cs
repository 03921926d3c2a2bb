// Stand-in for Owin.AppBuilderUseExtensions from the Owin package (not served): adds middleware by type.
namespace Owin
{
    public static class AppBuilderUseExtensions
    {
        /// <summary>
        /// Adds middleware of type T; the builder creates it with the next middleware and the given arguments.
        /// </summary>
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args)
        {
            return app.Use(typeof(T), args);
        }
    }
}
