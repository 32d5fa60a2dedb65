/*
 * Keeps a folder of cache files, one per function, next to an application design file, and returns
 * the cache file path for one navigator object. The constructor works out the design file path,
 * flags for older ConPack releases and for the monitoring menu fix, and the cache folder path.
 * GetParameterCacheFilepath builds the expected file name from the object's FunctionID and
 * rebuilds the whole cache once if the folder is missing or empty. A rebuild loads the design file
 * through SclDocument, pairs each Function object with the FunctionGroup of the same name and
 * writes one file per function, named by its guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.PCM.PCMInterfaces;
using System.IO;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class PSTCacheManager
    {
        /// <summary>
        /// Full path of the design file; its folder and the start of its name decide where the
        /// cache folder lives.
        /// </summary>
        readonly string appDesignFilepath;
        readonly string cacheRootDirectory;
        private readonly IPCMNavigatorStructureObject nso;
        /// <summary>
        /// Stays null until IsCacheDirectoryEmpty first runs; after that the first answer is reused
        /// for the life of this instance, even if files are written later.
        /// </summary>
        private bool? isCacheDirEmpty;
        /// <summary>
        /// Set when the major number of the IED's ConPackRevision is below 3; it makes
        /// GetFunctionIdAndRevision switch one function ID to another.
        /// </summary>
        private bool isOldConnPack = false;
        private bool isHWMonFixRequired = true;

        public PSTCacheManager(IPCMNavigatorStructureObject nso)
        {
            if (null == nso)
            {
                new ArgumentNullException("nso");
            }
            appDesignFilepath = ConPackUtilities.GetADFilePath(nso);
            IPCMNavigatorStructureObject iedNso = ConPackUtilities.GetParentIEDNso(nso);
            if (null != iedNso && iedNso.Dso.HasProperty("ConPackRevision"))
            {
                // Only the part before the first dot is parsed. For example, "2.5" gives 2, which
                // is below 3 and marks an older ConPack, while "3.0" gives 3 and does not. A major
                // part that is not a number makes Int32.Parse throw out of the constructor.
                int conPackReleaseRev = Int32.Parse(iedNso.Dso.GetPropertyValue("ConPackRevision").ToString().Split('.')[0]);
                if (conPackReleaseRev < 3)
                {
                    isOldConnPack = true;
                }
            }
            this.isHWMonFixRequired = ConPackUtilities.IsRequiredToFixMonitoringMenu(iedNso);
            cacheRootDirectory = GetCacheRootDir();
            isCacheDirEmpty = null;
            this.nso = nso;
        }

        private string GetCacheRootDir()
        {
            // For a design file named Station_Bay1_Design.xml, the parts are Station, Bay1 and
            // Design, which gives a sibling folder Station_Bay1_PST. A name with no underscore
            // leaves only one part, and reading the second part then throws.
            string dirPath = Path.GetDirectoryName(appDesignFilepath);
            string filenameRoot = Path.GetFileNameWithoutExtension(appDesignFilepath);
            string[] filenameParts = filenameRoot.Split('_');
            string cacheDirname = filenameParts[0] + "_" + filenameParts[1] + "_PST";

            string cacheDirPath = Path.Combine(dirPath, cacheDirname);
 
            return cacheDirPath;
        }

        public string GetParameterCacheFilepath()
        {
            string cacheFilepath = null;

            try
            {
                // There are three cases. If the file exists, it is returned and the folder is not
                // checked. If the file is missing and the folder is absent or empty, the cache is
                // built once and the file is checked again. If the file is missing but the folder
                // holds files, nothing is rebuilt and the failure is reported. Every failure
                // returns an empty string, not null.
                cacheFilepath = GetCacheFilePath();
                if (!File.Exists(cacheFilepath) && IsCacheDirectoryEmpty)
                {
                    CreateParameterCache();

                    if (!File.Exists(cacheFilepath))
                    {
                        LogFailure();

                        cacheFilepath = string.Empty;
                    }
                }
                else if (!File.Exists(cacheFilepath) && !IsCacheDirectoryEmpty)
                {
                    LogFailure();

                    cacheFilepath = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from a missing FunctionID, a malformed design file or file access all
                // end here, so callers see only the empty string.
                cacheFilepath = string.Empty;

                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("An exception occured when creating the PST cache: " + ex.Message + ex.StackTrace, DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }


            return cacheFilepath;
        }

        private void LogFailure()
        {
            new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("TPC - Function \"" + nso.Caption + "\" doesn't have a cache file!",
                DRAVEVIO.PCM.Utility.Logging.Category.Error);
        }

        private bool IsCacheDirectoryEmpty
        {
            get
            {
                // The folder is checked only once per instance: a missing folder counts as empty,
                // and any file or subfolder makes it non-empty.
                if (!isCacheDirEmpty.HasValue)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(cacheRootDirectory);

                    if (!dirInfo.Exists)
                    {
                        isCacheDirEmpty = true;
                    }
                    else
                    {
                        isCacheDirEmpty = (dirInfo.GetFileSystemInfos().Length) == 0;
                    }

                }

                return isCacheDirEmpty.Value;
            }
        }

        private void CreateParameterCache()
        {
            if(!Directory.Exists(cacheRootDirectory))
            {
                Directory.CreateDirectory(cacheRootDirectory); 
            }
            // The design file is loaded through SclDocument so that the ns and commonSA prefixes
            // in the XPath queries below resolve to the file's own namespaces.
            SclDocument doc = SclDocument.Load(appDesignFilepath);

            // Find commonSA Object lists
            System.Xml.XmlNode commonSaObjectsNode = doc.SelectSingleNode("ns:SCL/ns:IED/ns:Private[@type='DRAVEVIO_CommonSA_FBDescription']/commonSA:SAObjects");

            // Create Mappings for Function/FunctionGroup
            Dictionary<string, System.Xml.XmlNode> functionGroupMappings = CreateFunctionGroupMappings(commonSaObjectsNode, doc);

            // Create Cache Files
            CreateCacheFiles(commonSaObjectsNode, doc, functionGroupMappings);
        }

        private void CreateCacheFiles(System.Xml.XmlNode commonSaObjectsNode, SclDocument doc, Dictionary<string, System.Xml.XmlNode> functionGroupMappings)
        {
            // Only Object elements whose type is Function are cached. A function with no Name text
            // is skipped. A function whose name has no FunctionGroup of the same name stops the
            // build with an XmlException, and files already written stay in place.
            System.Xml.XmlNodeList functionNodes = doc.SelectNodes(commonSaObjectsNode, "commonSA:Object[@type='Function']");

            foreach (System.Xml.XmlNode functionNode in functionNodes)
            {
                System.Xml.XmlNode fbNode = doc.SelectSingleNode(functionNode, "commonSA:Name/text()");
                if (null != fbNode)
                {
                    System.Xml.XmlNode parentFunctionGroup;
                    if (!functionGroupMappings.TryGetValue(fbNode.Value, out parentFunctionGroup))
                    {
                        throw new System.Xml.XmlException("FunctionGroup node not found for function " + fbNode.Value + ".");
                    }
                    SaveCacheFile(functionNode, parentFunctionGroup, doc);
                }
            }
        }

        private void SaveCacheFile(System.Xml.XmlNode functionNode, System.Xml.XmlNode functionGroupNode, SclDocument doc)
        {
            // Each cache file is a new document whose root is a commonSA CacheDocument element
            // holding deep copies of the function node and its group node; ImportNode is needed
            // because a node cannot be appended to a different document.
            System.Xml.XmlDocument cacheDoc = new System.Xml.XmlDocument();

            // Create Wrapper element
            System.Xml.XmlElement root = cacheDoc.CreateElement("commonSA", "CacheDocument", doc.GetNamespaceUri("commonSA"));
            cacheDoc.AppendChild(root);

            // Copy function node into document
            root.AppendChild(root.OwnerDocument.ImportNode(functionNode, true));
            // Copy functionGroup node into document
            root.AppendChild(root.OwnerDocument.ImportNode(functionGroupNode, true));

            string cacheFilename = GetFilenameFromNode(functionNode, doc);
            // The file is saved under the bare guid with no extension, which matches the path
            // GetCacheFilePath builds; an existing file with that name is overwritten.
            cacheDoc.Save(Path.Combine(cacheRootDirectory, cacheFilename));
        }

        private string GetFilenameFromNode(System.Xml.XmlNode functionNode, SclDocument doc)
        {
            // The function's commonSA Node child must carry both a guid and an fbRevision
            // attribute, or an XmlException is raised; only the guid becomes the file name.
            System.Xml.XmlNode commonElementNode = doc.SelectSingleNode(functionNode, "commonSA:Node");

            string functionId = string.Empty;
            if (null != commonElementNode.Attributes["guid"])
            {
                functionId = commonElementNode.Attributes["guid"].Value;
            }
            else
            {
                throw new System.Xml.XmlException("Function node in commonSA namespace is missing a \"guid\" attribute.");
            }

            string functionRev = string.Empty;
            if (null != commonElementNode.Attributes["fbRevision"])
            {
                functionRev = commonElementNode.Attributes["fbRevision"].Value;
            }
            else
            {
                throw new System.Xml.XmlException("Function node in commonSA namespace is missing a \"fbRevision\" attribute.");
            }

            return functionId;
        }

        /// <returns>Dictionary containing the FunctionGroup nodes as values and the mapped Function nodes Names as keys</returns>
        private Dictionary<string, System.Xml.XmlNode> CreateFunctionGroupMappings(System.Xml.XmlNode commonSaObjectsNode, SclDocument doc)
        {
            // Keys are the Name text of each FunctionGroup object. When two groups share a name,
            // the first one is kept and later ones are ignored, and groups with no Name are
            // skipped.
            Dictionary<string, System.Xml.XmlNode> functionMappings = new Dictionary<string, System.Xml.XmlNode>();

            System.Xml.XmlNodeList functionGroupNodes = doc.SelectNodes(commonSaObjectsNode, "commonSA:Object[@type='FunctionGroup']");
            foreach (System.Xml.XmlNode functionGroupNode in functionGroupNodes)
            {
                System.Xml.XmlNode functionNameNode = doc.SelectSingleNode(functionGroupNode, "commonSA:Name/text()");
                try
                {
                    if (null != functionNameNode && !functionMappings.ContainsKey(functionNameNode.Value))
                    {
                        functionMappings.Add(functionNameNode.Value, functionGroupNode);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return functionMappings;
        }

        private string GetCacheFilePath()
        {
            string functionId;
            string functionRevision;
            GetFunctionIdAndRevision(out functionId, out functionRevision);
            string filenameExtension = functionId;
            string filepath = Path.Combine(cacheRootDirectory, filenameExtension);

            return filepath;
        }

        private void GetFunctionIdAndRevision(out string functionId, out string functionRevision)
        {
            // The ID is adjusted in a fixed order. First, the monitoring menu fix swaps two
            // specific IDs for other IDs. Next, older ConPack releases swap one more ID, using a
            // case-insensitive comparison. Last, any temporary guid mapped from the resulting ID
            // replaces it.
            if (nso.Dso.HasProperty("FunctionID"))
            {
                functionId = (string)nso.Dso.GetPropertyValue("FunctionID");
                if (this.isHWMonFixRequired)
                {
                    if (functionId.Equals(@"fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77b"))
                    {
                        functionId = @"fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a";
                    }
                    else if (functionId.Equals(@"c7ee2203-c65b-48e1-af21-051aa98faa5b"))
                    {
                        functionId = @"c7ee2203-c65b-48e1-af21-051aa98faa5c";
                    }
                }
                if (isOldConnPack)
                {
                    // Older ConPack releases use the other version of this function.
                    if (string.Compare(functionId, "0a60e4a7-17be-4af0-aec9-66fb493a06c6", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {

                        functionId = @"d487d9ed-aff5-4305-9986-59066d538113";
                    }
                }
                // A new manager is built on every call, so the IED's guidPairs property is read
                // again each time; an empty result means no mapping, and the ID is kept.
                TempGuidStorageManager tempGuidMngr = new TempGuidStorageManager(nso);

                string newGuid = tempGuidMngr.GetTempGuid(functionId);
                if (newGuid != string.Empty)
                {
                    functionId = newGuid;
                }
            }
            else
            {
                functionId = null;
            }

            if (nso.Dso.HasProperty("FunctionRevision"))
            {
                functionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision");
            }
            else
            {
                // A missing revision becomes an empty string and does not trigger the exception
                // below; only a missing or empty ID does.
                functionRevision = string.Empty;
            }


            if (string.IsNullOrEmpty(functionId))
            {
                throw new InvalidOperationException("Function NSO is missing function ID or revision");
            }
        }

        public void RemoveCacheFiles()
        {
            try
            {
                // The recursive delete removes every cache file and the folder itself, and
                // failures are reported instead of thrown. The stored emptiness flag is not reset
                // here, so this instance keeps its earlier answer.
                if (Directory.Exists(cacheRootDirectory))
                {
                    DirectoryInfo dir = new DirectoryInfo(cacheRootDirectory);
                    dir.Delete(true);
                }
            }
            catch (Exception ex)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Failed to remove the files from the PST cache." + ex.Message + ex.StackTrace, DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }
        }
    }
}
