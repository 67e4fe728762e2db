/*
 * Reports the current request identity, the matching Active Directory user and its groups, and,
 * when requested, every domain security group named in the group-to-role mapping together with its
 * direct members. OnInit relies on the base page's user check. bindPage renders only in debug mode
 * and otherwise redirects home. Each section has its own try/catch that logs a tagged entry, such
 * as "Security - A", so one directory failure leaves the rest of the report intact. An outer catch
 * turns any remaining error into a visible message. The clToggleGroupListing postback sends the
 * browser back to this page with the IsShowGroups value flipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using Welravia.Library.Utils;
using Base.Business.Entities;
using Welravia.Web.Utils;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
public class debug_security : BasePage, System.Web.SessionState.IRequiresSessionState {

    protected System.Web.UI.HtmlControls.HtmlGenericControl divMessage;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divResults;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divContent;

    protected new System.Web.Profile.DefaultProfile Profile {
        get {
            return (System.Web.Profile.DefaultProfile)base.Context.Profile;
        }
    }

    protected new ASP.global_asax ApplicationInstance {
        get {
            return (ASP.global_asax)base.Context.ApplicationInstance;
        }
    }

    /// <summary>
    /// True only when the IsShowGroups query value parses to enCETriState.True; missing or
    /// unparsable values count as false.
    /// </summary>
    public bool IsDisplayGroups {
        get {
            return CUtils.ForceValidEnumValue<enCETriState>(base.Request.QueryString["IsShowGroups"], enCETriState.TriStateInvalid) == enCETriState.True;
        }
    }

    protected override void OnInit(System.EventArgs e) {

        // Set before calling base.OnInit, so the flag is already in place when the base
        // initialisation runs.
        base.CheckUser = true;
        base.OnInit(e);

    }

    protected void Page_Load(object sender, System.EventArgs e) {

        string _doPostBackRef = base.Page.ClientScript.GetPostBackEventReference(this, string.Empty);
        setMessage(null);

        bindPage();

        if (base.PostbackEventTargetControlID == "clToggleGroupListing") {
            // Binding has already run, so the group listing changes on the next request, which
            // gets IsShowGroups as 1 or 0, the opposite of the current state.
            base.GoToURL(CUtils.ConstructUrlReplaceTokenQS("IsShowGroups", (IsDisplayGroups ? 0 : 1).ToString()));
        }

    }

    private void bindPage() {

        if (CAppManager.IsDebug) {

            divContent.Visible = true;

            try {

                Dictionary<string, string> _dic = new Dictionary<string, string>();
                System.Text.StringBuilder _sbResults = new System.Text.StringBuilder();
                _sbResults.Append("<ul>");

                // A null Context.User still reaches the lookup below, which then throws on the
                // identity name and records the exception text as "User Principal - I".
                bool _hasContextIdentity = Context.User != null;
                _dic.Add("Has Context Identity?", _hasContextIdentity ? "Yes" : "No");

                if (_hasContextIdentity && Context.User.Identity != null) {
                    _dic.Add("Identity Name", Context.User.Identity.Name);
                    _dic.Add("Identity Authentication Type", Context.User.Identity.AuthenticationType);
                } else {
                    _dic.Add("Identity Name", "*Identity is not available");
                }

                try {
                    // The user is looked up by the request identity name in the configured domain
                    // context; a null result is reported by getUserPrincipalDetail as not
                    // available.
                    UserPrincipal _user = UserPrincipal.FindByIdentity(CSecurity.ActiveDirectoryDomainCtx, Context.User.Identity.Name);
                    _dic.Add("User Principal - I", getUserPrincipalDetail(_user));
                } catch (System.Exception _ex) {
                    _dic.Add("User Principal - I", "*Exception: " + _ex.Message);
                    LogEntry("Security - A");
                    LogEntry(_ex);
                }

                try {

                    if (IsDisplayGroups) {

                        PrincipalContext _ctx = new PrincipalContext(ContextType.Domain, CAppManager.IntegratedLoginDomainName);
                        // A query-by-example filter: the wildcard name together with
                        // IsSecurityGroup makes the searcher return every security group in the
                        // domain.
                        GroupPrincipal _group = new GroupPrincipal(_ctx, "*") { IsSecurityGroup = true };
                        PrincipalSearcher _searcher = new PrincipalSearcher(_group);

                        string _strTmp = System.Environment.NewLine;

                        string _integratedLoginGroupRoleMapping = CAppManager.IntegratedLoginGroupRoleMapping;
                        // Same "roleId;groupName" pairs separated by "|" as used for role mapping;
                        // only the group names are used here, to filter the search results.
                        string[] _integratedLoginGroupRoleMappingArr = _integratedLoginGroupRoleMapping.Split(new string[] { "|" }, System.StringSplitOptions.None);
                        Dictionary<string, int> _groupRoleMappings = new Dictionary<string, int>();
                        foreach (string _entry in _integratedLoginGroupRoleMappingArr) {
                            string[] _temp = _entry.Split(new string[] { ";" }, System.StringSplitOptions.None);
                            if (_temp.Length == 2) {
                                int _roleID = CLibraryUtils.ForceInt(_temp[0], 0);
                                string _groupName = _temp[1];
                                _groupRoleMappings.Add(_groupName, _roleID);
                            }
                        }

                        GroupPrincipal _principalGrp;
                        string _strTmpInner;

                        foreach (Principal _groupPrincipal in _searcher.FindAll()) {

                            // Group names are matched against mapping keys ignoring case, so
                            // "editors" in the directory matches "Editors" in the mapping.
                            if (_groupRoleMappings.Keys.Any(o => o.Equals(_groupPrincipal.Name, StringComparison.InvariantCultureIgnoreCase))) {

                                _strTmp += _groupPrincipal.DistinguishedName + " | " + _groupPrincipal.SamAccountName + Environment.NewLine;

                                if (_groupPrincipal is GroupPrincipal) {
                                    _principalGrp = (GroupPrincipal)_groupPrincipal;
                                    _strTmpInner = "";

                                    // Only direct members are listed; each member line starts with
                                    // "...." and shows the username and distinguished name.
                                    foreach (Principal _member in _principalGrp.GetMembers()) {
                                        _strTmpInner += "...." + CSecurity.GetActiveDirectoryUsername(_member) + " | " + _member.DistinguishedName + Environment.NewLine;
                                    }

                                    _strTmp += "..++MEMBERS: " + Environment.NewLine;
                                    _strTmp += _strTmpInner;
                                    _strTmp += Environment.NewLine;

                                }

                            }

                        }

                        // Any exception during the search skips this entry entirely, so no partial
                        // Groups value is shown.
                        _dic.Add("Groups", _strTmp);

                    }


                } catch (System.Exception _ex) {
                    LogEntry("Security - B");
                    LogEntry(_ex);
                }

                // render results
                foreach (string _key in _dic.Keys) {
                    // Unlike the default debug page, values are not bolded; both parts are still
                    // HTML-encoded.
                    _sbResults.Append(string.Format("<li>{0} : {1}</li>", CUtils.HtmlEncode(_key), CUtils.HtmlEncode(_dic[_key])));
                }

                _sbResults.Append("</ul>");
                divResults.InnerHtml = _sbResults.ToString();

            } catch (System.Exception _ex) {
                LogEntry("Security - C");
                LogEntry(_ex);
                // Any failure not caught by an inner section stops the report, so divResults is
                // not updated and only this message is shown.
                setMessage("Unexpected error has occurred - " + _ex.Message);
            }

        } else {
            base.GoToURL("~/home/default.html");
        }

    }

    private string getUserPrincipalDetail(UserPrincipal user) {

        string _strTmp = "*Not Available";

        if (user != null) {
            // Missing context parts are shown as markers, so the summary always has three fields
            // separated by " | ".
            _strTmp = string.Format("{0} | {1} | {2}", CSecurity.GetActiveDirectoryUsername(user), (user.Context != null ? user.Context.Name : "*CONTEXT_NA"), (user.Context != null ? CLibraryUtils.ForceString(user.Context.ConnectedServer) : "*SERVER_NA"));
            _strTmp += Environment.NewLine;

            // without context
            _strTmp += getUserGroups(user);

            // using context
            try {
                _strTmp += getUserGroups(user, CSecurity.ActiveDirectoryDomainCtx);
            } catch (System.Exception _ex) {
                LogEntry("Security - I");
                LogEntry(_ex);
            }

        }

        return _strTmp;

    }

    private string getUserGroups(UserPrincipal user, PrincipalContext ctx = null) {

        System.Text.StringBuilder _sb = new System.Text.StringBuilder();

        try {

            // The header line tells the two listings apart in the output.
            _sb.AppendLine("++GROUPS: " + ((ctx != null) ? "context filtered" : "all"));

            if (user != null) {
                bool _hasContext;
                // A null user yields only the header line; if enumeration throws partway through,
                // the lines already appended are returned.
                foreach (Principal _group in (ctx == null ? user.GetGroups() : user.GetGroups(ctx))) {
                    _hasContext = _group.Context != null;
                    _sb.AppendLine(string.Format(" --> n: {0} | cn: {1} | cs: {2}", _group.ToString(), (_hasContext ? _group.Context.Name : "NA"), (_hasContext ? _group.Context.ConnectedServer : "NA")));
                }
            }

        } catch (Exception _ex) {
            LogEntry("Security - II");
            LogEntry(_ex);
        }

        return _sb.ToString();

    }

    private void setMessage(string msg) {

        // An empty message after ForceString hides the div, so setMessage(null) at the start of
        // each load clears any earlier text.
        msg = CLibraryUtils.ForceString(msg);
        divMessage.InnerHtml = msg;
        divMessage.Visible = !string.IsNullOrEmpty(msg);

    }

}
