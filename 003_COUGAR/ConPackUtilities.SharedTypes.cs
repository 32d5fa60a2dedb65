/*
 * Holds the shared types for the connectivity package utilities. The partial ConPackUtilities
 * class decides whether an IED supports LR from its version, stores that result, and merges LED
 * and BO register lists. Beside it are a window-handle wrapper, a data type templates manager and
 * a display node type record. The manager runs in stages: Load splits an SCL file into one XML
 * cache file per logical node. LoadCache then reads one of those files into dictionaries keyed by
 * dotted names, and GetFC, GetAllDaForDo and GetDescriptionFromDAForCMTSignal answer from those
 * dictionaries. The manager keeps the loaded LN, object id and lookup mode as instance state, so
 * repeated lookups in the same LN reuse one parse.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.PCMInterfaces;
using System.Collections;
using System.Reflection;
using System.Resources;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
	    public partial class ConPackUtilities : IDisposable
    {		
        private static List<string> _selectedLanguages = new List<string>();
        public static Dictionary<Guid, List<string>> collectedLEDWithParameters = new Dictionary<System.Guid, List<string>>();
		
        /// <summary>
        /// Returns false when no order code version info exists for the node; otherwise compares
        /// the IED version with 2.1.
        /// </summary>
        public static bool IsLrSupported(IPCMNavigatorStructureObject nso)
        {
            OrderCodeVersionInfo orderCodeVersionInfo = GetOrderCodeVersionInfo(nso);

            if (orderCodeVersionInfo == null)
                return false;

            // IED_Version must parse as at least major.minor, such as "2.0" or "2.1.3"; otherwise
            // the Version constructor throws.
            Version IEDVersion = new Version(orderCodeVersionInfo.IED_Version);

            // Version compares component by component, so "2.0.9" gives false while "2.1" and
            // "3.0" give true.
            bool result = IEDVersion >= new Version(2, 1);

            return result;
        }

        /// <summary>
        /// Adds the bool property spec on first use, then writes a freshly computed value on every
        /// call, so the stored flag follows later version changes.
        /// </summary>
        public static void SetIsLrSupportedProperty(IPCMNavigatorStructureObject nso)
        {
            if (!nso.Dso.HasProperty("IsLrSupported"))
            {
                nso.Dso.CreatePropertySpec(new PropertySpec("IsLrSupported", typeof(bool)));
            }

            // This is checked again after creation, so the value is written only when the spec
            // really exists on the data object.
            if (nso.Dso.HasProperty("IsLrSupported"))
            {
                nso.Dso.SetPropertyValue("IsLrSupported", IsLrSupported(nso));
            }
        }
		
		
		 /// <summary>
        /// This function is used to get the list of BOs and LEDs used for IED
        /// </summary>
        /// <param name="nso">nso</param>
        /// <returns>returns the dictionary for the list of BOs and LEDs  </returns>
        public Dictionary<string, string> GetLedAndBoRegisters(IPCMNavigatorStructureObject nso)
        {
            // Inverts the two maps SMTXmlHandling fills, so register names become keys and "LED"
            // or "BO" become values. LED entries go in first, so a register in both lists stays
            // "LED". For example, LED {a:R1} with BO {b:R1, c:R2} gives {R1:LED, R2:BO}.
            Dictionary<string, string> ledAndBoDictionary = new Dictionary<string, string>();

            try
            {
                Dictionary<string, string> ledOutputDictionary = new Dictionary<string, string>();

                Dictionary<string, string> boOutputDictionary = new Dictionary<string, string>();

                // Both dictionaries are passed by ref and filled by the same routine, which is
                // told by the last argument whether to collect LED or BO outputs.
                SMTXmlHandling(nso, ref ledOutputDictionary, "LED");
                SMTXmlHandling(nso, ref boOutputDictionary, "BO");

                foreach (KeyValuePair<string, string> data in ledOutputDictionary)
                {
                    // Different LED keys can share one register value; the check keeps the first
                    // and avoids the ArgumentException that Dictionary.Add throws on a duplicate
                    // key.
                    if (!ledAndBoDictionary.ContainsKey(data.Value))
                    {
                        ledAndBoDictionary.Add(data.Value, "LED");
                    }
                }

                foreach (KeyValuePair<string, string> data in boOutputDictionary)
                {
                    if (!ledAndBoDictionary.ContainsKey(data.Value))
                    {
                        ledAndBoDictionary.Add(data.Value, "BO");
                    }
                }

                return ledAndBoDictionary;
            }
            catch (Exception ex)
            {
                // On failure the error goes into a PCMToolMessage with Category.Error, and the
                // entries added before the exception are still returned below.
                new PCMToolMessage("Error in setting the Time delay for BO and LED." + ex, Category.Error);
            }
            return ledAndBoDictionary;
        }
		
        /// <summary>
        /// Each comma-separated key maps to the functional constraint "SP".
        /// </summary>
        private static Dictionary<string,string> _specialParameterFunctionalConstraints  = new Dictionary<string, string> { { "0,0,44118,0,0,1,44118,1,44118", "SP" }, { "0,0,44119,0,0,1,44119,1,44119", "SP" }, { "0,0,44120,0,0,1,44120,1,44120", "SP" },};

        private static Hashtable _menuNodeList = new Hashtable();

        public static string OrderCodeVersion = "";
        public static List<OrderCodeVersionInfo> OrderCodeVersions = null;
		/// <summary>
		/// Object meant to be used with lock statements; it is static, so every instance and thread
		/// shares one monitor.
		/// </summary>
		public static readonly object lockReadAvailable = new object();

        /// <summary>
        /// Values are distinct powers of two, so dispatchers can be combined with bitwise OR. For
        /// example, ACT | SMT is 4097. Any is zero, so it sets no bits and any value reports
        /// HasFlag(Any) as true.
        /// </summary>
        [Flags]
        public enum ConnPackDispatcher
        {
            Any = 0,
            ACT = 1,
            CMT = 2,
            DRT = 4,
            EVT = 8,
            FRT = 16,
            GDE = 32,
            ICM = 64,
            IUM = 128,
            LCT = 256,
            ObjectType = 512,
            PST = 1024,
            SCL = 2048,
            SMT = 4096,
            UT = 8192,
            MON = 16384,

        }
        /// <summary>Event list capabilities that a dispatcher reports to the event list tool.</summary>
        [Flags]
        public enum PCMEventListCapabilities
        {
            /// <summary>
            /// The two capabilities use separate bits, so a dispatcher can report both as 3.
            /// </summary>
            EVT_ALL_EVENTS_LIST = 1,
            EVT_DIFF_EVENTS_LIST = 2,
        }
		/// <summary>
		/// Looks up localized strings in the named resource set embedded in the assembly that holds
		/// this code.
		/// </summary>
		private static ResourceManager localizationResourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.ConPackUtilities.Dyn_ConPackUtilities", Assembly.GetExecutingAssembly());
        public enum FileType
        {
            BasicConfiguration,
            Menu,
            Resource,
            Config,
            CheckList,
            DefaultLanguage,
            LocalLanguage
        } 
    }

    /// <summary>
    /// Lets a raw window handle be passed wherever WinForms asks for an IWin32Window, such as an
    /// owner for dialogs.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            // Mono gives no process main window handle (always zero): the host's first open form is its main window.
            this._hwnd = handle == IntPtr.Zero && System.Windows.Forms.Application.OpenForms.Count > 0 ? System.Windows.Forms.Application.OpenForms[0].Handle : handle;
        }

        #region IWin32Window Members

        /// <summary>
        /// Returns the handle chosen at construction. It stays zero when the given handle was zero
        /// and no form was open then.
        /// </summary>
        public IntPtr Handle
        {
            get { return this._hwnd; }
        }

        #endregion
    }

    /// <summary>
    /// Helper class that parses data type templates from an SCL file describing an IEC 61850 model and
    /// builds an XML document cache per LN type with everything that can be accessed in CID information mapping.
    /// </summary>
    public class DataTypeTemplatesManager
    {
        /// <summary>
        /// Fixed id used by the file-name-only constructor, so all such instances share one
        /// identity.
        /// </summary>
        private readonly static Guid _genericId = new Guid("971676FF-8934-4ca0-97BC-9DCE267CEC4B");
        /// <summary>
        /// Maps a DO name to its CDC; filled only when LoadCache runs in FC mode.
        /// </summary>
        private Dictionary<string, string> _doToCdcType;
        /// <summary>
        /// Maps a dotted DA name such as "LD0.PTOC1.Str.general" to its functional constraint;
        /// filled only in FC mode.
        /// </summary>
        private Dictionary<string, string> _daToFc;
        /// <summary>
        /// Maps a DA name to its description; filled only in description mode.
        /// </summary>
        private Dictionary<string, string> _daToDesc;
        /// <summary>
        /// Together with _loadedId and _loadedFC, this is the key of the dictionaries now in
        /// memory. The empty start values make the first LoadCache call read a file.
        /// </summary>
        private string _loadedName = string.Empty;
        private Guid _loadedId = Guid.Empty;
        private bool _loadedFC;

        /// <summary>
        /// Constructor for DataTypeTemplatesManager
        /// </summary>
        public DataTypeTemplatesManager()
        {
        }

        /// <summary>
        /// Constructor for DataTypeTemplatesManager
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="id">Unique ID</param>
        public DataTypeTemplatesManager(string fileName, Guid id)
            : this(fileName, id, false)
        {
        }

        /// <summary>
        /// Constructor for DataTypeTemplatesManager
        /// </summary>
        /// <param name="fileName">File name</param>
        public DataTypeTemplatesManager(string fileName)
            : this(fileName, _genericId, true)
        {
        }

        /// <summary>
        /// Constructor for DataTypeTemplatesManager
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="id">Unique ID</param>
        /// <param name="replace">Flag for replacing cache</param>
        private DataTypeTemplatesManager(string fileName, Guid id, bool replace)
        {
        }

        public void Load(string fileName)
        {
        }

        /// <summary>
        /// Main public method for loading and creating cache for DataTypeTemplates
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="nso">IPCMNavigatorStructureObject</param>
        public void Load(string fileName, IPCMNavigatorStructureObject nso)
        {
            // Never replaces the cache, so an existing cache directory is kept as it is.
            Load(fileName, nso, false);
        }

        public void Load(string fileName, bool replace)
        {
        }
        /// <summary>
        /// This function is used to Load cache. It has two parameter to check whether we need to replace cache or not
        /// </summary>
        /// <param name="fileName">ADFileName</param>
        /// <param name="nso">nso</param>
        /// <param name="replace">bool value to check whether cache is loaded or not</param>
        public void Load(string fileName, IPCMNavigatorStructureObject nso, bool replace)
        {
            // Builds the cache directory as PCMDataLocation/FIConPackImportedCID/<object type
            // name>/Application Designs/<node guid>_<caption of the parent function instance>.
            // LoadCache must build the same path.
            string cacheDir = Path.Combine(Path.Combine(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), nso.PCMObjectType.Name), "Application Designs"), nso.GuidValue.ToString() + '_' + ConPackUtilities.GetParentNso(nso, DataStructureObjectType.FunctionInstance).Caption);

            // Replacing clears the whole directory first, so the existence test below then
            // rebuilds every LN file.
            if (replace)
                DeleteDirectory(cacheDir);

            // Only the directory's existence marks the cache as built. A call without replace
            // never refreshes files inside an existing directory.
            if (!Directory.Exists(cacheDir))
            {
                Directory.CreateDirectory(cacheDir);

                XmlDocument sclDoc = new XmlDocument();
                // With no resolver, loading fetches no external DTDs or entities referenced by the
                // SCL file.
                sclDoc.XmlResolver = null;
                sclDoc.Load(fileName);
                XmlNamespaceManager sclNamespaceManager = CreateNamespaceManager(sclDoc);

                // Takes every LN and LN0 at any depth under any IED, and writes one cache document
                // for each instance, not for each type.
                foreach (XmlElement lnInstance in sclDoc.SelectNodes("ns:SCL/ns:IED//ns:LN|ns:SCL/ns:IED//ns:LN0", sclNamespaceManager))
                {
                    XmlDocument lnDoc = new XmlDocument();
                    XmlElement root = CreateRoot(lnDoc, lnInstance);
                    // Resolves the instance's lnType attribute to its LNodeType template by id.
                    // DOs under the template are read from there.
                    XmlElement lnType = (XmlElement)sclDoc.SelectSingleNode("ns:SCL/ns:DataTypeTemplates/ns:LNodeType[@id='" + lnInstance.GetAttribute("lnType") + "']", sclNamespaceManager);
                    foreach (XmlElement doInstance in lnType.SelectNodes("ns:DO", sclNamespaceManager))
                    {
                        XmlElement doCache = lnDoc.CreateElement("DO");
                        root.AppendChild(doCache);
                        // Names are full dotted paths, for example "LD0.PTOC1" plus DO "Str" gives
                        // "LD0.PTOC1.Str", so lookups need no parent context.
                        doCache.SetAttribute("name", root.GetAttribute("name") + '.' + doInstance.GetAttribute("name"));
                        XmlElement doType = sclDoc.SelectSingleNode("ns:SCL/ns:DataTypeTemplates/ns:DOType[@id='" + doInstance.GetAttribute("type") + "']", sclNamespaceManager) as XmlElement;
                        doCache.SetAttribute("cdc", doType.GetAttribute("cdc"));
                        if (doType.HasAttribute("desc"))
                        {
                            doCache.SetAttribute("desc", doType.GetAttribute("desc"));
                        }
                        AddDa(doType, doCache, sclNamespaceManager);
                    }
                    // The file name is the LN name, such as "LD0.PTOC1.xml". LoadCache finds it
                    // from the first two segments of a signal name.
                    lnDoc.Save(Path.Combine(cacheDir, root.GetAttribute("name") + ".xml"));
                }
            }
        }
        /// <summary>
        /// This function is used to create the root LN element of the cache document
        /// </summary>
        /// <param name="lnDoc">logical node document</param>
        /// <param name="lnElement">logical node element</param>
        /// <returns></returns>
        private XmlElement CreateRoot(XmlDocument lnDoc, XmlElement lnElement)
        {
            // The root LN element carries the dotted LN name that every DO and DA name in the
            // document starts with.
            XmlElement root = lnDoc.CreateElement("LN");
            root.SetAttribute("name", GetLnName(lnElement));
            lnDoc.AppendChild(root);
            return root;
        }
        /// <summary>
        /// This function is used to get Ln name from logical node element
        /// </summary>
        /// <param name="lnElement">logical node element</param>
        /// <returns></returns>
        private string GetLnName(XmlElement lnElement)
        {
            // The parent element of the LN is read for its inst attribute and taken as the logical
            // device.
            XmlElement ldElement = (XmlElement)lnElement.ParentNode;
            string ld = ldElement.GetAttribute("inst");
            string prefix = string.Empty;
            string lnClass = lnElement.GetAttribute("lnClass");
            string inst = string.Empty;

            if (lnElement.HasAttribute("prefix"))
            {
                prefix = lnElement.GetAttribute("prefix");
            }

            if (lnElement.HasAttribute("inst"))
            {
                inst = lnElement.GetAttribute("inst");
            }

            // Joins the device and the LN with a dot, and the other parts with none. For example,
            // ld "LD0", prefix "I", lnClass "PTOC" and inst "1" give "LD0.IPTOC1". Without prefix
            // or inst, that part is empty.
            return string.Format("{0}.{1}{2}{3}", ld, prefix, lnClass, inst);
        }

        /// <summary>
        /// This function is used to add data in DataTypeTemplate cache from CID
        /// </summary>
        /// <param name="doTypeElement">DO type element</param>
        /// <param name="doCacheElement">DO Cache element</param>
        /// <param name="sclNamespaceManager">Scl Namespace manager</param>
        private void AddDa(XmlElement doTypeElement, XmlElement doCacheElement, XmlNamespaceManager sclNamespaceManager)
        {
            // Only DAs that have both name and fc are cached, because the FC lookup needs both.
            foreach (XmlElement daInstance in doTypeElement.SelectNodes("ns:DA[@name][@fc]", sclNamespaceManager))
            {
                XmlElement daCache = doCacheElement.OwnerDocument.CreateElement("DA");
                doCacheElement.AppendChild(daCache);
                daCache.SetAttribute("name", doCacheElement.GetAttribute("name") + '.' + daInstance.GetAttribute("name"));
                daCache.SetAttribute("fc", daInstance.GetAttribute("fc"));
                if (daInstance.HasAttribute("desc"))
                {
                    daCache.SetAttribute("desc", daInstance.GetAttribute("desc"));
                }
            }

            // Sub data objects are resolved through their type and added again as DOs, with their
            // own DAs below.
            foreach (XmlElement sdoInstance in doTypeElement.SelectNodes("ns:SDO[@name][@type]", sclNamespaceManager))
            {
                XmlElement doCache = doCacheElement.OwnerDocument.CreateElement("DO");
                // SDOs are appended to the document root, not under their parent DO. This keeps
                // all DOs direct children of LN, so LoadCache's "DO[@name][@cdc]" and
                // "DO/DA[@desc]" queries also reach nested ones, named for example
                // "LD0.PTOC1.Str.sub".
                doCacheElement.OwnerDocument.DocumentElement.AppendChild(doCache);
                doCache.SetAttribute("name", doCacheElement.GetAttribute("name") + '.' + sdoInstance.GetAttribute("name"));
                // The type is looked up in the SCL document that owns the template, not in the
                // cache document. The recursive call below then handles SDOs nested at any depth.
                XmlElement doType = doTypeElement.OwnerDocument.SelectSingleNode("ns:SCL/ns:DataTypeTemplates/ns:DOType[@id='" + sdoInstance.GetAttribute("type") + "']", sclNamespaceManager) as XmlElement;
                doCache.SetAttribute("cdc", doType.GetAttribute("cdc"));
                if (doType.HasAttribute("desc"))
                {
                    doCache.SetAttribute("desc", doType.GetAttribute("desc"));
                }
                AddDa(doType, doCache, sclNamespaceManager);
            }
        }

        /// <summary>
        /// This function is used to create the namespace manager
        /// </summary>
        /// <param name="doc">Xmldocument </param>
        /// <returns>XmlNamespaceManager</returns>
        private XmlNamespaceManager CreateNamespaceManager(XmlDocument doc)
        {
            // XPath 1.0 cannot match a default namespace without a prefix, so the document's
            // default namespace is bound to "ns", the prefix every query here uses.
            string ns = GetDefaultNamespace(doc);
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            namespaceManager.AddNamespace("ns", ns);
            return namespaceManager;
        }
        /// <summary>
        /// This function is used to get the namespace
        /// </summary>
        /// <param name="doc">Xmldocument</param>
        /// <returns>NameSpace</returns>
        private string GetDefaultNamespace(XmlDocument doc)
        {
            // Skips the six characters of the first "xmlns=" in the serialized XML, then one more
            // for the opening double quote. For xmlns="X" the result is X, read up to the next
            // double quote.
            int nsStartIndex = doc.OuterXml.IndexOf("xmlns=") + "xmlns=".Length + 1;
            int nsEndIndex = doc.OuterXml.IndexOf('"', nsStartIndex);
            return doc.OuterXml.Substring(nsStartIndex, nsEndIndex - nsStartIndex);
        }

        /// <summary>
        /// This function is to delete the file from the path
        /// </summary>
        /// <param name="target_dir">target path</param>
        private void DeleteDirectory(string target_dir)
        {
            // Removes a directory tree by hand: first its files, then its subdirectories depth
            // first, then the directory itself.
            if (System.IO.Directory.Exists(target_dir))
            {
                string[] filePaths = System.IO.Directory.GetFiles(target_dir);
                string[] directoryPaths = System.IO.Directory.GetDirectories(target_dir);

                foreach (string filePath in filePaths)
                {
                    // File attributes are reset first because File.Delete refuses read-only files.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }
                foreach (string directoryPath in directoryPaths)
                {
                    DeleteDirectory(directoryPath);
                }
                // Non-recursive Directory.Delete requires an empty directory, which the loops
                // above make it.
                System.IO.Directory.Delete(target_dir, false);
            }
        }

        /// <summary>
        /// Reads the LN cache for the name in FC mode, then collects every DA name in it that
        /// starts with the given text. The result is in dictionary order, and empty when no key
        /// matches.
        /// </summary>
        public List<string> GetAllDaForDo(string doName, IPCMNavigatorStructureObject nso)
        {
            LoadCache(doName, nso, true);
            List<string> daList = new List<string>();
            foreach (string key in _daToFc.Keys)
            {
                if (key.StartsWith(doName))
                {
                    daList.Add(key);
                }
            }
            return daList;
        }

        public string GetFC(string name, IPCMNavigatorStructureObject nso)
        {
            LoadCache(name, nso, true);
            string[] nameElements = name.Split('.');
            // Tries the longest dotted prefix first, down to three segments. For example,
            // "LD0.PTOC1.Str.general.q" tries five segments, then finds "LD0.PTOC1.Str.general". A
            // name of two segments or fewer skips the loop and throws.
            for (int i = nameElements.Length; i > 2; i--)
            {
                string key = string.Join(".", nameElements, 0, i);
                if (_daToFc.ContainsKey(key))
                {
                    return _daToFc[key];
                }
            }
            throw new Exception("Unable to find FC for " + name);
        }
		/// <summary>
		/// Uses the same longest-prefix search as GetFC, but reads the description map. Missing
		/// descriptions give an empty string instead of an exception.
		/// </summary>
		public string GetDescriptionFromDAForCMTSignal(string name, IPCMNavigatorStructureObject nso)
        {
            LoadCache(name, nso, false);
            string[] nameElements = name.Split('.');
            for (int i = nameElements.Length; i > 2; i--)
            {
                string key = string.Join(".", nameElements, 0, i);
                if (_daToDesc.ContainsKey(key))
                {
                    return _daToDesc[key];
                }
            }
            return "";
        }

        /// <summary>
        /// This function is used to load cache for FIX.We have two cases one when we are call in FC and  the one when we call in description
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="nso">nso</param>
        /// <param name="loadFC">bool value to check whether we are going to the call FC</param>
        private void LoadCache(string name, IPCMNavigatorStructureObject nso, bool loadFC)
        {
            // Keeps the first two segments, the LN name used as the cache file name. For example,
            // "LD0.PTOC1.Str.general" gives "LD0.PTOC1". A name without a dot makes string.Join
            // throw ArgumentOutOfRangeException.
            string doName = string.Join(".", name.Split('.'), 0, 2);
            // Rereads only when the LN, the node or the mode changes. Calls that alternate between
            // FC and description lookups therefore reread the file every time.
            if (_loadedName != doName || nso.GuidValue != _loadedId || _loadedFC != loadFC)
            {
                string cachePath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), nso.PCMObjectType.Name), "Application Designs"), string.Format("{0}{1}{2}.xml", nso.GuidValue.ToString() + '_' + ConPackUtilities.GetParentNso(nso, DataStructureObjectType.FunctionInstance).Caption, Path.DirectorySeparatorChar, doName));
                // A missing file makes the whole cache be rebuilt from the application design file
                // with replace true. Errors from that rebuild are swallowed here.
                if (!File.Exists(cachePath))
                {
                    try
                    {
                        Load(ConPackUtilities.GetADFilePath(nso), nso, true);
                    }
                    catch
                    {
                    }
                    // Whether the rebuild worked is judged only by the file now existing.
                    // Otherwise the missing path is reported in an ApplicationException.
                    if (!File.Exists(cachePath))
                        throw new ApplicationException(string.Format("File {0} not found", cachePath));
                }

                XmlDocument cache = new XmlDocument();
                cache.Load(cachePath);
                // All three maps are recreated, so only the one belonging to the current mode
                // holds data afterwards.
                _doToCdcType = new Dictionary<string, string>();
                _daToFc = new Dictionary<string, string>();
                _daToDesc = new Dictionary<string, string>();
                // Dictionary.Add throws ArgumentException when the cache has the same DO or DA
                // name twice.
                if (loadFC)
                {
                    foreach (XmlElement doElement in cache.DocumentElement.SelectNodes("DO[@name][@cdc]"))
                    {
                        _doToCdcType.Add(doElement.GetAttribute("name"), doElement.GetAttribute("cdc"));
                        foreach (XmlElement daElement in doElement.SelectNodes("DA[@name][@fc]"))
                        {
                            _daToFc.Add(daElement.GetAttribute("name"), daElement.GetAttribute("fc"));
                        }
                    }
                }
                else
                {
                    // In description mode, only DAs with a desc attribute are read, including
                    // those of flattened SDOs.
                    foreach (XmlElement daElement in cache.DocumentElement.SelectNodes("DO/DA[@desc]"))
                    {
                        _daToDesc.Add(daElement.GetAttribute("name"), daElement.GetAttribute("desc"));
                    }
                }


                // The loaded key is recorded only after the file has been read, so a failure above
                // leaves the old key in place and the next call tries again.
                _loadedId = nso.GuidValue;
                _loadedName = doName;
                _loadedFC = loadFC;
            }
        }
    }

    /// <summary>
    /// Holds a display node type and its function block types behind the IDisplayNodeType
    /// interface.
    /// </summary>
    public class DisplayNodeType : DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IDisplayNodeType
    {
        private string _name;
        private Guid _typeObjectId;
        private string _description;
        private DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData _typeData;
        private DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.LHMINodeType _nodeType;
        private System.Collections.ArrayList _functionBlockTypes = new System.Collections.ArrayList();
        private bool _isINameEditable;

        public DisplayNodeType(PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData typeData, string typeObjectId, string name, string description, PCMInterfaces.CDSInterfaces.TypeData.LHMINodeType nodeType, bool isINameEditable)
        {
            _typeData = typeData;
            // typeObjectId must be a valid GUID string; otherwise the Guid constructor throws
            // FormatException.
            _typeObjectId = new Guid(typeObjectId);
            _name = name;
            _description = description;
            _nodeType = nodeType;
            _isINameEditable = isINameEditable;
        }

        #region IDisplayNodeTypes Members

        public DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType[] FunctionTypes
        {
            // ArrayList.ToArray builds a new typed array on every read, in the order the items
            // were added.
            get { return (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType[])_functionBlockTypes.ToArray(typeof(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType)); }
        }

        public PCMInterfaces.CDSInterfaces.TypeData.LHMINodeType Type
        {
            get { return _nodeType; }
        }

        #endregion

        #region ICDSTypeDescriptor Members

        public string Description
        {
            get { return _description; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Returns the same value as Name, because both read _name.
        /// </summary>
        public string InternalTypeName
        {
            get { return _name; }
        }

        public DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData TypeData
        {
            get { return _typeData; }
        }

        public Guid TypeObjectId
        {
            get { return _typeObjectId; }
        }

        public bool IsNameEditable
        {
            get { return _isINameEditable; }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Appends with no duplicate check; the order of calls sets the order of FunctionTypes.
        /// </summary>
        public void AddFunctionBlockTypes(PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType fbType)
        {
            _functionBlockTypes.Add(fbType);
        }

        #endregion
    }


}
