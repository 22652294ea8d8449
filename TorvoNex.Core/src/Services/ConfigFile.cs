using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace TorvoNex.Core.Services;

/// <summary>
/// Per-file guarded IO for per-account config JSON. Those files are rewritten in place by the
/// config page (while the bot may be polling state or saving its own sections), and only one
/// side's section changes in any given save — writing a full JSON document from a stale snapshot
/// would clobber the other side's edit. Serializing each file's writers closes that race, and
/// write-to-temp-then-replace keeps a crash mid-write from truncating the file.
/// </summary>
public static class ConfigFile
{
    private static readonly UTF8Encoding NoBomUtf8 = new(false);
    /// <summary>
    /// Keys are full paths compared case-insensitively, so relative or differently cased spellings
    /// of one file share a lock. The lock covers only this process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> Locks =
        new(StringComparer.OrdinalIgnoreCase);

    public static string ReadAllText(string path, Encoding? encoding = null)
    {
        lock (Gate(path))
            return Retrying(() =>
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                using var reader = new StreamReader(stream, encoding ?? NoBomUtf8, detectEncodingFromByteOrderMarks: true);
                return reader.ReadToEnd();
            });
    }

    public static void WriteAllText(string path, string contents, Encoding? encoding = null)
    {
        lock (Gate(path))
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            // The temp file sits beside the target, so the move stays within one directory. A
            // fresh name per write keeps concurrent writers from sharing a temp file.
            var tempPath = path + "." + Guid.NewGuid().ToString("N");
            try
            {
                Retrying(() =>
                {
                    using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var writer = new StreamWriter(stream, encoding ?? NoBomUtf8))
                        writer.Write(contents);
                    // The move sits inside the retry, so a failed replace rewrites the same temp
                    // path (FileMode.Create truncates it) and tries again.
                    File.Move(tempPath, path, overwrite: true);
                    return true;
                });
            }
            finally
            {
                // A failure to clean up is swallowed so it cannot hide the write's own exception.
                try
                {
                    if (File.Exists(tempPath))
                        File.Delete(tempPath);
                }
                catch { }
            }
        }
    }

    private static object Gate(string path)
        => Locks.GetOrAdd(Path.GetFullPath(path), _ => new object());

    /// <summary>
    /// Backoff for the short sharing-violation window right after a foreign rename/replace
    /// (antivirus scan or another app holding the file) — ~40 ms, 80 ms, 120 ms, 160 ms before
    /// each of four retries, five attempts in all.
    /// </summary>
    private static T Retrying<T>(Func<T> action)
    {
        const int attempts = 5;
        // On the fifth failure the filter is false and the exception propagates.
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                return action();
            }
            catch (Exception ex) when (attempt < attempts && IsTransientIo(ex))
            {
                Thread.Sleep(40 * attempt);
            }
        }
    }

    private static bool IsTransientIo(Exception ex)
        => ex is UnauthorizedAccessException
            || (ex is IOException io
                && (io.HResult & 0xFFFF) is 32 or 33);
}
