/*
 * Reads application settings from resource.xml in a given directory into private fields, exposes
 * them as properties, and writes selected changes back to that file. loadConfig fills most fields
 * at once, including the product link, which it reads from a separate file. loadPXEXmlFile and
 * checkOSForPXE fill the PXE-related fields. All lookups go through FindChildNode and
 * FindChildNodeValue, which search only direct children of a node by exact name. Each write method
 * reloads the file from disk, edits the in-memory document and overwrites the file, so it does not
 * depend on an earlier load.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DemoUI
{
    public class LoadingConfig
    {
        /// <summary>
        /// Set from the FirstLaunch node by loadConfig; clearFirstLaunch also sets it to true when
        /// it resets the stored flag.
        /// </summary>
        private bool firstLaunch;
        private string vendorName;
        private string productName;
        private string managementAgentName;
        private string storageServerTypeName;
        private string majorVersion;
        private string buildNum;
        private string hostName;
        private string helpFileName;
        private string productLink;
        /// <summary>
        /// Falls back to en-US when the Language node is absent, and is replaced by the lang
        /// attribute of DisableMultiLang when that attribute exists.
        /// </summary>
        private string languageName;
        /// <summary>
        /// Null until loadPXEXmlFile finds PXEConfig.xml.
        /// </summary>
        private string systemMirrorID;
        private string storageServerUser;
        private string storageServerPassword;
        /// <summary>
        /// False until checkOSForPXE runs.
        /// </summary>
        private bool isPXESupportOS;
        private bool isMultiLanguage;

        public LoadingConfig()
        {
        }

        public void loadConfig(String path)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources such as DTDs referenced by the file are not
            // fetched during Load.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Path.Combine(path, "resource.xml"));
            // The indexer returns the document element only if it is named root, otherwise null.
            XmlNode parentNode = xmlDoc["root"];

            //Start checking FirstLaunchFlag
            String firstFlag = FindChildNodeValue("FirstLaunch", parentNode);
            // Only the exact text true turns the flag on; True or TRUE leave it false.
            if (firstFlag.Equals("true"))
            {
                firstLaunch = true;
            }
            else
            {
                firstLaunch = false;
            }

            //Start checking language mode 
            languageName = FindChildNodeValue("Language", parentNode);
            if (languageName == null)
            {
                languageName = "en-US";
            }

            vendorName = FindChildNodeValue("VendorName", parentNode);
            productName = FindChildNodeValue("ProductName", parentNode);
            managementAgentName = FindChildNodeValue("ManagementAgentName", parentNode);
            storageServerTypeName = FindChildNodeValue("StorageServerTypeName", parentNode);
            majorVersion = FindChildNodeValue("MajorVersion", parentNode);
            buildNum = FindChildNodeValue("BuildNumber", parentNode);
            helpFileName = FindChildNodeValue("HelpFileName", parentNode);
            hostName = FindChildNodeValue("HostName", parentNode);
            // The account the storage servers accept for login and the login check.
            storageServerUser = FindChildNodeValue("StorageServerUser", parentNode);
            storageServerPassword = FindChildNodeValue("StorageServerPassword", parentNode);
            // The link comes from a plain text file named Link beside resource.xml, not from the
            // XML itself.
            productLink = getProductLink(path, "Link");

            // DisableMultiLang turns multi-language mode off only when it carries a lang
            // attribute, whose value then replaces the Language setting; for example
            // <DisableMultiLang lang="de-DE"/> gives isMultiLanguage false and languageName de-DE,
            // while a bare <DisableMultiLang/> leaves multi-language on.
            XmlNode xmlNode = FindChildNode("DisableMultiLang", parentNode);
            if (xmlNode == null)
            {
                isMultiLanguage = true;
            }
            else
            {
                XmlAttribute attr = xmlNode.Attributes["lang"];

                if (attr == null)
                {
                    isMultiLanguage = true;
                }
                else
                {
                    isMultiLanguage = false;
                    languageName = attr.Value;
                }
            }
        }

        //Getting the product link content
        private String getProductLink(String path, string fileName)
        {
            String content = "";
            string filePath = Path.Combine(path, fileName);
            // Only the first line is kept; an empty file makes ReadLine return null, so the result
            // is null rather than the empty string returned for a missing file.
            if (File.Exists(filePath))
            {
                using (StreamReader streamReader = new StreamReader(filePath))
                {
                    content = streamReader.ReadLine();
                }
            }
            else
            {
                return content;
            }

            return content;
        }

        public void loadPXEXmlFile(String path)
        {
            // A missing PXEConfig.xml resets the ID to null instead of keeping a value from an
            // earlier call.
            if (File.Exists(Path.Combine(path, "PXEConfig.xml")))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(Path.Combine(path, "PXEConfig.xml"));
                XmlNode parentNode = xmlDoc["PXEConfig"];
                // Reads an element named SystemMirrorID, so createPXEconfigFile must be given that
                // name as nodeName for its output to be read back here.
                systemMirrorID = FindChildNodeValue("SystemMirrorID", parentNode);
            }
            else
            {
                systemMirrorID = null;
            }
        }

        /// <summary>
        /// Walks only direct children in document order with a case-sensitive name comparison,
        /// returning the first match or null.
        /// </summary>
        private XmlNode FindChildNode(String name, XmlNode parentNode)
        {
            XmlNode returnNode = null;
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (node.Name == name)
                {
                    returnNode = node;
                    break;
                }
            }
            return returnNode;
        }

        private string FindChildNodeValue(String name, XmlNode parentNode)
        {
            String returnStr = null;
            XmlNode xmlNode = FindChildNode(name, parentNode);
            if (xmlNode != null)
            {
                // InnerText joins all descendant text, so an existing but empty element yields the
                // empty string, which callers can tell apart from null for a missing element.
                returnStr = xmlNode.InnerText;
            }
            return returnStr;
        }

        public void checkOSForPXE()
        {
            DsApiStructure.OSVERSIONINFOEX osVersionInfo = new DsApiStructure.OSVERSIONINFOEX();
            // The structure records its own marshalled size before being passed by reference to
            // DsApiWrapper.GetVersionEx.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(osVersionInfo);

            //Getting the OS verison information
            bool hasVersionInfo = DsApiWrapper.GetVersionEx(ref osVersionInfo);
            if (hasVersionInfo)
            {
                // A major version of 5 gives true; 6 or higher, or a failed query, gives false.
                if (osVersionInfo.dwMajorVersion >= 6)
                {
                    isPXESupportOS = false;
                }
                else
                {
                    isPXESupportOS = true;
                }
            }
            else
            {
                isPXESupportOS = false;
            }
        }

        /// <summary>
        /// Creating the PXEConfig xml
        /// </summary>
        public void createPXEconfigFile(String mirrorDiskKey, String path, String nodeName)
        {
            //To create the XML document
            XmlTextWriter writer = new XmlTextWriter(Path.Combine(path, "PXEConfig.xml"), Encoding.UTF8);
            // The writer creates or overwrites PXEConfig.xml in path; the output holds a
            // declaration, a PXEConfig root and one child named nodeName whose text is
            // mirrorDiskKey.
            writer.Formatting = Formatting.Indented;
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement root = xmlDoc.CreateElement("PXEConfig");
            // DocumentElement is still null here, so InsertBefore appends the declaration, placing
            // it ahead of the root appended next.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);

            XmlElement id = xmlDoc.CreateElement(nodeName);
            id.InnerText = mirrorDiskKey;
            root.AppendChild(id);
            xmlDoc.WriteTo(writer);
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Save the launching flag after the first launch up
        /// </summary>
        public void clearFirstLaunch(String path)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Path.Combine(path, "resource.xml"));
            XmlNode parentNode = xmlDoc["root"];
            // The flag is taken from the first child of root, not looked up by name, so
            // FirstLaunch must stay the first child, with no comment or other node before it.
            parentNode = parentNode.FirstChild;
            // The file is rewritten only while the stored flag reads true, so later calls leave it
            // untouched; on that one call the in-memory flag becomes true, marking this launch as
            // the first.
            if (parentNode.InnerText.Equals("true"))
            {
                firstLaunch = true;
                parentNode.InnerText = "false";
                XmlTextWriter writer = new XmlTextWriter(Path.Combine(path, "resource.xml"), Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                xmlDoc.WriteTo(writer);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// To add the new hostname into the xml file and save back
        /// </summary>
        public void setHostName(String HostName, String path, String nodeName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Path.Combine(path, "resource.xml"));
            XmlNode parentNode = xmlDoc["root"];
            // An existing element with empty text gives the empty string rather than null, so it
            // is updated instead of duplicated.
            String value = FindChildNodeValue(nodeName, parentNode);
            if (value == null)
            {
                //Find the child node was null and add one
                XmlElement nameElement = xmlDoc.CreateElement(nodeName);
                nameElement.InnerText = HostName;
                // A new element goes at the end of root, after any existing children.
                parentNode.AppendChild(nameElement);
            }
            else
            {
                //Finding the child node and setting innerText
                foreach (XmlNode node in parentNode.ChildNodes)
                {
                    // The existence check above matched nodeName exactly, and an exact match also
                    // matches after lowercasing, so this loop always finds a node when value is
                    // non-null.
                    if (node.Name.ToLower() == nodeName.ToLower())
                    {
                        node.InnerText = HostName;
                        break;
                    }
                }
            }
            
            //To save back the xml file
            {
                // The file is rewritten on every call, even when the stored value already equals
                // HostName.
                XmlTextWriter writer = new XmlTextWriter(Path.Combine(path, "resource.xml"), Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                xmlDoc.WriteTo(writer);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Unlike the other methods, path here is the full file path, not a directory; any
        /// exception from the delete is swallowed, so the caller gets no sign of failure.
        /// </summary>
        public void deleteXMLfile(String path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Represents the first launch flag
        /// </summary>
        public bool IsFirstLaunch
        {
            set
            {
                this.firstLaunch = value;
            }
            get
            {
                return firstLaunch;
            }
        }

        /// <summary>
        /// Represents the vendor name 
        /// </summary>
        public String VendorName
        {
            set
            {
                this.vendorName = value;
            }
            get
            {
                return vendorName;
            }
        }

        /// <summary>
        /// Represents the product name 
        /// </summary>
        public String ProductName
        {
            set
            {
                this.productName = value;
            }
            get
            {
                return productName;
            }
        }

        /// <summary>
        /// Represents the management agent name 
        /// </summary>
        public String ManagementAgentName
        {
            set
            {
                this.managementAgentName = value;
            }
            get
            {
                return managementAgentName;
            }
        }

        /// <summary>
        /// Represents the language name 
        /// </summary>
        public String SaveLanguage
        {
            // Wraps languageName, the value chosen by loadConfig; setting it changes only memory,
            // not resource.xml.
            set
            {
                this.languageName = value;
            }
            get
            {
                return this.languageName;
            }
        }

        /// <summary>
        /// Represents the storage server type name 
        /// </summary>
        public String StorageServerTypeName
        {
            set
            {
                this.storageServerTypeName = value;
            }
            get
            {
                return storageServerTypeName;
            }
        }

        /// <summary>
        /// Represents the build number 
        /// </summary>
        public String BuildNum
        {
            set
            {
                this.buildNum = value;
            }
            get
            {
                return buildNum;
            }
        }

        /// <summary>
        /// check the OS verison for supporting PXE OS or not
        /// </summary>
        public bool SupportPXEOS
        {
            // Stays false until checkOSForPXE has run.
            get
            {
                return this.isPXESupportOS;
            }
        }

        public String HostName
        {
            // Setting this changes only memory; setHostName is what stores a host name in
            // resource.xml.
            set
            {
                this.hostName = value;
            }
            get
            {
                return this.hostName;
            }
        }

        /// <summary>
        /// Represents the major version 
        /// </summary>
        public String MajorVersion
        {
            set
            {
                this.majorVersion = value;
            }
            get
            {
                return majorVersion;
            }
        }

        /// <summary>
        /// Represents the help file name
        /// </summary>
        public String HelpFileName
        {
            set
            {
                this.helpFileName = value;
            }
            get
            {
                return helpFileName;
            }
        }

        public bool MultiLanguage
        {
            get
            {
                // False before loadConfig runs, because the field starts false; after loading it
                // is true unless DisableMultiLang carries a lang attribute.
                return this.isMultiLanguage;
            }
        }

        public string SystemMirrorDiskID
        {
            get
            {
                // Null before loadPXEXmlFile runs, or when PXEConfig.xml was missing or lacked a
                // SystemMirrorID element.
                return this.systemMirrorID;
            }
        }

        public string ProductLink
        {
            get
            {
                return this.productLink;
            }
        }

        public string StorageServerUser
        {
            get
            {
                // Null when resource.xml has no StorageServerUser element or loadConfig has not
                // run.
                return this.storageServerUser;
            }
        }

        public string StorageServerPassword
        {
            get
            {
                return this.storageServerPassword;
            }
        }
    }
}
