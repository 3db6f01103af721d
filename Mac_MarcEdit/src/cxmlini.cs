/*
 * Reads, writes and removes single text settings in small XML files. Each call loads the whole
 * file, acts on the node at root/parent/node and saves the file back. GetSettings, SaveSettings
 * and DeleteSettings work under the root appsettings. The Batch methods work under mebatch_db,
 * where a parent may carry an attribute predicate. The settings methods share no state and return
 * false on a missing file or any exception, while isXMLValid keeps its error text in a static
 * field read through XMLException.
 */
using System;
using System.IO;
using System.Xml;

namespace Mac_MarcEdit
{
    public static class cxmlini
    {
        #region "Base functions"

        #region "Local GetSettings (mebatch)"
        /// <summary>
        /// Returns true whenever the node is found, even with empty text. It returns false with
        /// sdefault in sReturn when the file is missing, will not parse or lacks the node. Example:
        /// with &lt;appsettings&gt;&lt;main&gt;&lt;font/&gt;&lt;/main&gt;&lt;/appsettings&gt;,
        /// asking for main/font gives sdefault and true.
        /// </summary>
        public static bool GetSettings(string sPath, string sParent, string sNode, string sdefault, ref string sReturn)
        {
            //Gets setting frome Configuration files

            XmlDocument oDoc = new XmlDocument();
            // With no resolver, the loader fetches no external DTD or entity that the file
            // references.
            oDoc.XmlResolver = null;
            XmlNode oNode;
            if (sPath.Length == 0 | File.Exists(sPath) == false)
            {
                sReturn = sdefault;
                return false;
            }
            try
            {
                oDoc.Load(sPath);
                // The path is plain concatenation, so sParent and sNode are read as XPath steps. A
                // missing node yields null and the next line throws, which the catch turns into
                // the default.
                oNode = oDoc.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
                sReturn = oNode.InnerText;

                if (sReturn.Length == 0)
                {
                    sReturn = sdefault;
                }
                return true;
            }
            catch
            {
                sReturn = sdefault;
                return false;
            }
        }
        #endregion

        #region "Local Save Config (mebatch)"
        /// <summary>
        /// Sets the text of appsettings/sParent/sNode and creates a missing parent and child. Any
        /// exception returns false before the save, so the file stays as it was.
        /// </summary>
        public static bool SaveSettings(string sPath, string sParent, string sNode, string sValue)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.XmlResolver = null;
            XmlNode oNode;
            XmlElement oElParent;
            XmlElement oElNode;
            XmlText oTextnode;
            
            if (sPath.Length == 0 | File.Exists(sPath) == false)
            {
                return false;
            }

            try
            {
                oDoc.Load(sPath);          
                oNode = oDoc.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);

