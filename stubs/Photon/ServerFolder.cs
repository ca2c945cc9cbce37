// Stand-in for the game servers' shared storage (PlayFab's and Photon's): with the server setting (EVOLUTION_SERVER_DIR,
// the host's --server DIR) each store is a JSON file in that folder, read under a file lock before a call and written
// after it, so two host processes on this machine see one server; without it the state stays in the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

internal static class ServerFolder
{
    private static readonly Dictionary<string, int> s_held = new Dictionary<string, int>();
    private static readonly Dictionary<string, DateTime> s_read = new Dictionary<string, DateTime>();

    public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        ObjectCreationHandling = ObjectCreationHandling.Reuse, DateParseHandling = DateParseHandling.None
    };

    public static string Folder
    {
        get
        {
            string folder = Environment.GetEnvironmentVariable("EVOLUTION_SERVER_DIR");
            return string.IsNullOrEmpty(folder) ? null : folder;
        }
    }

    public static bool Shared => Folder != null;

    /// <summary>Runs work on the store's state: with the server setting, load (when the file changed since this process
    /// last read it) and save (when work says the state changed) are done around it under the store's file lock.</summary>
    public static void Use(string store, Action<string> load, Func<string> save, Func<bool> work)
    {
        string folder = Folder;
        if (folder == null || s_held.ContainsKey(store))
        {
            work();
            return;
        }
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, store + ".json");
        using (FileStream lockFile = Lock(Path.Combine(folder, store + ".lock")))
        {
            s_held[store] = 1;
            try
            {
                DateTime stamp = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
                if (stamp != DateTime.MinValue && (!s_read.TryGetValue(store, out DateTime last) || last != stamp)) load(File.ReadAllText(file));
                s_read[store] = stamp;
                if (work())
                {
                    File.WriteAllText(file, save());
                    s_read[store] = File.GetLastWriteTimeUtc(file);
                }
            }
            finally
            {
                s_held.Remove(store);
            }
        }
    }

    private static FileStream Lock(string path)
    {
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (attempt < 2000)
            {
                Thread.Sleep(2);
            }
        }
    }
}
