/*
 * Carries out the update steps for both the window and the silent path. It waits for the running
 * application to end, downloads a package with progress reports, identifies the package and
 * applies it, copies files over the install folder and starts the application again.
 * ExtractAndApplyUpdateAsync reads the package's first bytes to choose its handling. MSI and EXE
 * payloads run as installers, while ZIP payloads are extracted to a temporary staging folder
 * before CopyDirectoryRecursive copies them. File copying skips individual failures, whereas
 * unsupported formats and installer errors are thrown as exceptions with readable messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace TorvoNex.Update.Services;

/// <summary>
/// Snapshot reported after each chunk is written. TotalBytes is -1 and Percentage is 0 when the
/// server sends no Content-Length; SpeedMBps counts 1,048,576-byte units per second.
/// </summary>
public record DownloadProgress(long BytesReceived, long TotalBytes, double Percentage, double SpeedMBps);

public class UpdateManager
{
    /// <summary>
    /// Static, so every UpdateManager instance shares one client and its connections rather than
    /// creating one per download.
    /// </summary>
    private static readonly HttpClient HttpClient;

    static UpdateManager()
    {
        var handler = new HttpClientHandler();
        HttpClient = new HttpClient(handler);
        HttpClient.DefaultRequestHeaders.UserAgent.ParseAdd("TorvoNex-Updater/1.0");
        // The timeout applies to each request sent through this shared client.
        HttpClient.Timeout = TimeSpan.FromMinutes(10);
    }

    /// <summary>
    /// Wait for the main TorvoNex.exe process to exit gracefully.
    /// </summary>
    public async Task WaitForProcessExitAsync(
        int pid,
        int timeoutSeconds = 15,
        IProgress<string>? status = null,
        CancellationToken ct = default)
    {
        // Ids of zero or less, as produced by a missing or unparsable --pid, skip the wait.
        if (pid <= 0) return;

        // Any exception from the lookup, the polling, the token or the kill lands in the outer
        // catch, so this method always returns normally and the caller moves on to applying files.
        try
        {
            Process proc;
            try
            {
                // GetProcessById throws ArgumentException when no process has this id, which here
                // means the application has already ended.
                proc = Process.GetProcessById(pid);
            }
            catch (ArgumentException)
            {
                return; // Process already exited
            }
            using var procHandle = proc;

            if (proc == null || proc.HasExited) return;

            status?.Report("Waiting for TorvoNex to close...");

            var sw = Stopwatch.StartNew();
            // Polls every 300 ms, about 50 checks for the default 15 seconds; Refresh discards
            // cached process information so HasExited is read again.
            while (!proc.HasExited && sw.Elapsed.TotalSeconds < timeoutSeconds)
            {
                ct.ThrowIfCancellationRequested();
                await Task.Delay(300, ct);
                proc.Refresh();
            }

            if (!proc.HasExited)
            {
                status?.Report("Closing TorvoNex...");
                try
                {
                    // Killing the whole tree also ends any child processes the application
                    // started.
                    proc.Kill(entireProcessTree: true);
                    await proc.WaitForExitAsync(ct);
                }
                catch
                {
                    // Best effort
                }
            }
        }
        catch (Exception)
        {
            // Safeguard
        }
    }

    /// <summary>
    /// Download the update package ZIP file to a temporary location with real-time download tracking/progress.
    /// </summary>
    public async Task DownloadPackageAsync(
        string url,
        string destinationZip,
        IProgress<DownloadProgress>? progress = null,
        CancellationToken ct = default)
    {
        // Creates the destination folder when the path names one; a bare file name yields an empty
        // directory and skips this.
        var dir = Path.GetDirectoryName(destinationZip);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        // Ensure we don't resume/append to a partial broken file
        if (File.Exists(destinationZip))
        {
            // A failed delete is ignored; FileMode.Create below truncates the file anyway if it
            // can be opened.
            try { File.Delete(destinationZip); } catch { }
        }

        // ResponseHeadersRead returns once headers arrive, so the body streams to disk chunk by
        // chunk instead of being buffered in memory; EnsureSuccessStatusCode throws for any
        // non-success status.
        using var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();

        long totalBytes = response.Content.Headers.ContentLength ?? -1L;

        using var contentStream = await response.Content.ReadAsStreamAsync(ct);
        using var fileStream = new FileStream(destinationZip, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true);

        var buffer = new byte[81920];
        long bytesReadTotal = 0;
        var lastBytes = 0L;
        var currentSpeed = 0.0;
        var speedTimer = Stopwatch.StartNew();

        int bytesRead;
        // Each pass writes one chunk of up to 81,920 bytes and then reports, so progress reports
        // come once per chunk.
        while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
        {
            await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
            bytesReadTotal += bytesRead;

            // Speed is recomputed only after at least 500 ms, over the bytes received since the
            // previous recompute, and held between recomputes; it reads 0 until the first window
            // closes. Example: 6,291,456 bytes in 0.6 s gives 6 / 0.6 = 10.00 MB/s.
            if (speedTimer.ElapsedMilliseconds >= 500)
            {
                var elapsedSec = speedTimer.Elapsed.TotalSeconds;
                var diffBytes = bytesReadTotal - lastBytes;
                currentSpeed = (diffBytes / 1024.0 / 1024.0) / elapsedSec;
                lastBytes = bytesReadTotal;
                speedTimer.Restart();
            }

            // Example: 30,000,000 of 120,000,000 bytes gives 25.0; with TotalBytes at -1 it stays
            // 0.
            var percent = totalBytes > 0 ? (double)bytesReadTotal / totalBytes * 100.0 : 0.0;
            progress?.Report(new DownloadProgress(bytesReadTotal, totalBytes, percent, currentSpeed));
        }

        await fileStream.FlushAsync(ct);
    }

    /// <summary>
    /// Extract the downloaded update ZIP / handle MSI and EXE installer payloads, and copy the update files to the target directory.
    /// </summary>
    public async Task ExtractAndApplyUpdateAsync(
        string packagePath,
        string targetDirectory,
        IProgress<string>? status = null,
        CancellationToken ct = default)
    {
        // Strips surrounding quotes, spaces and tabs and then trailing separators, so a quoted
        // C:\App\ becomes C:\App; a null or blank value falls back to the updater's folder.
        targetDirectory = (targetDirectory ?? "").Trim('"', '\'', ' ', '\t').TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (string.IsNullOrWhiteSpace(targetDirectory))
        {
            targetDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        if (!File.Exists(packagePath))
            throw new FileNotFoundException("Update package file not found at: " + packagePath);

        // Validate the downloaded package to provide clear, actionable errors
        var fileInfo = new FileInfo(packagePath);
        if (fileInfo.Length == 0)
        {
            throw new InvalidOperationException("The downloaded update package is empty (0 bytes). Please verify the server download URL.");
        }

        // Read first 16 bytes to identify package type
        var header = new byte[Math.Min(16, (int)fileInfo.Length)];
        using (var fs = new FileStream(packagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            int totalRead = 0;
            // ReadAsync may return fewer bytes than requested, so the loop repeats until the
            // header is full or the file ends.
            while (totalRead < header.Length)
            {
                int read = await fs.ReadAsync(header.AsMemory(totalRead, header.Length - totalRead), ct);
                if (read == 0) break;
                totalRead += read;
            }
        }

        // 1. Check for HTML / JSON text
        if (header.Length >= 2)
        {
            // Text is checked first, so an HTML page or JSON error body from the server is
            // reported with up to 250 characters of its content instead of a generic format error.
            bool isHtml = (header[0] == '<' && (header[1] == '!' || header[1] == 'h' || header[1] == 'H' || header[1] == '?'));
            bool isJson = (header[0] == '{' || header[0] == '[');
            if (isHtml || isJson)
            {
                string preview = "";
                try { preview = await File.ReadAllTextAsync(packagePath, ct); if (preview.Length > 250) preview = preview.Substring(0, 250) + "..."; } catch { }
                throw new InvalidOperationException("The update server returned a web page or error response instead of a binary package:\n" + preview);
            }
        }

        // 2. Check for RAR (Rar!)
        if (header.Length >= 4 && header[0] == 0x52 && header[1] == 0x61 && header[2] == 0x72 && header[3] == 0x21)
        {
            // Unsupported archive kinds throw here, before any file in the target folder is
            // touched.
            throw new InvalidOperationException("The downloaded package is a RAR archive (.rar). TorvoNex Updater requires a standard ZIP archive (.zip) generated by publish.ps1. Please upload a .zip file in the Admin Releases dashboard.");
        }

        // 3. Check for 7z (7z¼¯·)
        if (header.Length >= 4 && header[0] == 0x37 && header[1] == 0x7A && header[2] == 0xBC && header[3] == 0xAF)
        {
            throw new InvalidOperationException("The downloaded package is a 7-Zip archive (.7z). TorvoNex Updater requires a standard ZIP archive (.zip) generated by publish.ps1. Please upload a .zip file in the Admin Releases dashboard.");
        }

        // 4. Check for GZIP (\x1F\x8B)
        if (header.Length >= 2 && header[0] == 0x1F && header[1] == 0x8B)
        {
            throw new InvalidOperationException("The downloaded package is a GZIP archive (.tar.gz). TorvoNex Updater requires a standard ZIP archive (.zip) generated by publish.ps1.");
        }

        // 5. Check for MSI (Microsoft Installer Compound File D0 CF 11 E0)
        if (header.Length >= 4 && header[0] == 0xD0 && header[1] == 0xCF && header[2] == 0x11 && header[3] == 0xE0)
        {
            // MSI and EXE packages run as installers and the method returns without copying, so
            // targetDirectory plays no part in these branches.
            status?.Report("Executing Windows Installer package (MSI)...");
            await Task.Run(() =>
            {
                // /passive shows progress without prompts, and /norestart keeps the installer from
                // rebooting the machine.
                var psi = new ProcessStartInfo
                {
                    FileName = "msiexec.exe",
                    Arguments = "/i \"" + packagePath + "\" /passive /norestart",
                    UseShellExecute = true,
                };
                using var proc = Process.Start(psi);
                // Blocks this pool thread until the installer ends; if Process.Start returns null,
                // the exit-code check is skipped.
                proc?.WaitForExit();
                // 3010: installed, a restart finishes it (/norestart)
                if (proc != null && proc.ExitCode != 0 && proc.ExitCode != 3010)
                    throw new InvalidOperationException("Windows Installer exited with code " + proc.ExitCode + ".");
            }, ct);
            return;
        }

        // 6. Check for EXE (MZ)
        if (header.Length >= 2 && header[0] == 0x4D && header[1] == 0x5A)
        {
            status?.Report("Executing application installer (.exe)...");
            await Task.Run(() =>
            {
                // Shell execute chooses by extension, and the package was saved under a .zip name
                var installerPath = Path.ChangeExtension(packagePath, ".exe");
                // Example: X_abc.zip is copied to X_abc.exe in the same folder, overwriting any
                // earlier copy of that name.
                File.Copy(packagePath, installerPath, true);
                try
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName = installerPath,
                        Arguments = "/silent /norestart",
                        UseShellExecute = true,
                    };
                    using var proc = Process.Start(psi);
                    proc?.WaitForExit();
                    // Any nonzero exit code fails here, with no exception for a pending restart as
                    // the MSI branch has.
                    if (proc != null && proc.ExitCode != 0)
                        throw new InvalidOperationException("The installer exited with code " + proc.ExitCode + ".");
                }
                finally
                {
                    // Removes the renamed copy whether the installer succeeded or threw; the
                    // downloaded file itself is left to the caller.
                    try { File.Delete(installerPath); } catch { }
                }
            }, ct);
            return;
        }

        // 7. Verify standard ZIP (PK\x03\x04)
        bool isZip = header.Length >= 4 && header[0] == 0x50 && header[1] == 0x4B && (header[2] == 0x03 || header[2] == 0x05 || header[2] == 0x07);
        // A package that matched none of the signatures above ends here.
        if (!isZip)
        {
            throw new InvalidOperationException(
                $"The downloaded package is not a valid ZIP archive (size: {fileInfo.Length} bytes). " +
                "Please verify that the release package uploaded to the server is a standard .zip archive produced by publish.ps1.");
        }

        status?.Report("Extracting update package...");
        // A fresh GUID-named folder for each call keeps extraction apart from leftovers of any
        // earlier run.
        var stagingDir = Path.Combine(Path.GetTempPath(), "TorvoNexUpdate_Staging_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(stagingDir);

        try
        {
            await Task.Run(() =>
            {
                ZipFile.ExtractToDirectory(packagePath, stagingDir);
            }, ct);

            // If the extracted ZIP has a single top-level folder (like "TorvoNex_v1.3..."), use that folder instead
            var effectiveSourceDir = stagingDir;
            var subDirs = Directory.GetDirectories(stagingDir);
            var rootFiles = Directory.GetFiles(stagingDir);

            // Example: an archive whose only root entry is the folder App_v2 copies from
            // staging\App_v2, so the target gets its contents rather than a nested App_v2; any
            // root file or second folder keeps the staging root.
            if (subDirs.Length == 1 && rootFiles.Length == 0)
            {
                effectiveSourceDir = subDirs[0];
            }

            status?.Report("Applying update files...");
            await Task.Run(() =>
            {
                CopyDirectoryRecursive(effectiveSourceDir, targetDirectory, status);
            }, ct);

            status?.Report("Update applied successfully!");
        }
        finally
        {
            // Cleanup staging folder
            try
            {
                // Runs even when extraction or copying throws; a failed delete leaves the temp
                // folder behind without replacing the original exception.
                if (Directory.Exists(stagingDir))
                    Directory.Delete(stagingDir, true);
            }
            catch { }
        }
    }

    /// <summary>
    /// Recursively copy files and directories from source to target tolerant of locked files.
    /// </summary>
    public void CopyDirectoryRecursive(string sourceDir, string targetDir, IProgress<string>? status = null)
    {
        // Folder creation errors are ignored, and if the folder is still missing each file copy
        // below fails and is skipped. Listing sourceDir is not guarded, so a missing source throws
        // to the caller at the top level, while at deeper levels the parent's loop catches it.
        try
        {
            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);
        }
        catch (Exception) { }

        // Copy all files
        foreach (var file in Directory.GetFiles(sourceDir))
        {
            var fileName = Path.GetFileName(file);
            var destPath = Path.Combine(targetDir, fileName);

            // Skips a file whose source and destination resolve to the same full path, as when the
            // source folder is the target itself; case is ignored when comparing.
            if (string.Equals(Path.GetFullPath(file), Path.GetFullPath(destPath), StringComparison.OrdinalIgnoreCase))
                continue;

            try
            {
                // Ensure target is not read-only
                if (File.Exists(destPath))
                {
                    // Clears only the read-only bit so File.Copy can overwrite the file; other
                    // attributes are kept.
                    var attrs = File.GetAttributes(destPath);
                    if ((attrs & FileAttributes.ReadOnly) != 0)
                        File.SetAttributes(destPath, attrs & ~FileAttributes.ReadOnly);
                }
                // Existing files are replaced; files present only in the target are left in place.
                File.Copy(file, destPath, true);
            }
            catch (Exception)
            {
                // If locked (even after graceful close wait), skip and proceed
            }
        }

        // Copy all subdirectories recursively
        foreach (var dir in Directory.GetDirectories(sourceDir))
        {
            try
            {
                var dirName = Path.GetFileName(dir);
                var destSubDir = Path.Combine(targetDir, dirName);
                // A failure in one subfolder is swallowed, so the remaining subfolders are still
                // copied.
                CopyDirectoryRecursive(dir, destSubDir, status);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Launch TorvoNex main application with zero parent window.
    /// </summary>
    public void RestartApplication(string launchExeName, string targetDirectory)
    {
        // Same normalisation as in ExtractAndApplyUpdateAsync: surrounding quotes and whitespace,
        // then trailing separators, with the updater's folder as fallback.
        targetDirectory = (targetDirectory ?? "").Trim('"', '\'', ' ', '\t').TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (string.IsNullOrWhiteSpace(targetDirectory))
        {
            targetDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        launchExeName = (launchExeName ?? "").Trim('"', '\'', ' ', '\t');
        if (string.IsNullOrWhiteSpace(launchExeName))
        {
            launchExeName = "TorvoNex.exe";
        }

        var exePath = Path.Combine(targetDirectory, launchExeName);
        if (!File.Exists(exePath))
        {
            // If the requested name is not found in the folder, the default executable name is
            // tried instead.
            exePath = Path.Combine(targetDirectory, "TorvoNex.exe");
        }

        // When neither file exists nothing is started and no error is raised.
        if (File.Exists(exePath))
        {
            var psi = new ProcessStartInfo
            {
                FileName = exePath,
                WorkingDirectory = targetDirectory,
                UseShellExecute = true,
            };
            // WorkingDirectory makes relative paths in the launched application resolve against
            // the install folder; the returned Process is not kept.
            Process.Start(psi);
        }
    }
}