                //Check if node exists
                if (oNode == null)
                {
                    //Check if Parent Exists
                    oNode = oDoc.SelectSingleNode("/appsettings/" + sParent);
                    if (oNode == null)
                    {
                        //If Parent doesn't exist then create both.
                        oElParent = oDoc.CreateElement(sParent);
                        oElNode = oDoc.CreateElement(sNode);
                        oTextnode = oDoc.CreateTextNode(sValue);
                        // An absolute XPath from DocumentElement starts at the document root, so
                        // this finds the root only when it is named appsettings. Otherwise the
                        // append throws into the catch.
                        oDoc.DocumentElement.SelectSingleNode("/appsettings").AppendChild(oElParent);
                        oDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).AppendChild(oElNode);
                        // LastChild is the element appended just above, so the text lands in the
                        // new node.
                        oDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).LastChild.AppendChild(oTextnode);
                        oDoc.Save(sPath);
                    }
                    else
                    {
                        //If Parent exists just create the node.
                        oElNode = oDoc.CreateElement(sNode);
                        oTextnode = oDoc.CreateTextNode(sValue);
                        oDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).AppendChild(oElNode);
                        oDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).LastChild.AppendChild(oTextnode);
                        oDoc.Save(sPath);
                    }
                }
                else
                {
                    //Save element Value
                    oNode.InnerText = sValue;
                    // InnerText was replaced with one text node just before this save, so any
                    // elements nested in the node are gone.
                    oDoc.Save(sPath);
                }
                return true;
            }
            catch
            {
                return false;
            }

        }
        #endregion

        #region "Local Save Config (mebatch)"
        /// <summary>
        /// Removes the first element matching appsettings/sParent/sNode and saves. A missing node
        /// or parent makes RemoveChild throw, which returns false with the file unchanged.
        /// </summary>
        public static bool DeleteSettings(string sPath, string sParent, string sNode)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.XmlResolver = null;
            XmlNode oNode;

            if (sPath.Length == 0 | File.Exists(sPath) == false)
            {
                return false;
            }
            try
            {
                oDoc.Load(sPath);
                oNode = oDoc.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
                oDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).RemoveChild(oNode);
                oDoc.Save(sPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// With sNode null or empty, removes the whole sParent element and all it holds. Otherwise
        /// it removes only that child. Either way only the first match in document order goes.
        /// </summary>
        public static bool BatchDeleteSettings(string sPath, string sParent, string sNode =null)
        {
            
            XmlDocument oDoc = new XmlDocument();
            oDoc.XmlResolver = null;
            XmlNode oNode;

            if (sPath.Length == 0 | File.Exists(sPath) == false)
            {
                return false;
            }
            try
            {
                oDoc.Load(sPath);
                if (!string.IsNullOrEmpty(sNode))
                {
                    oNode = oDoc.SelectSingleNode("/mebatch_db/" + sParent + "/" + sNode);
                    oDoc.DocumentElement.SelectSingleNode("/mebatch_db/" + sParent).RemoveChild(oNode);
                }
                else 
                {
                    oNode = oDoc.SelectSingleNode("/mebatch_db/" + sParent);
                    oDoc.DocumentElement.SelectSingleNode("/mebatch_db").RemoveChild(oNode);
                }
                
                oDoc.Save(sPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region "Local GetSettings (mebatch)"
        public static bool BatchGetSettings(string sPath, string sParent, string sNode, string sdefault, ref string sReturn)
        {
            //Gets setting frome Configuration files

            XmlDocument oDoc = new XmlDocument();
            oDoc.XmlResolver = null;
            XmlNode oNode;
            // Unlike GetSettings, a missing file leaves sReturn as the caller passed it. A missing
            // node gives the default.
            if (sPath.Length == 0 | File.Exists(sPath) == false)
            {
                return false;
            }
            try
            {
                oDoc.Load(sPath);
                oNode = oDoc.SelectSingleNode("/mebatch_db/" + sParent + "/" + sNode);
                sReturn = oNode.InnerText;
                

                if (sReturn.Length == 0)
                {
                    sReturn = sdefault;
                }
                return true;
            }
            catch
            {
                sReturn = sdefault;
                return false;
            }
        }
        #endregion

        #region "Local Save Config (mebatch)"
        /// <summary>
        /// Writes sValue into mebatch_db/sParent/sNode. When no parent matches, it creates one
        /// carrying the attribute from sParent's predicate, then creates or overwrites the child.
        /// </summary>
        public static bool BatchSaveSettings(string sPath, string sParent, string sNode, string sValue)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.XmlResolver = null;
            XmlNode oNode;
            XmlElement oElParent;
            XmlElement oElNode;
            XmlText oTextnode;
            string pElName = sParent;
            string pAttrb = "";
            string pAttrbValue = "";
            // Splits a parent such as task[@id='7'] into the element name task, the attribute id
            // and the value 7, dropping the single quotes. A parent without @ is itself the
            // element name.
            if (sParent.IndexOf("@") > -1)
            {
                // Traced for task[@id='7']: [ at 4 gives task. @ at 5 and = at 8 give Substring(6,
                // 2), id. ] at 12 gives Substring(9, 3), '7', which becomes 7. This runs before
                // the try, so a parent with @ needs [, = and ] after it.
                pElName = sParent.Substring(0, sParent.IndexOf("["));
                pAttrb = sParent.Substring(sParent.IndexOf("@") + 1, sParent.IndexOf("=") - sParent.IndexOf("@") - 1);
                pAttrbValue = sParent.Substring(sParent.IndexOf("=") + 1, sParent.IndexOf("]") - sParent.IndexOf("=") - 1);
                pAttrbValue = pAttrbValue.Replace("'", "");
            }
            if (sPath.Length == 0 | File.Exists(sPath) == false)
            {
                return false;
            }
            try
            {
                oDoc.Load(sPath);

                //Check if Parent Exists
                oNode = oDoc.SelectSingleNode("/mebatch_db/" + sParent);
                // Creating the parent uses pElName. If sParent had no @, this is sParent itself.
                if (oNode == null)
                {
                    //Create Parent
                    oElParent = oDoc.CreateElement(pElName);
                    // The one attribute set here lets the same predicate match the new parent on
                    // the next lookup.
                    if (pAttrb.Length != 0)
                    {
                        oElParent.SetAttribute(pAttrb, pAttrbValue);
                    }
                    oDoc.DocumentElement.SelectSingleNode("/mebatch_db").AppendChild(oElParent);
                }

                // The child is found through the full path again, which now reaches a parent
                // created above. With several matching parents, the first in document order is
                // used.
                oNode = oDoc.SelectSingleNode("/mebatch_db/" + sParent + "/" + sNode);
                //Check if Child node exists
                if (oNode == null)
                {
                    //If Child doesn't exist then create it.
                    oElNode = oDoc.CreateElement(sNode);
                    oTextnode = oDoc.CreateTextNode(sValue);
                    oDoc.DocumentElement.SelectSingleNode("/mebatch_db/" + sParent).AppendChild(oElNode);
                    oDoc.DocumentElement.SelectSingleNode("/mebatch_db/" + sParent).LastChild.AppendChild(oTextnode);
                    oDoc.Save(sPath);
                }
                else
                {
 
                    //Save element Value
                    oNode.InnerText = sValue;
                    // The existing child's content was replaced by the single text value just
                    // before this save.
                    oDoc.Save(sPath);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #endregion
        #region "XML Validator"
        /// <summary>
        /// Holds the ToString text, message and stack trace, of the last exception caught in
        /// isXMLValid. It is static, so every caller shares it.
        /// </summary>
        static string pxmlexception = string.Empty;
        /// <summary>
        /// Only failures write it, so read it right after isXMLValid returns false.
        /// </summary>
        public static string XMLException
        {
            get
            {
                return pxmlexception;
            }
            set
            {
                pxmlexception = value;
            }
        }
        /// <summary>
        /// Checks only that the file loads as well-formed XML, with no schema. Parse errors and
        /// other failures, such as a missing file, both return false and store their text.
        /// </summary>
        public static bool isXMLValid(string sPath)
        {
            XmlDocument oTestDoc = new XmlDocument();
            oTestDoc.XmlResolver = null;
            

            try
            {
                oTestDoc.Load(sPath);
            }
            catch(XmlException xe)
            {
                pxmlexception = xe.ToString();
                return false;
            }
            catch(Exception ex)
            {
                pxmlexception = ex.ToString();
                return false;
            }
            return true; 
        }

        #endregion
    }
}
