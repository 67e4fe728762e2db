// Stand-in for IIS Windows authentication: the user name of an HTTP Basic Authorization header becomes the
// signed-in Windows identity (authentication type Negotiate). No password is checked. A request without the
// header is answered 401 with a Basic challenge, so that a browser asks for a name.
using System;
using System.Security.Principal;
using System.Text;
using System.Web;

public class CWindowsSignInModule : IHttpModule {

    public void Init(HttpApplication application) {

        application.AuthenticateRequest += (sender, e) => {

            HttpContext _context = application.Context;
            string _authorization = _context.Request.Headers["Authorization"];

            if (_authorization != null && _authorization.StartsWith("Basic ")) {
                string _userName = Encoding.UTF8.GetString(Convert.FromBase64String(_authorization.Substring(6))).Split(':')[0];
                _context.User = new GenericPrincipal(new GenericIdentity(_userName, "Negotiate"), new string[0]);
            } else {
                _context.Response.StatusCode = 401;
                _context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Windows\"");
                application.CompleteRequest();
            }

        };

    }

    public void Dispose() { }

}
