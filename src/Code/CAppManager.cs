/*
 * Reads the site's settings from appSettings on every access, with nothing cached here. A flag is
 * true only for the text "true" in any letter case, so a missing key or "yes" reads as false.
 * CProjectHandler applies the same rule to the integrated login flag.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

public static class CAppManager {

    public static NameValueCollection AppSettings {
        get { return ConfigurationManager.AppSettings; }
    }

    public static bool IsDebug {
        get { return GetFlag("IsDebug"); }
    }

    public static bool IsForceSSL {
        get { return GetFlag("IsForceSSL"); }
    }

    public static bool IsIntegratedLoginSearchRecursive {
        get { return GetFlag("IsIntegratedLoginSearchRecursive"); }
    }

    public static string IntegratedLoginDomainName {
        get { return AppSettings["IntegratedLoginDomainName"]; }
    }

    public static string IntegratedLoginGroupRoleMapping {
        // An absent mapping becomes "" so callers can split it without a null check.
        get { return AppSettings["IntegratedLoginGroupRoleMapping"] ?? ""; }
    }

    public static CProjectHandler ProjectHandler { get; } = new CProjectHandler();

    internal static bool GetFlag(string key) {
        return string.Equals(AppSettings[key], "true", StringComparison.OrdinalIgnoreCase);
    }

}

public class CProjectHandler {

    public bool IsIntegratedLoginEnabled {
        get { return CAppManager.GetFlag("IsIntegratedLoginEnabled"); }
    }

}
