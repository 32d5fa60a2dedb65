/*
 * Reads a configuration XML located two directories above the running assembly. For each object
 * type listed under each supported device family, it loads the assembly named in the matching
 * AssemblyDetails entry and constructs the type by reflection. Constructor arguments come from the
 * XML node, the family name, the base folder and the current thread culture. An exception stops
 * loading and leaves a warning message, and the instances built so far are returned.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypesFactory
{
    
    public class COUGARObjectTypeFactory : IPCMObjectTypeFactory, IDisposable
    {
        #region IPCMObjectTypeFactory Members

        public IPCMObjectType[] GetObjectTypes()
        {
            List<IPCMObjectType> instances = new List<IPCMObjectType>();
            string assemblyName = string.Empty;
            string assemblyVersion = string.Empty;
            string culture = string.Empty;
            string publicKeyToken = string.Empty;
            // Declared outside the try so the catch can name the object type that was being loaded
            // when the failure happened.
            string objectTypeName = string.Empty;
            
            try
            {
                string ref601Location = GetREF601Location();
                string iedFamily = string.Empty;
                string currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                //Load the xml Document
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Path.Combine(ref601Location, @"ConnPackConfigV01.xml"));

                XmlNodeList iedFamilyNodesList = xmlDoc.SelectNodes("//ConnPackConfig//SupportedIEDs//Family");
                foreach (XmlNode iedFamilyNode in iedFamilyNodesList)
                {
                    // Each child of a Family node is treated as an object type; a missing Name,
                    // Path or Icon attribute throws and ends the whole load.
                    iedFamily = iedFamilyNode.Attributes["Name"].Value;
                    foreach (XmlNode objectTypeNode in iedFamilyNode.ChildNodes)
                    {
                        // The six values are passed by position to the object type's constructor,
                        // so their order must match its parameter list: name, path, base folder,
                        // family, icon, culture.
                        object[] param = new object[6];
                        param[0] = objectTypeNode.Attributes["Name"].Value;
                        param[1] = objectTypeNode.Attributes["Path"].Value;
                        param[2] = ref601Location;
                        param[3] = iedFamily;
                        param[4] = objectTypeNode.Attributes["Icon"].Value;
                        param[5] = currentCulture;

                        objectTypeName = param[0].ToString();

                        // The object type name is spliced into the XPath to find the
                        // AssemblyDetails entry whose Type equals it; if none matches, the node is
                        // null and reading its attributes throws.
                        XmlNode assemblyDetails = xmlDoc.SelectSingleNode("//ConnPackConfig//ObjectTypes//AssemblyDetails[@Type = '" + objectTypeName + "']");
                        assemblyName = assemblyDetails.Attributes["AssemblyName"].Value;
                        assemblyVersion = assemblyDetails.Attributes["AssemblyVersion"].Value;
                        culture = assemblyDetails.Attributes["Culture"].Value;
                        publicKeyToken = assemblyDetails.Attributes["PublicKeyToken"].Value;

                        // AssemblyName holds two comma-separated parts: the first is the
                        // assembly's simple name, combined here with version, culture and key
                        // token into a full display name, and the second is the full type name;
                        // for example "Lib,Lib.Sensor" loads Lib and creates Lib.Sensor.
                        Assembly objectTypeAssembly = Assembly.Load(assemblyName.Split(',')[0] + ",Version=" + assemblyVersion + ",Culture=" + culture + ",PublicKeyToken=" + publicKeyToken);
                        // ignoreCase is false, so the type name must match its case exactly.
                        IPCMObjectType objectType = (IPCMObjectType)objectTypeAssembly.CreateInstance(assemblyName.Split(',')[1], false, BindingFlags.Default, null, param, null, null);
                        instances.Add(objectType);
                    }
                }
            }
            catch (Exception)
            {
                // Because the try wraps both loops, one failure abandons every remaining type and
                // family.
                new PCMToolMessage("Could not load " + objectTypeName + " Object Type", Category.Warring);
            }

            return instances.ToArray();
        }


        #endregion
        #region IDisposable Members


        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion


        /// <summary>
        /// Climbs two directory levels from the executing assembly's folder, so an assembly in
        /// root\x\y gives root.
        /// </summary>
        private string GetREF601Location()
        {
            string runningLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.GetDirectoryName(Path.GetDirectoryName(runningLocation));
        }
    }
}
