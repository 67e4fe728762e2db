/*
 * Finds the signed-in request's user in the domain named by IntegratedLoginDomainName. Each read
 * of ActiveDirectoryDomainCtx opens a new context.
 */
using System.DirectoryServices.AccountManagement;
using System.Web;

public static class CSecurity {

    public static PrincipalContext ActiveDirectoryDomainCtx {
        get { return new PrincipalContext(ContextType.Domain, CAppManager.IntegratedLoginDomainName); }
    }

    public static UserPrincipal GetCurrentActiveDirectoryUser() {
        return UserPrincipal.FindByIdentity(ActiveDirectoryDomainCtx, HttpContext.Current.User.Identity.Name);
    }

    public static string GetActiveDirectoryUsername(Principal principal) {
        return principal.SamAccountName;
    }

}
