/*
 * Integration tests that drive the running site over HTTP through SiteFixture. They sign in as
 * users of the sample domain and check the debug pages' HTML or redirect targets. A test that
 * needs other settings or module data rewrites a file under src, runs its checks, then restores
 * the file. The tests share one site process, and xUnit runs a class's tests one at a time, so
 * these changes do not overlap.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

public class SiteTests : IClassFixture<SiteFixture> {

    private readonly SiteFixture _site;

    public SiteTests(SiteFixture site) {
        _site = site;
    }

    /// <summary>
    /// Alice gets the page, while carol, who lacks the role, gets a 302 to the home page.
    /// </summary>
    [Fact]
    public void DefaultPageIsOpenToSuperXOnly() {

        Assert.Contains("Authentication Mode", page("alice", "/debug/default.aspx"));
        Assert.Equal("/home/default.html", location("carol", "/debug/default.aspx"));

    }

    /// <summary>
    /// Bob gets in only through a group nested inside the mapped group. Turning recursive search
    /// off therefore shuts him out, while alice, a direct member, stays in.
    /// </summary>
    [Fact]
    public void NestedGroupCountsOnlyWhenSearchIsRecursive() {

        Assert.Contains("Authentication Mode", page("bob", "/debug/default.aspx"));
        // The search text must match web.config exactly; otherwise the file is written back
        // unchanged and the inner assertions fail.
        withFileChanged("web.config", o => o.Replace("\"IsIntegratedLoginSearchRecursive\" value=\"true\"", "\"IsIntegratedLoginSearchRecursive\" value=\"false\""), () => {
            Assert.Equal("/home/default.html", location("bob", "/debug/default.aspx"));
            Assert.Contains("Authentication Mode", page("alice", "/debug/default.aspx"));
        });

    }

    [Fact]
    public void BothPagesAreClosedOutsideDebugMode() {

        withFileChanged("web.config", o => o.Replace("\"IsDebug\" value=\"true\"", "\"IsDebug\" value=\"false\""), () => {
            Assert.Equal("/home/default.html", location("alice", "/debug/default.aspx"));
            Assert.Equal("/home/default.html", location("alice", "/debug/security.aspx"));
        });

    }

    [Fact]
    public void DefaultPageListsSettingsGroupsAndURLs() {

        // ToggleMembers=1 makes the page list each mapped group's direct and recursive members.
        string _html = page("alice", "/debug/default.aspx?ToggleMembers=1");

        Assert.Contains("Integrated Login? : <b>Yes", _html);
        Assert.Contains("Principal Context : <b>Name: &#39;CORP&#39; | Server Name: &#39;dc1.corp.example&#39; | Context Type: &#39;Domain&#39;", _html);
        Assert.Contains("User - Name : <b>alice", _html);
        // Site Admins' direct members are alice and the Helpdesk group. The recursive list
        // replaces Helpdesk with its member bob, and the expected HTML uses bare line feeds.
        Assert.Contains("&#39;Site Admins&#39; (1) : <b>\nMembers:\nalice | Helpdesk\n\nMembers (recursive):\nalice | bob\n\nIs Current User Member? - YES", _html);
        Assert.Contains("Is Current User Member? - NO", _html);
        // Role 3 maps to a group the sample directory lacks.
        Assert.Contains("&#39;Auditors&#39; (3) : <b>*Group not found in principal context", _html);
        // &amp; is the encoded '&' of the query string. The address is the fixture's own, because
        // GetAbsoluteURL uses the request's authority.
        Assert.Contains(string.Format("GetAbsoluteURL #4 : <b>{0}/modules/module.html?sampleQS=1&amp;val=web", _site.Url), _html);
        Assert.Contains(string.Format("DEFAULT_ONLINE_MODEL_VIEW_URL : <b>{0}/online_model/", _site.Url), _html);

    }

    [Fact]
    public void MembersShowForADefinedTrueValueOnly() {

        Assert.Contains("Members (recursive)", page("alice", "/debug/default.aspx?ToggleMembers=true"));
        // 5 is not taken as true, so the lists stay hidden.
        Assert.DoesNotContain("Members (recursive)", page("alice", "/debug/default.aspx?ToggleMembers=5"));

    }

    [Fact]
    public void ClearCacheShowsAChangedModuleFile() {

        withFileChanged("App_Data/modules.xml", o => o.Replace("SingleWindowsMultipleUIMode", "SingleFormsSingleUIMode"), () => {
            // The file already holds the other mode, but the cached value still shows until the
            // clear-cache postback.
            Assert.Contains("<b>SingleWindowsMultipleUIMode", page("alice", "/debug/default.aspx"));
            Assert.Contains("Cache successfully cleared.", page("alice", "/debug/default.aspx", "clClearCache"));
            Assert.Contains("<b>SingleFormsSingleUIMode", page("alice", "/debug/default.aspx"));
        });
        // Clearing again after the restore drops the value cached from the changed file, so later
        // tests see the original mode.
        page("alice", "/debug/default.aspx", "clClearCache");

    }

    [Fact]
    public void ToggleModeFlipsAndSavesTheMode() {

        // The unchanged copy only ensures that the saved toggle is undone afterwards.
        withFileChanged("App_Data/modules.xml", o => o, () => {
            Assert.Contains("Authentication Mode : <b>SingleFormsSingleUIMode", page("alice", "/debug/default.aspx", "clToggleMode"));
            // The saved file must contain the settings in JSON form, where SingleFormsSingleUIMode
            // is 0.
            Assert.Contains("{\"AuthenticationContextType\":0}", File.ReadAllText(Path.Combine(_site.Root, "src/App_Data/modules.xml")));
            Assert.Contains("Authentication Mode : <b>SingleFormsSingleUIMode", page("alice", "/debug/default.aspx"));
            // A second toggle returns the mode to where it started.
            Assert.Contains("Authentication Mode : <b>SingleWindowsMultipleUIMode", page("alice", "/debug/default.aspx", "clToggleMode"));
        });

    }

    [Fact]
    public void SecurityPageListsIdentityAndDirectoryUser() {

        string _html = page("carol", "/debug/security.aspx");

        Assert.Contains("Has Context Identity? : Yes", _html);
        Assert.Contains("Identity Authentication Type : Negotiate", _html);
        Assert.Contains("User Principal - I : carol | CORP | dc1.corp.example\n++GROUPS: all\n --&gt; n: Editors | cn: CORP | cs: dc1.corp.example\n --&gt; n: Staff", _html);
        // Zed signs in but is not in the directory, so no principal is shown.
        Assert.Contains("User Principal - I : *Not Available", page("zed", "/debug/security.aspx"));
        // An empty user name is not authenticated and is redirected home.
        Assert.Equal("/home/default.html", location("", "/debug/security.aspx?IsShowGroups=1"));

    }

    [Fact]
    public void GroupListingTogglesAndListsMappedSecurityGroups() {

        // The toggle postback answers with a redirect that flips IsShowGroups between 1 and 0.
        Assert.Equal("/debug/security.aspx?IsShowGroups=1", location("carol", "/debug/security.aspx", "clToggleGroupListing"));
        Assert.Equal("/debug/security.aspx?IsShowGroups=0", location("carol", "/debug/security.aspx?IsShowGroups=1", "clToggleGroupListing"));

        string _html = page("carol", "/debug/security.aspx?IsShowGroups=1");
        Assert.Contains("CN=Site Admins,DC=corp,DC=example | Site Admins\n..++MEMBERS: \n....alice | CN=alice,DC=corp,DC=example\n....Helpdesk | CN=Helpdesk,DC=corp,DC=example", _html);
        Assert.Contains("CN=Editors,DC=corp,DC=example | Editors", _html);
        // Staff is one of carol's groups but must not appear in the listing.
        Assert.DoesNotContain("CN=Staff", _html);

    }

    private string page(string user, string path, string eventTarget = null) {

        HttpResponseMessage _response = _site.Send(user, path, eventTarget);
        // Any status other than 200 fails the test.
        Assert.Equal(HttpStatusCode.OK, _response.StatusCode);
        return _response.Content.ReadAsStringAsync().Result;

    }

    private string location(string user, string path, string eventTarget = null) {

        HttpResponseMessage _response = _site.Send(user, path, eventTarget);
        // The client does not follow redirects, so a 302 arrives here and its Location is the
        // page's own target.
        Assert.Equal(HttpStatusCode.Found, _response.StatusCode);
        return _response.Headers.Location.OriginalString;

    }

    // runs the action with a file of the site changed, then puts the file back as it was
    private void withFileChanged(string file, Func<string, string> change, Action action) {

        string _path = Path.Combine(_site.Root, "src", file);
        string _text = File.ReadAllText(_path);

        try {
            File.WriteAllText(_path, change(_text));
            // The pause gives the site time to notice the edit; a web.config change restarts the
            // application.
            Thread.Sleep(1000);
            action();
        } finally {
            // Restoring in finally puts the file back even when an assertion throws.
            File.WriteAllText(_path, _text);
            Thread.Sleep(1000);
        }

    }

}
