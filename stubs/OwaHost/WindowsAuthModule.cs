// Stand-in for IIS Windows authentication, which Mono's hosting does not implement: every
// request runs as the Windows identity of the host process, so the page's impersonation works.
// Registered only in the stand-in OWA folder's web.config.
namespace OwaHost
{
    using System;
    using System.Security.Principal;
    using System.Web;

    public class WindowsAuthModule : IHttpModule
    {
        public void Init(HttpApplication app)
        {
            app.AuthenticateRequest += delegate(object sender, EventArgs e)
            {
                ((HttpApplication)sender).Context.User = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            };
        }

        public void Dispose()
        {
        }
    }
}
