using Welravia.Web.Utils;

public static class wsGlobal {

    public static string GetOnlineModelViewURL() {
        return CUtils.GetAbsoluteURL("~/online_model/default.html");
    }

}

namespace ASP {

    // the type ASP.NET gives a Global.asax; the site has none, so its application is a plain HttpApplication
    public class global_asax : System.Web.HttpApplication { }

}
