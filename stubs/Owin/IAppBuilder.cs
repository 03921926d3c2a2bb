// Stand-in for Owin.IAppBuilder from the Owin package (not served): the pipeline builder the
// project's OWIN startup code hands its middleware to.
namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(object middleware, params object[] args);
    }
}
