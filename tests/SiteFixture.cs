using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// starts the site with the start script on a free port, and ends it by its process id
public class SiteFixture : IDisposable {

    public readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public readonly string Url;
    private readonly HttpClient _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
    private readonly Process _site;

    public SiteFixture() {

        TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start();
        int _port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _listener.Stop();

        Url = string.Format("http://127.0.0.1:{0}", _port);
        _site = Process.Start(new ProcessStartInfo("bash", string.Format("start.sh {0}", _port)) { WorkingDirectory = Root, UseShellExecute = false });

        for (DateTime _end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000)) {
            try {
                if (Send("alice", "/home/default.html").StatusCode == HttpStatusCode.OK) {
                    return;
                }
            } catch (Exception) when (DateTime.Now < _end && !_site.HasExited) { }
        }

    }

    // a request of CORP\user through the Windows sign-in (an empty user is not signed in), a form post of __EVENTTARGET when one is given
    public HttpResponseMessage Send(string user, string path, string eventTarget = null) {

        HttpRequestMessage _request = new HttpRequestMessage(eventTarget == null ? HttpMethod.Get : HttpMethod.Post, Url + path);
        _request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format(user == "" ? ":" : "CORP\\{0}:", user))));
        if (eventTarget != null) {
            _request.Content = new StringContent("__EVENTTARGET=" + eventTarget, Encoding.UTF8, "application/x-www-form-urlencoded");
        }
        return _client.SendAsync(_request).Result;

    }

    public void Dispose() {

        Process.Start("kill", _site.Id.ToString()).WaitForExit();
        _site.WaitForExit();

    }

}
