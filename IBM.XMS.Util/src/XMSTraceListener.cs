/*
 * Writes trace text to a size-limited file and rotates it. When the next message would reach
 * MaxFileSize kilobytes, the active file is closed, renamed with a timestamp, and a fresh file is
 * opened at the same path. The rotated names are kept in fileNames_ after the active file at index
 * 0, and the oldest are deleted so the count stays within MaxNumberOfFiles. Opening falls back
 * from the given path to the current directory, then the desktop, and finally to memory. Each new
 * file starts with registered external headers, an environment block and, in basic format, column
 * titles.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Collections;

namespace IBM.XMS.Util
{
    internal class XMSTraceListener : TraceListener
    {
        #region Private Data
        /// <summary>
        /// Active writer. It is set to null once any write fails, and after that Write does
        /// nothing.
        /// </summary>
        private StreamWriter traceWriter_;
        private volatile String spec_;
        /// <summary>
        /// Limit per file in kilobytes. Write multiplies it by 1024 before comparing it with the
        /// stream position in bytes.
        /// </summary>
        private volatile int fileSizeK_ = 20480;    // 20480K == 20M
        private volatile int numFiles_ = 2;
        private volatile bool isAdvancedFormat_;
        private volatile String fullFilePath_;
        /// <summary>
        /// Counts every trace stream this listener opens, including each rotation and the memory
        /// fallback. The header shows it as Logical File#.
        /// </summary>
        private int logicalNumberOfFiles = 0;
        private bool fullFilePathChanged_;

        /// <summary>
        /// Active path with a trailing .log removed, used as the stem for rotated file names.
        /// </summary>
        private String fileNaming_ = "";
        /// <summary>
        /// Files counted against MaxNumberOfFiles: the active file plus the rotated files still
        /// listed.
        /// </summary>
        private int filesInCurrentUse_ = 1;
        /// <summary>
        /// Index 0 holds the active file path. Rotated files are appended, so index 1 is always the
        /// oldest rotated file still kept.
        /// </summary>
        private ArrayList fileNames_ = new ArrayList();
        /// <summary>
        /// True until the first message is written. While it is true Write never rotates, so an
        /// oversized first message still lands in the first file.
        /// </summary>
        private bool fileEmpty_ = true;
        /// <summary>
        /// Suffix counter and last timestamp stem. Together they keep rotated names distinct when
        /// two rotations fall within the same second.
        /// </summary>
        private int fileDuplicateSeqNum_ = 1;
        private String fileLastFileBaseName_ = "";

        /// <summary>
        /// Shared by all listeners. Every header added here is printed at the start of each new
        /// file, rotations included.
        /// </summary>
        private static ArrayList externalTraceHeaders_ = new ArrayList();

        // The directory separator of the platform (a backslash on Windows).
        private static readonly String dirSep = Path.DirectorySeparatorChar.ToString();

        #endregion

        #region construction/destruction

        internal XMSTraceListener(String spec,
                                  int maxFileSizeK,
                                  int maxNumberOfFiles,
                                  Boolean isAdvancedFormat,
                                  String fullFilePath)
        {
            // Properties are set before the file is opened because the header written below reads
            // them.
            Specification = spec;
            MaxFileSize = maxFileSizeK;
            MaxNumberOfFiles = maxNumberOfFiles;
            IsAdvancedFormat = isAdvancedFormat;
            FullFilePath = fullFilePath;

            // This may open a different path or a memory stream. OpenNewTraceFileOnDisk updates
            // FullFilePath, so the next line records the path actually opened.
            traceWriter_ = OpenNewTraceFile(fullFilePath);
            fileNames_.Add(FullFilePath);
            // Example: C:\t\xms.log gives the stem C:\t\xms, so a rotated file becomes
            // C:\t\xms_<timestamp>.log.
            if ( FullFilePath.EndsWith(".log") )
                fileNaming_ = FullFilePath.Substring(0, FullFilePath.Length-4);
            else
                fileNaming_ = FullFilePath;

            PrintExternalTraceHeaders(traceWriter_);
            AddTraceFileHeader(traceWriter_);
            PrintTraceColumnInfo(traceWriter_);
        }
        #endregion

        #region Properties

        internal String Specification
        {
            get { return spec_; }
            set { spec_ = value; }
        }

        internal int MaxFileSize
        {
            get { return fileSizeK_; }
            set { fileSizeK_ = value; }
        }

        internal int MaxNumberOfFiles
        {
            get { return numFiles_; }
            set { numFiles_ = value; }
        }

        internal Boolean IsAdvancedFormat
        {
            get { return isAdvancedFormat_; }
            set { isAdvancedFormat_ = value; }
        }

        internal String FullFilePath
        {
            get { return fullFilePath_; }
            set { fullFilePath_ = value; }
        }

        internal bool FullFilePathChanged
        {
            get { return fullFilePathChanged_; }
            set { fullFilePathChanged_ = value; }
        }

        private int LogicalNumberOfFiles
        {
            get { return logicalNumberOfFiles; }
        }

        public StreamWriter TraceOutStream
        {
            get { return traceWriter_; }
        }

        /// <summary>
        /// Each assignment appends to the shared list rather than replacing it.
        /// </summary>
        public static IExternalTraceHeader ExternalTraceHeader
        {
            set
            {
                externalTraceHeaders_.Add(value);
            }
        }
        #endregion

        #region Methods

        #region Write

        public override void Write(String message)
        {
            if ( traceWriter_ == null )
                return;
            
            try
            {
                // Snapshots the volatile settings so that one call works with a single consistent
                // limit.
                int maxNumOfFiles  = numFiles_;
		        long fileSizeK = fileSizeK_ * 1024;

                int messageLength  = message.Length;
                // Adds the message length in characters to the stream's current byte position.
                // AutoFlush keeps that position current for disk files.
                bool needMoreSpace = messageLength + traceWriter_.BaseStream.Position >= fileSizeK && !fileEmpty_;
                // Example: MaxNumberOfFiles 2, two files in use and a rotation needed gives min(1,
                // 2-2+1) = 1. The one rotated file is deleted before a new one is added, which
                // leaves two. The Min keeps index 0, the active file, out of the deletion.
                int tooManyFiles   = Math.Min(fileNames_.Count - 1, Math.Max(0, filesInCurrentUse_ - maxNumOfFiles + (needMoreSpace?1:0)));
                    
	            // We will release appopriate number of files.
	            if ( tooManyFiles > 0 )
                {
		            for (int i = 0; i < tooManyFiles; i++ )
                    {
			            try
                        {
				            // Deletes from index 1 upward, which removes the oldest rotated files
				            // first. A failed delete is ignored, but the name is still dropped
				            // from the list.
				            File.Delete((string)fileNames_[i+1]);
			            }
                        catch {}
		            }

		            fileNames_.RemoveRange(1, tooManyFiles);
		            filesInCurrentUse_ -= tooManyFiles;
	            }

                // Save current file to a new name and start with new output file
	            if ( needMoreSpace )
                {
                    DateTime dt = DateTime.Now;
                    StringBuilder fileNameBuilder = new StringBuilder();
		            fileNameBuilder.Append(fileNaming_);
                    fileNameBuilder.Append("_");
		            // Appends the local time to the stem as year.month.day_hour.minute.second.
		            fileNameBuilder.AppendFormat("{0:0000}.{1:00}.{2:00}_{3:00}.{4:00}.{5:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);

                    String renamedFileName = null;
                    // A second rotation within the same second would reuse the name, so it gets
                    // _1, _2 and so on. A new stem resets the counter to 1.
                    if ( fileNameBuilder.ToString().Equals(fileLastFileBaseName_) )
                    {
                        // It is very unlikely that we will have more than 9 duplicates, but we are safe
                        fileNameBuilder.Append("_");
                        fileNameBuilder.Append(fileDuplicateSeqNum_.ToString());
                        fileDuplicateSeqNum_++;

                        renamedFileName = fileNameBuilder.ToString();
                    }
                    else
	                {
                        renamedFileName = fileNameBuilder.ToString();
                        fileLastFileBaseName_ = renamedFileName;
                        fileDuplicateSeqNum_ = 1;
                    }

		            // The name ends in digits at this point, so .log is appended.
		            if ( ! renamedFileName.EndsWith(".log") )
			            renamedFileName +=".log";

		            // The active file is always index 0. The writer is flushed and closed first so
		            // the file is no longer held open when it is moved.
		            String fullNameCurrent = (string)fileNames_[0];
                    traceWriter_.BaseStream.Flush();
                    traceWriter_.Close();

		            // File.Move fails if the target already exists, so any existing file with that
		            // name is deleted first.
		            if ( File.Exists(renamedFileName) )
			            File.Delete(renamedFileName);

		            File.Move(fullNameCurrent, renamedFileName);

                    // Reopens at the same path with FileMode.Create, which starts an empty file
                    // that again receives all the headers.
                    traceWriter_ = OpenNewTraceFile(fullNameCurrent);
                    PrintExternalTraceHeaders(traceWriter_);
		            AddTraceFileHeader(traceWriter_);
                    PrintTraceColumnInfo(traceWriter_);

                    filesInCurrentUse_++;
		            fileNames_.Add(renamedFileName);

                    // The new file already holds headers, so it counts as not empty.
                    fileEmpty_ = false;
	            }

		    traceWriter_.Write(message);
                    fileEmpty_ = false;
	    
            }
            catch
            {
                // Any failure, including one during rotation, stops all further tracing by this
                // listener.
                traceWriter_ = null;
            }
        }

        public override void WriteLine(String message)
        {
            // The newline becomes part of the message, so it counts toward the size check.
            Write(message + Environment.NewLine);
        }

        #endregion Write

        #region Trace file related

        private StreamWriter OpenNewTraceFileOnDisk(string fullPathName)
        {
            // FileMode.Create truncates an existing file. AutoFlush pushes each write to the
            // stream, so BaseStream.Position in Write tracks the written size.
            StreamWriter sw = new StreamWriter(new FileStream(fullPathName, FileMode.Create));
            sw.AutoFlush = true;

            logicalNumberOfFiles++;
            // Records the path actually opened, for use by the header and by rotation.
            FullFilePath = fullPathName;

            return sw;
        }

        private StreamWriter OpenNewTraceFileInMemory()
        {
            // Last fallback: output goes to a memory stream instead of a file.
            StreamWriter sw = new StreamWriter(new MemoryStream());

            logicalNumberOfFiles++;
            return sw;
        }

        /// <summary>
        /// Tries the desktop directory. A missing directory or any error falls back to memory.
        /// </summary>
        private StreamWriter OpenNewTraceFileInDesktopDir(string processNameOnly)
        {
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if  ( desktopDir == null || desktopDir == "" )
                return OpenNewTraceFileInMemory();

            try
            {
                return OpenNewTraceFileOnDisk(desktopDir + dirSep + processNameOnly);
            }
            catch
            {
                return OpenNewTraceFileInMemory();
            }
        }

        /// <summary>
        /// Tries the current directory. An empty directory or any error falls back to the desktop.
        /// </summary>
        private StreamWriter OpenNewTraceFileInCwd(string processNameOnly)
        {
            String cwd = Environment.CurrentDirectory;
            if  ( cwd == null || cwd == "" )
                return OpenNewTraceFileInDesktopDir(processNameOnly);

            try
            {
                return OpenNewTraceFileOnDisk(cwd + dirSep + processNameOnly);
            }
            catch
            {
                return OpenNewTraceFileInDesktopDir(processNameOnly);
            }
        }

        /// <summary>
        /// Fallback chain: the given path first, then the current directory, the desktop, and
        /// finally memory.
        /// </summary>
        private StreamWriter OpenNewTraceFile(string name )
        {
            try
            {
                return OpenNewTraceFileOnDisk(name);
            }
            catch
            {
                // Makes the header report that the requested path could not be used.
                FullFilePathChanged = true;

                string processNameOnly = null;
                // With no name given, the fallback directories use a file name built from the
                // process id.
                if  ( name != null && name != "" )
                {
                    int pos = name.LastIndexOf(dirSep);
                    // The substring keeps the leading separator, and callers add another before it.
                    // A null here comes from a name with no separator.
                    processNameOnly  = pos <= 0 ? null : name.Substring(pos);
                }
                else
                    processNameOnly = "xms_trace_" + Process.GetCurrentProcess().Id.ToString() + ".log"; 

                return OpenNewTraceFileInCwd(processNameOnly);
            } 
        }
        #endregion

        /// <summary>
        /// Writes an environment block describing the process, the assembly versions and the
        /// current trace settings. It reads FullFilePath, so it must run after the file is opened.
        /// </summary>
        private void AddTraceFileHeader(StreamWriter sw)
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();

            Object[] myObjs1 =
                myAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

            string dllVersion = myAssembly.GetName().Version.ToString();

            Object[] myObjs2 =
                myAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

            // Each attribute value falls back to Unknown when the assembly does not carry that
            // attribute.
            string xmsVersion = myObjs1 != null && myObjs1.Length > 0 ? ((AssemblyInformationalVersionAttribute)myObjs1[0]).InformationalVersion : "Unknown";
            string cmvcLevel = myObjs2 != null && myObjs2.Length > 0 ? ((AssemblyDescriptionAttribute)myObjs2[0]).Description : "Unknown";

            // Log Path
            string path = FullFilePath;
            int p = path.LastIndexOf(dirSep);
            // Keeps the directory part of the path, for example C:\t for C:\t\xms.log. A path with
            // no separator after index 0 is shown whole.
            string pathStr = p > 0 ? path.Substring(0, p) : path;

            sw.WriteLine("************* Start Display Current Environment *************");
            sw.WriteLine("  Product Name  :- Message Service Client for .NET");
            sw.WriteLine("  Vendor        :- IBM");
            sw.WriteLine("  Date/Time     :- " + DateTime.Now.ToString("F"));
            sw.WriteLine("  Machine Name  :- " + Environment.MachineName);
            sw.WriteLine("  OS Version    :- " + Environment.OSVersion);
            sw.WriteLine("  Working Set   :- " + Environment.WorkingSet/1024 + " KB");
            sw.WriteLine("  .NET Version  :- " + Environment.Version);
            sw.WriteLine("  XMS Version   :- " + xmsVersion);
            sw.WriteLine("  DLL Version   :- " + dllVersion);
            sw.WriteLine("  CMVC Level    :- " + cmvcLevel);
            sw.WriteLine("  User Name     :- " + Environment.UserName);
            sw.WriteLine("  User Domain   :- " + Environment.UserDomainName);
            sw.WriteLine("  Process Id    :- " + Process.GetCurrentProcess().Id.ToString());
            sw.WriteLine("  Command Line  :- " + Environment.CommandLine);
            sw.WriteLine("  Current Dir   :- " + Environment.CurrentDirectory);
            sw.WriteLine("  Culture       :- " + CultureInfo.CurrentUICulture);
            sw.WriteLine("  Trace Path    :- " + pathStr);
            if ( FullFilePathChanged )
                sw.WriteLine("  (Changed)     :- Reason: Was unable to create a file in user specified path");

            sw.WriteLine("  Specification :- " + Specification);
            sw.WriteLine("  Format        :- " + (IsAdvancedFormat?"Advanced":"Basic"));
            sw.WriteLine("  Num. Of Files :- " + MaxNumberOfFiles);
            sw.WriteLine("  Max File Size :- " + MaxFileSize + " KB");
            // Counts every file opened so far, so this value grows with each rotation.
            sw.WriteLine("  Logical File# :- " + LogicalNumberOfFiles);

            sw.WriteLine("*************  End Display Current Environment  *************\n");
        }

        /// <summary>
        /// Prints the external headers in the order they were registered.
        /// </summary>
        public static void PrintExternalTraceHeaders(StreamWriter sw)
        {
            foreach ( IExternalTraceHeader eth in externalTraceHeaders_ )
                eth.PrintHeader(sw);
        }
        public void PrintTraceColumnInfo(StreamWriter sw)
        {
            // Column titles are printed only for the basic format.
            if  (  IsAdvancedFormat )
                return;

            sw.WriteLine("TimeStamp        PID.TID    Class                                     Data");
            sw.WriteLine(new String('=', 100));
            sw.WriteLine();
        }
        #endregion
    }
}
