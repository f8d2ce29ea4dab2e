/*
 * Runs the launcher against a local HttpListener in a fresh temporary game folder that is also the
 * current directory. Each test's Play builds a zip and stores it in the zip field, and Serve hands
 * that field out for /update.zip. Every other path gets a version JSON whose url names update.zip
 * or missing.zip. The tests then check the files, version.txt, the launcher's text and the
 * captured console output.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.UI;
using Xunit;

// One class: the player's state is static, so these must not run in parallel.
public class LauncherTests : IDisposable
{
    /// <summary>
    /// The folder name is random and xUnit builds a new instance for each test, so every test
    /// starts in an empty folder.
    /// </summary>
    readonly string game = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "game");
    readonly HttpListener server = new HttpListener();
    readonly string url;
    byte[] zip;
    updatefile launcher = new updatefile { uptext = new Text(), slider = new Slider() };

    public LauncherTests()
    {
        Directory.CreateDirectory(game);
        Directory.SetCurrentDirectory(game);
        // Port 0 has the system pick a free port. The probe is stopped so the HttpListener can
        // bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        server.Prefixes.Add(url);
        server.Start();
        Task.Run(Serve);
    }

    void Serve()
    {
        while (server.IsListening)
        {
            HttpListenerContext context = server.GetContext();
            string path = context.Request.Url.AbsolutePath;
            // For example, /update.txt gets a JSON url ending in update.zip. Any other path, such
            // as /lost.txt, gets one ending in missing.zip.
            byte[] body = path == "/update.zip" ? zip : Encoding.UTF8.GetBytes("{\"version\":\"2.0\",\"url\":\"" + url + (path == "/update.txt" ? "update" : "missing") + ".zip\"}");
            // Paths under /missing get a 404 and still carry the JSON body.
            if (path.StartsWith("/missing"))
                context.Response.StatusCode = 404;
            context.Response.Close(body, false);
        }
    }

    /// <summary>
    /// Closing the listener makes the blocked GetContext in Serve fail, which ends its loop.
    /// </summary>
    public void Dispose() => server.Close();

    // Serves a zip of the given entries, plays the launcher against the server and returns what it printed.
    string Play(string file, params string[] entries)
    {
        MemoryStream buffer = new MemoryStream();
        // leaveOpen keeps buffer usable once disposing the archive has written the zip's
        // directory. Names ending in "/" become folder entries, and each file holds its own name
        // as text.
        using (ZipArchive archive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            foreach (string entry in entries)
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entry).Open()))
                    writer.Write(entry);
        zip = buffer.ToArray();
        StringWriter output = new StringWriter();
        // The stubs print OpenURL and the UI values to the console, so capturing it shows what the
        // launcher did.
        Console.SetOut(output);
        launcher.UpdateUrl = url + file;
        launcher.Play();
        return output.ToString();
    }

    /// <summary>
    /// Null when no version file exists, which is the first case below.
    /// </summary>
    string Version => File.Exists("version.txt") ? File.ReadAllText("version.txt") : null;

    [Theory]
    [InlineData(null)]
    [InlineData("1.5")]
    public void UpdatesWhenNoOrAnOlderVersion(string local)
    {
        if (local != null)
            File.WriteAllText("version.txt", local);
        string output = Play("update.txt", "classweiqi.exe", "sub/", "sub/a.txt", "new/b.txt");
        Assert.Equal("2.0", Version);
        Assert.Equal("sub/a.txt", File.ReadAllText("sub/a.txt"));
        Assert.False(File.Exists("update.rar"));
        Assert.StartsWith("正在更新", launcher.uptext.text);
        Assert.Contains("OpenURL " + game + "/Data/../classweiqi.exe", output);
    }

    [Fact]
    public void OpensTheGameWhenUpToDate()
    {
        File.WriteAllText("version.txt", "2.0");
        // fr-FR writes decimals with a comma, so "2.0" from version.txt and from the JSON must
        // still match under it.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        string output = Play("update.txt", "classweiqi.exe");
        Assert.Equal("版本已经是最新！", launcher.uptext.text);
        Assert.Equal(1, launcher.slider.value);
        // The exe was never written to the folder, so no zip was unpacked.
        Assert.False(File.Exists("classweiqi.exe"));
        Assert.Contains("classweiqi.exe", output);
    }

    [Theory]
    [InlineData("missing.txt")]
    [InlineData("lost.txt")]
    public void ReportsAFailedRequest(string file)
    {
        // missing.txt gets a 404 at once. lost.txt gets a JSON that points at missing.zip, which
        // then returns 404. Both must end in the same failure message.
        string output = Play(file);
        Assert.False(File.Exists("update.rar"));
        Assert.Equal("更新失败，请检查网络！", launcher.uptext.text);
        Assert.DoesNotContain("OpenURL", output);
    }

    [Fact]
    public void RefusesAnEntryOutsideTheGameFolder()
    {
        File.WriteAllText("version.txt", "1.0");
        // "../x" would land beside the game folder, and the version must stay at 1.0.
        string output = Play("update.txt", "../x");
        Assert.False(File.Exists("../x"));
        Assert.Equal("1.0", Version);
        Assert.DoesNotContain("OpenURL", output);
    }
}
