// Stand-in for the update server that AutoUpdate asks for its file list (verify/DoLoadUpdate.php) and downloads from.
// Usage: dotnet run --project stubs/UpdateServer -- <folder> [prefix]   (prefix defaults to http://*:80/)
using System.Net;
using System.Text.Json;

string folder = Path.GetFullPath(args[0]);
var listener = new HttpListener();
listener.Prefixes.Add(args.Length > 1 ? args[1] : "http://*:80/");
listener.Start();
Console.WriteLine("Serving " + folder);
while (true)
{
    HttpListenerContext context = listener.GetContext();
    string path = context.Request.Url.AbsolutePath;
    byte[] body = null;
    if (path == "/verify/DoLoadUpdate.php")
    {
        var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/'));
        body = JsonSerializer.SerializeToUtf8Bytes(new { res = new { host = "http://" + context.Request.UserHostName + "/files/", files } });
    }
    else if (path.StartsWith("/files/"))
    {
        string file = Path.Combine(folder, Uri.UnescapeDataString(path.Substring("/files/".Length)));
        if (File.Exists(file))
        {
            body = File.ReadAllBytes(file);
        }
    }
    context.Response.StatusCode = body == null ? 404 : 200;
    if (body != null)
    {
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
    }
    context.Response.Close();
}
