/*
 * Validates and stages user-selected notification sounds. Check opens a file with AudioToolbox and
 * classifies it by duration, container and sample format, and Convert reuses it to validate its
 * own output. Both copy methods first produce a uniquely named file in the system temp folder,
 * either a plain copy or an afconvert conversion. They then move that file into the sound folder
 * and delete any leftover temp file in a finally block. GetFileNameInSoundFolder predicts the
 * stored name, and GetAlternativeFileNames supplies numbered fallbacks that skip names of bundled
 * sounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using AudioToolbox;
using Foundation;

namespace MailClient.UI.Notifications
{
    /// <summary>
    /// Inspects and prepares sound files selected by notification settings.
    /// </summary>
    internal static class NotificationSoundFile
    {
        /// <summary>
        /// Durations at or above this many seconds are reported as TooLong, both by Check and after
        /// a conversion.
        /// </summary>
        public const int MaxDurationSeconds = 30;

        private const string ConvertedFileExtension = ".caf";
        /// <summary>
        /// Fixed path of the external converter; Convert passes the source and output paths to it
        /// as quoted arguments.
        /// </summary>
        private const string AudioConverterPath = "/usr/bin/afconvert";
        /// <summary>
        /// A conversion still running after 30 s is killed and reported as Failed.
        /// </summary>
        private const int ConversionTimeoutMilliseconds = 30000;
        /// <summary>
        /// Highest suffix tried, so there are at most 101 candidates: the original name plus _1 to
        /// _100.
        /// </summary>
        private const int MaxAlternativeFileNames = 100;

        /// <summary>
        /// Determines whether a selected sound can be used as-is, must be prepared first,
        /// or cannot be played.
        /// </summary>
        public static Compatibility Check(string path, out double durationSeconds)
        {
            // The out value stays 0 when the file cannot be opened.
            durationSeconds = 0;
            using var url = NSUrl.FromFilename(path);
            using var audioFile = AudioFile.OpenRead(url, out var error);
            if (audioFile is null)
            {
                Console.Error.WriteLine($"Failed reading sound \"{path}\": {error}");
                return Compatibility.Unreadable;
            }

            durationSeconds = audioFile.EstimatedDuration;
            // EstimatedDuration is in seconds, and the test is >=, so a file of exactly 30.0 s
            // already counts as TooLong.
            if (durationSeconds >= MaxDurationSeconds)
                return Compatibility.TooLong;

            // Playable needs both an AIFF, AIFC, WAVE or CAF container and linear PCM, IMA4, µ-law
            // or A-law data. For example, MP3 data gives NeedsConversion, and so does a null
            // DataFormat, because the property pattern fails.
            var isSupportedContainer = audioFile.FileType is
                AudioFileType.AIFC or AudioFileType.AIFF or AudioFileType.WAVE or AudioFileType.CAF;
            var isPcm = audioFile.DataFormat is { Format: AudioFormatType.LinearPCM or AudioFormatType.AppleIMA4 or AudioFormatType.ULaw or AudioFormatType.ALaw };
            return isSupportedContainer && isPcm ? Compatibility.Playable : Compatibility.NeedsConversion;
        }

        /// <summary>
        /// Detects an iCloud Drive placeholder. Opening it could otherwise silently download it.
        /// </summary>
        public static bool IsAvailableLocally(string path)
        {
            using var url = NSUrl.FromFilename(path);

            // A volume that reports itself as not local makes the file unavailable.
            if (url.TryGetResource(NSUrl.VolumeIsLocalKey, out var isLocal) && isLocal is NSNumber isLocalNumber && !isLocalNumber.BoolValue)
                return false;

            // An iCloud item whose downloading status is NotDownloaded also counts as unavailable.
            // If any resource lookup fails, that test is skipped and the result stays true.
            if (url.TryGetResource(NSUrl.IsUbiquitousItemKey, out var isUbiquitous) && isUbiquitous is NSNumber isUbiquitousNumber && isUbiquitousNumber.BoolValue && url.TryGetResource(NSUrl.UbiquitousItemDownloadingStatusKey, out var status) && NSUrl.UbiquitousItemDownloadingStatusNotDownloaded.IsEqual(status))
                return false;

            return true;
        }

        /// <summary>
        /// Returns the FileName that notification settings will store after a selected sound file is prepared.
        /// </summary>
        public static string GetFileNameInSoundFolder(string sourcePath, bool convert)
        {
            var fileName = Path.GetFileName(sourcePath);
            // Conversion changes only the extension, so "alert.mp3" becomes "alert.caf"; without
            // conversion the name is kept unchanged.
            return !convert ? fileName : Path.ChangeExtension(fileName, ConvertedFileExtension);
        }

        /// <summary>
        /// Prepares a selected source and writes the final file through an atomic move.
        /// </summary>
        public static CopyResult CopyToSoundFolder(string sourcePath, string destinationPath, bool convert, bool overwrite, out double durationSeconds)
        {
            durationSeconds = 0;

            // This is checked before any work is done; with overwrite set, an existing destination
            // is replaced.
            if (!overwrite && File.Exists(destinationPath))
                return CopyResult.DestinationExists;

            // The temp file lives outside the destination folder, so a failed copy or conversion
            // never touches the destination.
            var result = CreateTemporarySoundFile(sourcePath, convert, out var tempPath, out durationSeconds);
            try
            {
                if (result != CopyResult.Copied)
                    return result;

                // File.Move without overwrite throws if the target exists, so the target is
                // deleted first; File.Delete does nothing when the file is absent.
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
                File.Delete(destinationPath);
                File.Move(tempPath, destinationPath);
                return CopyResult.Copied;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Console.Error.WriteLine($"Failed copying sound \"{sourcePath}\" to \"{destinationPath}\": {ex}");
                return CopyResult.Failed;
            }
            finally
            {
                // Runs on every path. After a successful Move the temp path no longer exists, so
                // this delete does nothing.
                TryDelete(tempPath);
            }
        }

        /// <summary>
        /// Yields the original filename followed by distinct numbered fallbacks.
        /// </summary>
        public static IEnumerable<string> GetAlternativeFileNames(string fileName)
        {
            var name = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);

            for (var counter = 0; counter <= MaxAlternativeFileNames; counter++)
            {
                // Counter 0 keeps the name as given. For example, "ding.caf" yields "ding.caf",
                // then "ding_1.caf" through "ding_100.caf", skipping any that match a bundled
                // sound.
                var candidate = counter == 0 ? fileName : $"{name}_{counter}{extension}";
                if (!IsBuiltInSoundName(candidate))
                    yield return candidate;
            }
        }

        /// <summary>
        /// Indicates whether fileName already exists in the bundle's built-in notification sounds.
        /// </summary>
        public static bool IsBuiltInSoundName(string fileName)
        {
            // Only checks whether a file with this name exists in Program.ResourcePath.
            return File.Exists(Path.Combine(Program.ResourcePath, fileName));
        }

        /// <summary>
        /// Copies or converts the source into soundFolder, keeping an existing file if its content matches.
        /// </summary>
        public static string CopyToSoundFolderKeepingExistingFiles(string sourcePath, string soundFolder)
        {
            // This path never converts, so the duration output is discarded.
            var result = CreateTemporarySoundFile(sourcePath, false, out var tempPath, out _);
            try
            {
                if (result != CopyResult.Copied)
                    return null;

                Directory.CreateDirectory(soundFolder);

                // The file is moved into the first free name. An existing file with identical
                // bytes is reused rather than duplicated, and a differing file moves the search on
                // to the next candidate.
                foreach (var fileName in GetAlternativeFileNames(Path.GetFileName(sourcePath)))
                {
                    var destination = Path.Combine(soundFolder, fileName);
                    if (!File.Exists(destination))
                    {
                        File.Move(tempPath, destination);
                        return destination;
                    }

                    if (HaveSameContent(tempPath, destination))
                        return destination;
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Console.Error.WriteLine($"Failed copying sound \"{sourcePath}\" to \"{soundFolder}\": {ex}");
                return null;
            }
            finally
            {
                TryDelete(tempPath);
            }

            // Reached when every candidate name is taken by a file with different content.
            return null;
        }

        private static CopyResult CreateTemporarySoundFile(string sourcePath, bool convert, out string tempPath, out double durationSeconds)
        {
            durationSeconds = 0;
            // The GUID name keeps concurrent calls from colliding. The extension matches the final
            // file, which is ".caf" when converting.
            tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(GetFileNameInSoundFolder(sourcePath, convert)));
            if (convert)
                return Convert(sourcePath, tempPath, out durationSeconds);

            try
            {
                File.Copy(sourcePath, tempPath);
                return CopyResult.Copied;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Console.Error.WriteLine($"Failed copying sound \"{sourcePath}\": {ex}");
                return CopyResult.Failed;
            }
        }

        private static CopyResult Convert(string sourcePath, string outputPath, out double durationSeconds)
        {
            durationSeconds = 0;
            try
            {
                // Asks afconvert for a CAF file with little-endian 16-bit integer samples.
                using var process = Process.Start(new ProcessStartInfo(AudioConverterPath)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    Arguments = $"-f caff -d LEI16 \"{sourcePath}\" \"{outputPath}\""
                });
                if (process is null)
                    return CopyResult.Failed;

                // Stderr is drained asynchronously before the wait, so a full pipe cannot stall
                // the converter while WaitForExit runs.
                var errorTask = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(ConversionTimeoutMilliseconds))
                {
                    process.Kill();
                    return CopyResult.Failed;
                }

                // A zero exit code is not enough on its own; the output file must also exist.
                if (process.ExitCode != 0 || !File.Exists(outputPath))
                {
                    Console.Error.WriteLine($"Failed converting sound \"{sourcePath}\": {errorTask.Result}");
                    return CopyResult.Failed;
                }

                // The converted file is checked again. Playable maps to Copied and TooLong passes
                // through, while NeedsConversion or Unreadable become Failed.
                return Check(outputPath, out durationSeconds) switch
                {
                    Compatibility.Playable => CopyResult.Copied,
                    Compatibility.TooLong => CopyResult.TooLong,
                    _ => CopyResult.Failed
                };
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or Win32Exception or InvalidOperationException)
            {
                Console.Error.WriteLine($"Failed converting sound \"{sourcePath}\": {ex}");
                return CopyResult.Failed;
            }
        }

        private static bool HaveSameContent(string path, string otherPath)
        {
            // Comparing lengths first avoids reading files whose sizes differ. When the sizes are
            // equal, both files are read fully into memory.
            return new FileInfo(path).Length == new FileInfo(otherPath).Length && File.ReadAllBytes(path).AsSpan().SequenceEqual(File.ReadAllBytes(otherPath));
        }

        private static void TryDelete(string path)
        {
            try
            {
                // Errors are swallowed so that cleanup in a finally block cannot replace the
                // method's own result.
                File.Delete(path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }

        public enum Compatibility
        {
            Playable,
            NeedsConversion,
            TooLong,
            Unreadable
        }

        public enum CopyResult
        {
            Copied,
            Failed,
            DestinationExists,
            TooLong
        }
    }
}
