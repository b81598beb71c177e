/*
 * Runs the downloader's entry point in-process against a throwaway HTTP server and reports which
 * paths it fetched. RunProgram adds a hosts-file line, serves either fixed bytes or a 404 on port
 * 80 and invokes the private static Main by reflection. Its finally block restores the saved hosts
 * text and closes the listener.
 */
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace LanneNor.Downloader.Tests
{
    /// <summary>
    /// Runs the program against a local HTTP server on port 80. downloads.example is pointed at
    /// 127.0.0.1 by a line added to /etc/hosts for the test (needs root); the file is restored after.
    /// </summary>
    public class DownloaderTests
    {
        private const string Hosts = "/etc/hosts";
        private const string Folder = @"c:\temp2\";

        [Fact]
        public void BothItemsAreDownloadedAndAMissingFileEndsTheProgram()
        {
            // Seed 1 gives the same 200000 bytes on every run; each saved .part file must match
            // them exactly.
            var content = new byte[200000];
            new System.Random(1).NextBytes(content);

            // One request per item, and both items fetch the same path.
            Assert.Equal(new[] { "/ysd.exe", "/ysd.exe" }, RunProgram(content));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(Folder, "Test1.part")));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(Folder, "Test2.part")));
            Directory.Delete(Folder, true);

            // 404: the manager stops after the first item (NotFound) and the program ends.
            Assert.Equal(new[] { "/ysd.exe" }, RunProgram(null));
            Assert.False(File.Exists(Path.Combine(Folder, "Test1.part")));
            Directory.Delete(Folder, true);
        }

        private static string[] RunProgram(byte[] file)
        {
            var hosts = File.ReadAllText(Hosts);
            var requests = new System.Collections.Generic.List<string>();
            var listener = new HttpListener();
            // The wildcard prefix accepts requests on port 80 for any host name, including the one
            // mapped to loopback.
            listener.Prefixes.Add("http://*:80/");
            try
            {
                File.AppendAllText(Hosts, "\n127.0.0.1 downloads.example\n");
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        requests.Add(context.Request.Url.AbsolutePath);
                        // A null file turns every answer into a 404 with an empty body.
                        if (file == null)
                            context.Response.StatusCode = 404;
                        else
                            context.Response.OutputStream.Write(file, 0, file.Length);
                        context.Response.Close();
                    }
                });

                var program = Assembly.Load("LanneNor.Downloader").GetType("LanneNor.Downloader.Program");
                // Main is non-public, so the lookup needs NonPublic; it is given an empty argument
                // array.
                var run = Task.Run(() => program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] }));
                // Waits up to 60 seconds, so a program that hangs fails the test instead of
                // blocking it.
                Assert.True(run.Wait(60000), "the program did not end");
                return requests.ToArray();
            }
            finally
            {
                File.WriteAllText(Hosts, hosts);
                listener.Close();
            }
        }
    }
}
