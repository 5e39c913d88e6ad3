/*
 * Appends formatted log lines to numbered files named with a prefix and an index. It rolls to a
 * new file once the current one is over 1 MB and keeps at most ten files. The constructor resumes
 * the highest-numbered existing file, or index 0. Before each append the current size is checked;
 * when it is too large, GetFilenameAndRename deletes the oldest files, renumbers the rest from 0
 * and returns the next name. Errors are sent to Trace rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TelemetryClient.Implementations.Logging
{
    internal class SequentialFileLoggingProvider : IInnerLoggingProvider
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff"; 
        private const int MaxFiles = 10;
        private const int MaxFileSize = 1048576; // 1 MB
        
        private readonly string _targetFolder; 
        private readonly string _filePrefix;
        private string _currentLogFile;
        
        /// <summary>
        /// Null when there is no entry assembly, which leaves the prefix starting with an
        /// underscore.
        /// </summary>
        private static string ApplicationName => Assembly.GetEntryAssembly()?.GetName().Name;
        
        internal SequentialFileLoggingProvider(string targetFolder)
        {
            _targetFolder = targetFolder;
            _filePrefix = $"{ApplicationName}_telemetryclient.log.";
            EnsureFolderExists();
            _currentLogFile = GetFilesWithIndices().LastOrDefault()?.Filename 
                              ?? Path.Combine(_targetFolder, _filePrefix + "0");
        }
        
        public void Write(LogParameters parameters)
        {
            var fullMessage = "[" + parameters.LogLevel.ToString().ToUpper() + "] [" + DateString(parameters.UtcDate) + "] - " + parameters.Message + Environment.NewLine;
            try
            {
                Output(fullMessage);
            }
            catch (Exception e)
            {
                // Line feeds are removed from the exception text before it is written.
                Trace.WriteLine("Unable to write log to disk - " + e.ToString().Replace("\n", string.Empty));
            }
        }

        private void Output(string fullMessage)
        {
            var targetFilename = GetFilenameAndRollIfNeeded();
            File.AppendAllText(Path.Combine(_targetFolder, targetFilename), fullMessage);
        }

        private void EnsureFolderExists()
        {
            if (!Directory.Exists(_targetFolder))
            {
                Directory.CreateDirectory(_targetFolder);
            }
        }

        private List<FileWithIndex> GetFilesWithIndices()
        {
            // The wildcard can also match names with other endings. Those get index -1 and are
            // dropped. Sorting by number puts index 10 after 9, not after 1.
            return Directory.GetFiles(_targetFolder, $"{_filePrefix}*")
                .Select(f => new FileWithIndex {Filename = f, Index = GetIndex(Path.GetFileName(f))})
                .Where(t => t.Index >= 0)
                .OrderBy(t => t.Index).ToList();
        }

        private long GetFileSize(string file)
        {
            if (!File.Exists(file))
            {
                return 0;
            }
            
            return new FileInfo(file).Length;
        }
        
        private string GetFilenameAndRollIfNeeded()
        {
            var fileSize = GetFileSize(_currentLogFile);
            
            // Only a size strictly over 1 MB rolls, and the check runs before the append, so a
            // file can end a little over the limit.
            if (fileSize > MaxFileSize)
            {
                _currentLogFile = Path.Combine(_targetFolder, GetFilenameAndRename(fileSize));
            }
            
            return _currentLogFile;
        }

        private int GetIndex(string filename)
        {
            var indexInString = filename.Substring(_filePrefix.Length);
            var regex = new Regex("^[0-9]+$");
            // For example, "app_telemetryclient.log.7" gives 7, while a suffix such as "7.old", or
            // a number too large for int, gives -1.
            return regex.IsMatch(indexInString) && int.TryParse(indexInString, out var indexAsNumber) ? indexAsNumber : -1;
        }

        private string GetFilenameAndRename(long sizeOfLastFile)
        {
            var filesWithIndices = GetFilesWithIndices();
            // The caller passes a size over the limit, so one is added for the file about to be
            // started. With files 0 to 9 that makes 11, so one file is deleted.
            var totalLogFiles = (sizeOfLastFile > MaxFileSize ? 1 : 0) + filesWithIndices.Count();
            
            var filesToDelete = totalLogFiles > MaxFiles ? totalLogFiles - MaxFiles : 0;
            if (filesToDelete > 0)
            {
                // Deleting comes before renaming, and renaming goes in ascending order, so each
                // target name is already free. Files 1 to 9 become 0 to 8, and the new file is 9.
                filesWithIndices.Take(filesToDelete).ToList().ForEach(f => File.Delete(f.Filename));
                var filesToReIndex = filesWithIndices.Skip(filesToDelete).Select((fileWithIndex, newIndex) => new {fileWithIndex, newIndex}).ToList();
                filesToReIndex.ForEach(r => File.Move(Path.Combine(_targetFolder, r.fileWithIndex.Filename), Path.Combine(_targetFolder, $"{_filePrefix}{r.newIndex}")));
                var lastIndex = sizeOfLastFile > MaxFileSize ? filesToReIndex.Last().newIndex + 1 : filesToReIndex.Last().newIndex;
                return $"{_filePrefix}{lastIndex}";
            }

            // With nothing deleted, the next name is one past the highest index; files 0 to 2, for
            // example, give index 3.
            return sizeOfLastFile <= MaxFileSize 
                ? filesWithIndices.Last().Filename
                : $"{_filePrefix}{filesWithIndices.Last().Index + 1}";
        }

        private string DateString(DateTime date)
        {
            return date.ToString(DateFormat);
        }
        
        private class FileWithIndex
        {
            public string Filename { get; set; }
            public int Index { get; set; }
        }
    }
}
