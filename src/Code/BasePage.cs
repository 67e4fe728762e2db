/*
 * A base page that sends visitors who are not signed in to the home page, unless CheckUser is set
 * false before OnInit runs. It also answers role checks: IsUserInRole reads the role mapping from
 * CAppManager, finds the current user through CSecurity, and tests directory group membership,
 * recursively when the setting asks for it.
 */
using System;
using System.IO;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using Base.Business.Entities;
using Welravia.Library.Utils;

public class BasePage : System.Web.UI.Page {

    public bool CheckUser { get; set; } = true;

    public bool IsLoggedIn {
        get { return Context.User != null && Context.User.Identity.IsAuthenticated; }
    }

    public string PostbackEventTargetControlID {
        get { return Request.Form["__EVENTTARGET"]; }
    }

    protected override void OnInit(EventArgs e) {

        // This runs before base.OnInit, so the ending redirect stops the request before the page's
        // own Init handlers run.
        if (CheckUser && !IsLoggedIn) {
            GoToHome(true);
        }
        base.OnInit(e);

    }

    // the user holds a role when it is a member of a group that the integrated login mapping gives that role ID
    public bool IsUserInRole(enCESystemRole role) {

        if (!CAppManager.ProjectHandler.IsIntegratedLoginEnabled) {
            return false;
        }

        UserPrincipal _user = CSecurity.GetCurrentActiveDirectoryUser();
        if (_user == null) {
            return false;
        }

        // The mapping is "roleID;group" entries joined by '|', for example "1;Site
        // Admins|2;Editors", so for SuperX (1) only Site Admins is looked up. Entries without
        // exactly one ';' or with a non-numeric ID are skipped, and an empty setting gives one
        // empty entry that matches nothing.
        foreach (string _entry in CAppManager.IntegratedLoginGroupRoleMapping.Split('|')) {

            string[] _temp = _entry.Split(';');
            if (_temp.Length == 2 && CLibraryUtils.ForceInt(_temp[0], 0) == (int)role) {
                GroupPrincipal _group = GroupPrincipal.FindByIdentity(_user.Context, _temp[1]);
                // Members are matched by SamAccountName, and the first mapped group that holds the
                // user returns true. A group name the directory lacks is passed over.
                if (_group != null && _group.GetMembers(CAppManager.IsIntegratedLoginSearchRecursive).Any(o => o.SamAccountName == _user.SamAccountName)) {
                    return true;
                }
            }

        }

        return false;

    }

    public void GoToHome(bool endResponse) {
        Response.Redirect("~/home/default.html", endResponse);
    }

    public void GoToURL(string url) {
        Response.Redirect(url, true);
    }

    public void LogEntry(string message) {
        File.AppendAllText(Server.MapPath("~/App_Data/site.log"), string.Format("{0:u} {1}{2}", DateTime.Now, message, Environment.NewLine));
    }

    public void LogEntry(Exception ex) {
        LogEntry(ex.ToString());
    }

}
