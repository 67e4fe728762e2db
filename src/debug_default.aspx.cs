/*
 * Renders a diagnostics page of authentication and Active Directory settings, configured
 * group-to-role mappings and sample URL resolutions, and lets an authorised user clear the
 * application cache or switch the site's authentication mode. OnInit lets the page run only in
 * debug mode for a logged-in SuperX user. Page_Load first builds the report with bindPage and then
 * runs the action named by the postback target. bindPage collects label/value pairs in one
 * dictionary, then renders them as an HTML-encoded list into divResults. The toggle action saves
 * the changed site settings, clears the Site module cache and binds the page again.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using Welravia.Library.Utils;
using Base.Business.Entities;
using Base.Business.Entities.ModuleSetting;
using Base.Service.Client;
using Welravia.Web.Utils;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
public class debug_Default : BasePage, System.Web.SessionState.IRequiresSessionState {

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
    /// Parses the ToggleMembers query value into the tri-state enum, falling back to
    /// TriStateInvalid; bindPage lists group members only when the result is True.
    /// </summary>
    public enCETriState IsShowMembers {
        get {
            return CUtils.ForceValidEnumValue<enCETriState>(base.Request.QueryString["ToggleMembers"], enCETriState.TriStateInvalid);
        }
    }

    protected override void OnInit(System.EventArgs e) {

        // The base user check is turned off here because access is decided by the explicit debug,
        // login and SuperX role test that follows.
        base.CheckUser = false;
        if (CAppManager.IsDebug && base.IsLoggedIn && base.IsUserInRole(enCESystemRole.SuperX)) {
            base.OnInit(e);
            return;
        }

        // if not even reach, redirect immediately (DO NOT SKIP)
        base.GoToHome(true);

    }

    protected void Page_Load(object sender, System.EventArgs e) {

        // Requesting a postback reference makes the page emit its postback script, which client
        // links need in order to post back with targets such as clClearCache.
        string _doPostBackRef = base.Page.ClientScript.GetPostBackEventReference(this, string.Empty);
        setMessage(null);

        // The report is built before the postback action runs, so a cache clear shows values read
        // before clearing, and the mode toggle binds again afterwards.
        bindPage();

        if (base.PostbackEventTargetControlID == "clClearCache") {
            clearApplicationCache();
        } else if (base.PostbackEventTargetControlID == "clToggleMode") {
            toggleAuthenticationMode();
        }

    }

    private void bindPage() {

        if (CAppManager.IsDebug) {

            divContent.Visible = true;
            System.Text.StringBuilder _sbResults = new System.Text.StringBuilder();

            _sbResults.Append("<ul>");

            Dictionary<string, string> _dicTest = new Dictionary<string, string>();
            string _strTmp = null;

            bool _isIntegratedLogin = CAppManager.ProjectHandler.IsIntegratedLoginEnabled;

            _dicTest.Add("Authentication Mode", CModuleManager.SiteSettings.AuthenticationContextType.ToString());
            _dicTest.Add("Integrated Login?", _isIntegratedLogin ? "Yes" : "No");
            _dicTest.Add("Is Recursive Integrated Login Search?", CAppManager.IsIntegratedLoginSearchRecursive ? "Yes" : "No");
            _dicTest.Add("Domain", CAppManager.IntegratedLoginDomainName);

            // Stays null when integrated login is off or the domain context throws; in both cases
            // the whole directory section below is skipped.
            PrincipalContext _contextPrincipal = null;

            try {
                if (_isIntegratedLogin) {
                    _contextPrincipal = CSecurity.ActiveDirectoryDomainCtx;
                }
            } catch (System.Exception _ex) {
                if (_isIntegratedLogin) {
                    _strTmp = "*Domain context not configured correctly";
                    // The "Principal Context" label is added here only when reading the context
                    // throws, and that leaves the context null, so the later Add of the same label
                    // never also runs.
                    _dicTest.Add("Principal Context", _strTmp);
                }
                LogEntry(_ex);
            }

            if (_isIntegratedLogin && _contextPrincipal != null) {

                _strTmp = getContextDetail(_contextPrincipal);
                _dicTest.Add("Principal Context", _strTmp);

                UserPrincipal _userPrincipal = null;
                try {
                    // An empty catch, so a missing user or identity just leaves this entry out.
                    _dicTest.Add("User Identity", base.Context.User.Identity.Name);
                } catch (System.Exception) {}

                // Any failure in these steps adds the single "User Principal" note; entries added
                // before the failure stay in the report.
                try {
                    _userPrincipal = CSecurity.GetCurrentActiveDirectoryUser();
                    _strTmp = CSecurity.GetActiveDirectoryUsername(_userPrincipal);
                    _dicTest.Add("User - Name", _strTmp);
                    _strTmp = getContextDetail(_userPrincipal.Context);
                    _dicTest.Add("User - Context", _strTmp);
                } catch (System.Exception _ex) {
                    _dicTest.Add("User Principal", "*Windows authentication not configured correctly (User Principal not available)");
                    LogEntry(_ex);
                }

                // MAPPING: Groups
                string _integratedLoginGroupRoleMapping = CAppManager.IntegratedLoginGroupRoleMapping;
                // The mapping is a "|"-separated list of "roleId;groupName" pairs. For example,
                // "3;Editors|5;Admins" gives Editors→3 and Admins→5. Entries that do not split
                // into exactly two parts are skipped.
                string[] _integratedLoginGroupRoleMappingArr = _integratedLoginGroupRoleMapping.Split(new string[] { "|" }, System.StringSplitOptions.None);
                Dictionary<string, int> _groupRoleMappings = new Dictionary<string, int>();
                foreach (string _entry in _integratedLoginGroupRoleMappingArr) {
                    string[] _temp = _entry.Split(new string[] { ";" }, System.StringSplitOptions.None);
                    if (_temp.Length == 2) {
                        int _roleID = CLibraryUtils.ForceInt(_temp[0], 0);
                        string _groupName = _temp[1];
                        // A group name that appears twice makes Add throw, and nothing in this
                        // loop catches it.
                        _groupRoleMappings.Add(_groupName, _roleID);
                    }
                }

                GroupPrincipal _principalGrp;
                bool _isMember;

                foreach (string _key in _groupRoleMappings.Keys) {

                    try {

                        // A null result and a thrown exception produce different notes, so "not
                        // found" can be told apart from a lookup that failed.
                        _principalGrp = GroupPrincipal.FindByIdentity(_contextPrincipal, _key);
                        _strTmp = "";
                        if (_principalGrp == null) {

                            _strTmp = "*Group not found in principal context";

                        } else {
                            // When members are not requested, a found group gets an empty value.
                            if (IsShowMembers == enCETriState.True) {
                                _strTmp = Environment.NewLine;
                                _strTmp += "Members:" + Environment.NewLine;
                                _strTmp += getMemberStr(_principalGrp, false) + Environment.NewLine;
                                _strTmp += Environment.NewLine;
                                _strTmp += "Members (recursive):" + Environment.NewLine;
                                _strTmp += getMemberStr(_principalGrp, true) + Environment.NewLine;
                                _strTmp += Environment.NewLine;
                                if (_userPrincipal != null) {
                                    try {
                                        // If the membership check throws, its line is left out and
                                        // the member lists built so far are kept.
                                        _isMember = _userPrincipal.IsMemberOf(_principalGrp);
                                        _strTmp += "Is Current User Member? - " + (_isMember ? "YES" : "NO");
                                    } catch (System.Exception) {}
                                }
                            }

                        }

                    } catch (System.Exception _ex) {
                        _strTmp = "*Group not found or not available.";
                        LogEntry(_ex);
                    }

                    // The label carries the group name and the mapped role id, for example "Group
                    // - 'Editors' (3)".
                    _dicTest.Add(string.Format("Group - '{0}' ({1})", _key, _groupRoleMappings[_key]), _strTmp);

                }

            }

            // URLs
            _dicTest.Add("URL - GetWebsiteResolvedURL #1", CUtils.GetWebsiteResolvedURL("~/modules/module.html"));
            // Each URL helper is called with and without a query string, and through both resolved
            // and absolute forms, so their outputs can be compared side by side.
            _dicTest.Add("URL - GetWebsiteResolvedURL #2", CUtils.GetWebsiteResolvedURL("~/modules/module.html?sampleQS=1&val=web", true));
            _dicTest.Add("URL - GetAbsoluteURL #1", CUtils.GetAbsoluteURL("~/modules/module.html", CAppManager.IsForceSSL));
            _dicTest.Add("URL - GetAbsoluteURL #2", CUtils.GetAbsoluteURL("~/modules/module.html?sampleQS=1&val=web", CAppManager.IsForceSSL));
            _dicTest.Add("URL - GetAbsoluteURL #3", CUtils.GetAbsoluteURL(CUtils.GetWebsiteResolvedURL("~/modules/module.html"), CAppManager.IsForceSSL));
            _dicTest.Add("URL - GetAbsoluteURL #4", CUtils.GetAbsoluteURL(CUtils.GetWebsiteResolvedURL("~/modules/module.html?sampleQS=1&val=web", true), CAppManager.IsForceSSL));

            _dicTest.Add("TOKEN - ONLINE_MODEL_URL", CUtils.GetAbsoluteURL("~/online_model/"));
            _dicTest.Add("TOKEN - DEFAULT_ONLINE_MODEL_VIEW_URL", wsGlobal.GetOnlineModelViewURL());

            // render results
            foreach (string _key in _dicTest.Keys) {
                // Labels and values are both HTML-encoded, so directory names and URLs are shown
                // as text, not as markup.
                _sbResults.Append(string.Format("<li>{0} : <b>{1}</b></li>", CUtils.HtmlEncode(_key), CUtils.HtmlEncode(_dicTest[_key])));
            }

            _sbResults.Append("</ul>");
            divResults.InnerHtml = _sbResults.ToString();

        } else {
            // The page redirects home whenever debug mode is off, which covers postbacks as well
            // as the first load.
            base.GoToURL("~/home/default.html");
        }

    }

    /// <summary>
    /// Returns a marker for a null context; otherwise returns the context name, connected server
    /// and context type, separated by " | ".
    /// </summary>
    private string getContextDetail(System.DirectoryServices.AccountManagement.PrincipalContext ctx) {

        string _result = "";

        if (ctx == null) {
            _result = "*Context not available.";
        } else {
            _result = string.Format("Name: '{0}' | Server Name: '{1}' | Context Type: '{2}'", ctx.Name, ctx.ConnectedServer, ctx.ContextType.ToString());
        }

        return _result;

    }

    private string getMemberStr(GroupPrincipal group, bool isRecursive) {
        string _memberStr = "";
        bool _isFirst = true;

        // Passing true to GetMembers also walks nested groups, so the recursive list can include
        // users who belong only through a subgroup.
        foreach (Principal _member in (isRecursive ? group.GetMembers(isRecursive) : group.GetMembers())) {

            if (!_isFirst) {
                // A separator is added before every member except the first. Members a and b give
                // "a | b".
                _memberStr += " | ";
            } else {
                _isFirst = false;
            }

            _memberStr += string.Format("{0}", CSecurity.GetActiveDirectoryUsername(_member));

        }

        // An empty result means the enumeration yielded nothing, and a marker text is shown in
        // place of a blank value.
        if (_memberStr == "") {
            _memberStr = "*No members found.";
        }

        return _memberStr;
    }

    private void toggleAuthenticationMode() {

        CMSSite _cmsS = CModuleManager.SiteSettings;

        // Switches between the two named modes. Any other current mode becomes
        // SingleFormsSingleUIMode.
        _cmsS.AuthenticationContextType = (_cmsS.AuthenticationContextType == enCAuthenticationContextType.SingleFormsSingleUIMode ? enCAuthenticationContextType.SingleWindowsMultipleUIMode : enCAuthenticationContextType.SingleFormsSingleUIMode);

        CEModule _module = CSCModule.Instance().GetByPrimaryKey((int)enCEModule.Site);
        // The whole settings object is stored in the Site module record twice, once through the
        // library serializer and once as JSON, before the record is saved with a note naming the
        // change.
        _module.Arguments = CLibraryUtils.Serialize<object>(_cmsS);
        _module.ArgumentsJSON = CUtils.SerializeToJSON(_cmsS, _cmsS.GetType());
        CSCModule.Instance().Save(CAppManager.AppSettings, _module, "toggle authentication mode - debug");

        // Clearing the cached Site module means the next read of SiteSettings loads the saved
        // record.
        CModuleManager.ClearModuleCacheByID(enCEModule.Site);

        // The report was built before this toggle ran, so it is rebuilt here to show the new mode.
        bindPage();

    }

    private void clearApplicationCache() {

        CCacheManager.ClearAll();
        setMessage("Cache successfully cleared.");
        return;

    }

    private void setMessage(string msg) {

        // After ForceString, an empty result hides the message div, so passing null clears any
        // earlier message.
        msg = CLibraryUtils.ForceString(msg);
        divMessage.InnerHtml = msg;
        divMessage.Visible = !string.IsNullOrEmpty(msg);

    }

}
