using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;
using System.Threading;
using IBM.XMS.Util;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Reads named sections of the process configuration file, caches the handler output per
    /// section, and reloads the file and runs registered callbacks when it changes on disk.
    /// </summary>
    public class ConfigMgr
    {
        // Current process.config file
        private static String configFileName_ = null;

        // Assembly name for the section handler class
        private static String sectionHandlerAssemblyName_ = null;

        // We use a FileSystemWatcher to track changes to process.config.
        private static FileSystemWatcher fsw_ = null;

        // We use the last write time of process.config to make sure changes get reported once.
        private static DateTime configFileLastChange_;

        // User callbacks (ConfigFileChangeMethod) that want to be notified of changes.
        private static ArrayList registeredDelegates = new ArrayList();

        // XML document associated with the configFileName_ file.
        private static XmlDocument xml_ = null;

        // Hash table used to keep track of all sections already accessed, so we don't re-load
        // the same section multiple times. Especially important for user provided section
        // handlers that might do heavy work in their constructor, doing work that should
        // only be done once.
        private static Hashtable sectionDataCache_ = new Hashtable();

        // RWLock to protect the cached XML doc. XML docs are not thread safe for
        // concurrent read/write operations. By means of using a RWLock, we exploit
        // the interesting fact that read access to a XML doc is thread safe for
        // multiple simultaneous reader threads. Hence we allow unlimited concurrent
        // readers, and allow only a single exclusive writer.
        private static ReaderWriterLock xmlRWLock_ = new ReaderWriterLock();

        //
        // Util local methods (not exposed to users)
        //
        private static string ReadValue(string sectionName, string valueName)
        {
            // Any section type other than Hashtable or NameValueCollection throws here, and the
            // overloads that take a default convert that into the default.
            object sectionData = GetConfig(sectionName);
            if (sectionData != null)
            {
                // Two supported types: either Hashtable or NameValueCollection
                if (sectionData is System.Collections.Hashtable)
                    return (string)((System.Collections.Hashtable)sectionData)[valueName];
                else if (sectionData is System.Collections.Specialized.NameValueCollection)
                    return ((System.Collections.Specialized.NameValueCollection)sectionData)[valueName];
                else
                    throw new System.NotSupportedException("Configuration type not supported: " + sectionData.GetType());
            }
            return null;
        }

        //
        // Public methods
        //
        public static string ReadString(string sectionName, string valueName)
        {
            return ReadString(sectionName, valueName, null);
        }

        public static string ReadString(string sectionName, string valueName, string defaultValue)
        {
            try
            {
                string value = ReadValue(sectionName, valueName);
                // A missing key and a missing section both give the default.
                return value != null ? value : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }


        // Int64
        public static Int64 ReadInt64(string sectionName, string valueName)
        {
            // Overloads without a default pass null to Convert, which returns 0 for a missing
            // value, while a non-numeric string throws.
            return Convert.ToInt64(ReadValue(sectionName, valueName), 10);
        }

        public static Int64 ReadInt64(string sectionName, string valueName, Int64 defaultValue)
        {
            try
            {
                string value = ReadValue(sectionName, valueName);
                return value != null ? Convert.ToInt64(value, 10) : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static Int64 ReadInt64InRange(string sectionName, string valueName, Int64 min, Int64 max, Int64 defaultValue)
        {
            Int64 value = ReadInt64(sectionName, valueName, defaultValue);
            // The upper bound is exclusive, so with min 1 and max 10 a value of 10 falls back to
            // the default.
            return (value >= min && value < max) ? value : defaultValue;
        }

        public static Int64 ReadInt64InRangeInclusive(string sectionName, string valueName, Int64 min, Int64 max, Int64 defaultValue)
        {
            Int64 value = ReadInt64(sectionName, valueName, defaultValue);
            return (value >= min && value <= max) ? value : defaultValue;
        }

        public static Int64 ReadInt64GreaterThan(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)
        {
            Int64 value = ReadInt64(sectionName, valueName, defaultValue);
            return (value > comparand) ? value : defaultValue;
        }

        public static Int64 ReadInt64GreaterThanOrEqualTo(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)
        {
            Int64 value = ReadInt64(sectionName, valueName, defaultValue);
            return (value >= comparand) ? value : defaultValue;
        }

        public static Int64 ReadInt64LessThan(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)
        {
            Int64 value = ReadInt64(sectionName, valueName, defaultValue);
            return (value < comparand) ? value : defaultValue;
        }

        public static Int64 ReadInt64LessThanOrEqualTo(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)
        {
            Int64 value = ReadInt64(sectionName, valueName, defaultValue);
            return (value <= comparand) ? value : defaultValue;
        }

        public static Int64 ReadInt64NotEqualTo(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)
        {
            Int64 value = ReadInt64(sectionName, valueName, defaultValue);
            return (value != comparand) ? value : defaultValue;
        }

        // Int32
        public static Int32 ReadInt32(string sectionName, string valueName)
        {
            return Convert.ToInt32(ReadValue(sectionName, valueName), 10);
        }

        public static Int32 ReadInt32(string sectionName, string valueName, Int32 defaultValue)
        {
            try
            {
                string value = ReadValue(sectionName, valueName);
                return value != null ? Convert.ToInt32(value, 10) : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static Int32 ReadInt32InRange(string sectionName, string valueName, Int32 min, Int32 max, Int32 defaultValue)
        {
            Int32 value = ReadInt32(sectionName, valueName, defaultValue);
            return (value >= min && value < max) ? value : defaultValue;
        }

        public static Int32 ReadInt32InRangeInclusive(string sectionName, string valueName, Int32 min, Int32 max, Int32 defaultValue)
        {
            Int32 value = ReadInt32(sectionName, valueName, defaultValue);
            return (value >= min && value <= max) ? value : defaultValue;
        }

        public static Int32 ReadInt32GreaterThan(string sectionName, string valueName, Int32 comparand, Int32 defaultValue)
        {
            Int32 value = ReadInt32(sectionName, valueName, defaultValue);
            return (value > comparand) ? value : defaultValue;
        }

        public static Int32 ReadInt32GreaterThanOrEqualTo(string sectionName, string valueName, Int32 comparand, Int32 defaultValue)
        {
            Int32 value = ReadInt32(sectionName, valueName, defaultValue);
            return (value >= comparand) ? value : defaultValue;
        }

        public static Int32 ReadInt32Less(string sectionName, string valueName, Int32 comparand, Int32 defaultValue)
        {
            Int32 value = ReadInt32(sectionName, valueName, defaultValue);
            return (value < comparand) ? value : defaultValue;
        }

        public static Int32 ReadInt32LessThanOrEqualTo(string sectionName, string valueName, Int32 comparand, Int32 defaultValue)
        {
            Int32 value = ReadInt32(sectionName, valueName, defaultValue);
            return (value <= comparand) ? value : defaultValue;
        }

        public static Int32 ReadInt32NotEqualTo(string sectionName, string valueName, Int32 comparand, Int32 defaultValue)
        {
            Int32 value = ReadInt32(sectionName, valueName, defaultValue);
            return (value != comparand) ? value : defaultValue;
        }

        // Int16
        public static Int16 ReadInt16(string sectionName, string valueName)
        {
            return Convert.ToInt16(ReadValue(sectionName, valueName), 10);
        }

        public static Int16 ReadInt16(string sectionName, string valueName, Int16 defaultValue)
        {
            try
            {
                string value = ReadValue(sectionName, valueName);
                return value != null ? Convert.ToInt16(value, 10) : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static Int16 ReadInt16InRange(string sectionName, string valueName, Int16 min, Int16 max, Int16 defaultValue)
        {
            Int16 value = ReadInt16(sectionName, valueName, defaultValue);
            return (value >= min && value < max) ? value : defaultValue;
        }

        public static Int16 ReadInt16InRangeInclusive(string sectionName, string valueName, Int16 min, Int16 max, Int16 defaultValue)
        {
            Int16 value = ReadInt16(sectionName, valueName, defaultValue);
            return (value >= min && value <= max) ? value : defaultValue;
        }

        public static Int32 ReadInt16GreaterThan(string sectionName, string valueName, Int16 comparand, Int16 defaultValue)
        {
            Int16 value = ReadInt16(sectionName, valueName, defaultValue);
            return (value > comparand) ? value : defaultValue;
        }

        public static Int16 ReadInt16GreaterThanOrEqualTo(string sectionName, string valueName, Int16 comparand, Int16 defaultValue)
        {
            Int16 value = ReadInt16(sectionName, valueName, defaultValue);
            return (value >= comparand) ? value : defaultValue;
        }

        public static Int16 ReadInt16Less(string sectionName, string valueName, Int16 comparand, Int16 defaultValue)
        {
            Int16 value = ReadInt16(sectionName, valueName, defaultValue);
            return (value < comparand) ? value : defaultValue;
        }

        public static Int16 ReadInt16LessThanOrEqualTo(string sectionName, string valueName, Int16 comparand, Int16 defaultValue)
        {
            Int16 value = ReadInt16(sectionName, valueName, defaultValue);
            return (value <= comparand) ? value : defaultValue;
        }

        public static Int16 ReadInt16NotEqualTo(string sectionName, string valueName, Int16 comparand, Int16 defaultValue)
        {
            Int16 value = ReadInt16(sectionName, valueName, defaultValue);
            return (value != comparand) ? value : defaultValue;
        }

        // Boolean
        public static Boolean ReadBoolean(string sectionName, string valueName)
        {
            return Convert.ToBoolean(ReadValue(sectionName, valueName));
        }

        public static Boolean ReadBoolean(string sectionName, string valueName, bool defaultValue)
        {
            string value = ReadValue(sectionName, valueName);
            // This overload has no try block, so text that is not a boolean, or a section of an
            // unsupported type, still throws.
            return value != null ? Convert.ToBoolean(value) : defaultValue;
        }


        // Decimal
        public static Single ReadDecimal(string sectionName, string valueName)
        {
            return Convert.ToSingle(ReadValue(sectionName, valueName));
        }

        // Double
        public static Double ReadDouble(string sectionName, string valueName)
        {
            return Convert.ToDouble(ReadValue(sectionName, valueName));
        }

        public static Double ReadDouble(string sectionName, string valueName, double defaultValue)
        {
            string value = ReadValue(sectionName, valueName);
            return value != null ? Convert.ToDouble(value) : defaultValue;
        }

        // Hex
        public static UInt32 ReadHexUint32(string sectionName, string valueName)
        {
            return Convert.ToUInt32(ReadValue(sectionName, valueName), 16);
        }

        // Hex
        public static UInt64 ReadHexUint64(string sectionName, string valueName)
        {
            return Convert.ToUInt64(ReadValue(sectionName, valueName), 16);
        }

        //
        // Advanced API
        //

        // Registers a method as a callback to be invoked by the ConfigMgr when it
        // detects that the XML file it was constructed with has been changed.
        public static void RegisterOnChangeNotification(ConfigFileChangeDelegate method)
        {
            if (method != null)
            {
                // Registration and notification both lock this list, so a callback cannot be added
                // while the list is being iterated.
                Monitor.Enter(registeredDelegates);
                try
                {
                    registeredDelegates.Add(method);
                }
                finally
                {
                    Monitor.Exit(registeredDelegates);
                }
            }
        }

        static ConfigMgr()
        {
            try
            {
                // First, find out which config file we are using for this process.
                configFileName_ = System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

                // Need to find out section handler assembly name. Necessary when .NET needs to resolve the type.
                SingleTagSectionHandler defaultSectionHandler = new SingleTagSectionHandler();
                // The full assembly name is kept so that section types named without an assembly
                // can be resolved first against this library's assembly.
                sectionHandlerAssemblyName_ = defaultSectionHandler.GetType().Assembly.FullName;

                // Open up section registration XML document.
                LoadXmlConfigDocument(configFileName_);

                // We need to keep this info around to filter out file notification changes
                // since we expect that ConfigFileChangeDelegate callbacks are invoked only
                // when the file has been changed externally.
                FileInfo finfo = new FileInfo(configFileName_);
                // Recorded after the first load, so the watcher reports only writes with a
                // different timestamp.
                configFileLastChange_ = finfo.LastWriteTime;

                // Hook into file notification changes, so we can 
                // alert users that process.config may have been changed.
                fsw_ = new FileSystemWatcher();
                fsw_.Path = Path.GetDirectoryName(configFileName_);
                fsw_.Filter = Path.GetFileName(configFileName_);
                // Watching FileName as well as LastWrite lets deletes, renames and re-creates of
                // the file trigger a reload.
                fsw_.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                fsw_.Changed += new FileSystemEventHandler(OnConfigFileChanged);
                fsw_.Created += new FileSystemEventHandler(OnConfigFileChanged);
                fsw_.Deleted += new FileSystemEventHandler(OnConfigFileChanged);
                fsw_.Renamed += new RenamedEventHandler(OnConfigFileRenamed);
                fsw_.EnableRaisingEvents = true;
            }
            catch
            {
                // We silently ignore any exceptions that might be thrown since we
                // can afford to operate in "file less" mode, by using default values.
            }
        }

        // Returns a section configuration, as created by the section handler class declared
        // for the section in the configSections of the process.config file. Values can be read
        // from it when it is a Hashtable or a NameValueCollection.
        // Returns null when the section cannot be found or created.
        public static Object GetConfig(string sectionName)
        {
            Object sectionData = null;

            // Guard input.
            if (sectionName == null || sectionName == "")
                return null;

            // Multi-thread protection.
            xmlRWLock_.AcquireReaderLock(-1);
            // GetConfig writes to the cache while holding only the reader lock, so concurrent
            // callers may each build the same section, and the last one stored is kept.
            try
            {
                // No config file, defaults used forever.
                if (xml_ == null)
                    return null;

                // Have we handled this section before?
                sectionData = sectionDataCache_[sectionName];

                // A section whose handler returns null is never cached, so every later call runs
                // its handler again.
                if (sectionData == null)
                {
                    // First, we find the class that implements the handler for this section.
                    string sectionHandlerClassName = GetXmlSectionHandlerClassName(xml_, sectionName);

                    // Second, we instantiate the class.
                    IConfigurationSectionHandler secHandler = CreateSectionHandlerClass(sectionHandlerClassName);

                    // Third, we open the file and invoke the class's Create() method to create the section configuration.
                    sectionData = GetXmlSectionData(xml_, sectionName, secHandler);

                    // Finally, we cache this section configuration.
                    lock (sectionDataCache_)
                    {
                        sectionDataCache_[sectionName] = sectionData;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Multi-thread un-protection.
                xmlRWLock_.ReleaseReaderLock();
            }

            return sectionData;
        }

        //
        // XML configuration-file reading methods
        //

        // Opens and parses the provided configuration file.
        private static bool LoadXmlConfigDocument(string file)
        {
            bool retval = true;
            XmlDocument tempXml = null;
            try
            {
                // Open s a read-only shared sharing access to the file, to avoid the contention in the file system mini-filter
                FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Setting the resolver to null keeps the document from fetching external entities
                // or DTDs during load.
                tempXml = new XmlDocument();
                tempXml.XmlResolver = null;
                tempXml.Load(fs);
                fs.Close();
            }
            catch
            {
                // A failed load sets xml_ to null, so every lookup returns its default until a
                // later reload succeeds.
                tempXml = null;
                retval = false;
            }

            // xml_ is a private XmlDocument that each new .config file is loaded upon.
            // We need to protect against concurrent modifications, i.e. no other thread must
            // be getting a sectionData in a context where xml_ might be disposed of.
            xmlRWLock_.AcquireWriterLock(-1);
            try
            {
                // Swapping the document and clearing the cache under the writer lock keeps any
                // reader from pairing a new document with sections built from the old one.
                xml_ = tempXml;
                sectionDataCache_.Clear();
                Thread.MemoryBarrier();
            }
            finally
            {
                xmlRWLock_.ReleaseWriterLock();
            }

            return retval;
        }

        private static string GetXmlSectionHandlerClassName(XmlDocument xmlConfig, string sectionName)
        {
            if (xmlConfig == null || sectionName == null)
                return null;

            // Parse the section name looking for slashes, as the sections could be defined within sectionGroups
            // Access the registered section to get class name. Note that global section ALWAYS get loaded. This
            // mimics .NET behavior in Machine.Config /configSections, and is required by certain features in
            // Framework (ProcessModelSection, HttpRuntimeSection).
            //
            StringBuilder sectionXPath = new StringBuilder();

            sectionXPath.Append("/configuration/configSections");
            // A name such as "a/b/c" becomes sectionGroup a, then sectionGroup b, then section c.
            string[] sections = sectionName.Split(new Char[] { '/' });
            int i;
            for (i = 0; i < sections.Length - 1; i++)
                sectionXPath.AppendFormat("/sectionGroup[@name = \"{0}\"]", sections[i]);
            sectionXPath.AppendFormat("/section[@name = \"{0}\"]", sections[i]);

            string sectionHandlerClass = null;
            XmlNode classData = xmlConfig.SelectSingleNode(sectionXPath.ToString());
            if (classData != null)
            {
                XmlAttribute classAttribute = classData.Attributes["type"];
                if (classAttribute != null)
                {
                    sectionHandlerClass = classAttribute.InnerText;
                }
            }

            return sectionHandlerClass;
        }

        private static IConfigurationSectionHandler CreateSectionHandlerClass(string className)
        {
            // First, try to find the type assuming it's in the same assembly as the one we got
            // as the default section handler.
            Type type = Type.GetType(className + "," + sectionHandlerAssemblyName_, false);
            if (type == null)
            {
                // OK, doesn't look like the section handler type is located in the same assembly
                // as the default section handler, so throw and let it bubble up so the user gets
                // notified of the problem.
                type = Type.GetType(className, true);
            }

            return (IConfigurationSectionHandler)Activator.CreateInstance(type);
        }

        private static object GetXmlSectionData(XmlDocument xmlConfig, string sectionName, IConfigurationSectionHandler secHandler)
        {
            if (xmlConfig == null || sectionName == null || secHandler == null)
                return null;

            // The data path uses the full name with slashes, which matches the nesting of section
            // groups under configuration.
            XmlNode rawData = xmlConfig.SelectSingleNode("/configuration/" + sectionName);

            // Invoke the IConfigurationSectionHandler.Create method to give the custom section handler
            // a chance to process this section further.
            return secHandler.Create(null, null, rawData);
        }

        //
        // Responds to configuration file changes
        //
        static private void OnConfigFileChanged(object source, FileSystemEventArgs e)
        {
            // Only notify application if configuration file modified time has changed,
            // hence only invoke users callbacks if the in-memory configuration might in
            // fact be stale.

            FileInfo finfo = new FileInfo(configFileName_);

            // A single save often raises several watcher events, and comparing the write time
            // means only the first one reloads and notifies.
            if (!configFileLastChange_.Equals(finfo.LastWriteTime))
            {
                // Re-load the XML document associated with .config file.
                // This is necessary because we need to know where to look for any new sections.
                // Update knowledge of the last change to the .config file only once it loads.
                if (LoadXmlConfigDocument(configFileName_))
                    configFileLastChange_ = finfo.LastWriteTime;

                // Invoke any registered callback
                Monitor.Enter(registeredDelegates);
                try
                {
                    foreach (ConfigFileChangeDelegate cb in registeredDelegates)
                    {
                        // Callbacks run on the watcher thread while the list lock is held, so a
                        // callback that registers from another thread it waits on would deadlock.
                        cb();
                    }
                }
                finally
                {
                    Monitor.Exit(registeredDelegates);
                }
            }
        }

        static private void OnConfigFileRenamed(object source, RenamedEventArgs e)
        {
            OnConfigFileChanged(source, e);
        }
    }
}
