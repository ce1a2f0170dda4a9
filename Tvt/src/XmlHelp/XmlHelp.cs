/*
 * Static helpers that edit XML files on disk: each public method loads the whole file into a new
 * XmlDocument, finds a target element, changes it and saves the file back. A target is looked up
 * first as an XPath expression through SelectSingleNode, and if that finds nothing, GetXmlElement
 * searches the elements by name and an optional attribute value. The search hands its result back
 * through the per-thread xmlelem field as well as its return value, so callers copy it before
 * reusing that field. Failures are rethrown as a plain Exception whose message starts with the
 * method name, except in the text-only UpdateNode, which returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Tvt.XmlHelp
{
    /// <summary>
    /// All members are static; the document, node and element fields are kept per thread, so
    /// calls on different threads never share a working document or element.
    /// </summary>
    public class XmlHelp
    {
        /// <summary>
        /// Each public method replaces this with a fresh document, so no parsed content carries
        /// over from one call to the next; each thread starts with null.
        /// </summary>
        [ThreadStatic]
        private static XmlDocument xmldoc;
        [ThreadStatic]
        private static XmlNode xmlnode;
        /// <summary>
        /// Written by GetXmlElement at every level of its recursion and by the callers, so a value
        /// is only meaningful right after the assignment that set it.
        /// </summary>
        [ThreadStatic]
        private static XmlElement xmlelem;
        /// <summary>
        /// UpdateNodeLock guards the attribute-updating UpdateNode; GetXmlElementLock guards
        /// GetXmlElement, which the other methods call while holding UpdateNodeLock or no lock.
        /// </summary>
        private static object UpdateNodeLock = new object();
        /// <summary>
        /// Both locks are ordinary statics shared by all threads, while the fields they sit beside
        /// are per thread, so the locks serialize work across threads rather than protect shared
        /// fields.
        /// </summary>
        private static object GetXmlElementLock = new object();

        /// <summary>
        /// These three paths are process-wide, unlike the per-thread fields above, and start out as
        /// empty strings.
        /// </summary>
        private static string strXmlFileForEService = "";
        public static string StrXmlFileForEService
        {
            get { return XmlHelp.strXmlFileForEService; }
            set { XmlHelp.strXmlFileForEService = value; }
        }

        private static string strProgressFileForEService = "";
        public static string StrProgressFileForEService
        {
            get { return XmlHelp.strProgressFileForEService; }
            set { XmlHelp.strProgressFileForEService = value; }
        }

        private static string strPackageToInstallForEService = "";
        public static string StrPackageToInstallForEService
        {
            get { return XmlHelp.strPackageToInstallForEService; }
            set { XmlHelp.strPackageToInstallForEService = value; }
        }

        /// <summary>
        /// 创建总的xml配置文件存储文件夹
        /// </summary>
        public static bool CreateXmlFolder(string FileName)
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("CreateXmlFolder catch an error:" + e.Message);
            }
        }

        /// <summary>
        /// 创建XML文件
        /// </summary>
        /// <param name="FileName">文件名字</param>
        /// <param name="RootName">根元素</param>
        /// <param name="Encode">编码格式</param>
        /// <param name="htAtt">HashTable属性集合</param>
        public static bool CreateXmlDocument(string FileName, string RootName,
            string Encode, Dictionary<string, string> htAtt)
        {
            try
            {
                // Deleting first makes the call replace any existing file instead of merging into
                // it; a file that cannot be deleted raises an error that is rethrown below.
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
                xmldoc = new XmlDocument();
                // With whitespace not preserved, indentation does not become whitespace nodes in
                // the tree.
                xmldoc.PreserveWhitespace = false;

                XmlDeclaration xmldecl;

                //创建Xml的声明部分，即<?xml version="1.0" encoding="utf-8" ?>  
                xmldecl = xmldoc.CreateXmlDeclaration("1.0", Encode, null);
                //追加到xml文档中  
                xmldoc.AppendChild(xmldecl);
                //创建RootName节点为根节点  
                xmlelem = xmldoc.CreateElement("", RootName, "");  //根节点
                //增加属性  
                if (htAtt != null)
                {
                    // SetAttributes skips null values, so {"version":"1","name":null} gives a root
                    // carrying only version="1".
                    SetAttributes(xmlelem, htAtt);
                }
                //追加  
                xmldoc.AppendChild(xmlelem);
                // Save writes the file in the encoding named by the declaration built above.
                xmldoc.Save(FileName);

                return true;
            }
            catch (Exception e)
            {
                // Only the message survives; the original exception is not attached, and nested
                // helpers stack prefixes, e.g. "CreateXmlDocument catch an error:SetAttributes
                // catch an error:..." when an attribute name is rejected.
                throw new Exception("CreateXmlDocument catch an error:" + e.Message);
            }
        }

        /// <summary>
        /// 插入节点及属性
        /// </summary>
        /// <param name="XmlFile">XML文件路径</param>
        /// <param name="fatherNode">父节点</param>
        /// <param name="NewNodeName">新节点名称</param>
        /// <param name="NewNodeHasAttributes">新节点是否带属性</param>
        /// <param name="NewNodeAttributes">新节点属性名称-值集合</param>
        /// <param name="NewNodeText">新节点内容</param>
        /// <param name="NewNodeChildNode">新节点下级节点名称-值集合,值为null则没有此节点</param>
        /// <param name="NewNodeChildNodeAtt">新节点下级节点名称-下下级属性集合，属性没有也要如此定义，属性为null则没有</param>
        public static bool InsertNode(string XmlFile, string fatherNode,
            string NewNodeName, bool NewNodeHasAttributes, Dictionary<string, string> NewNodeAttributes,
            string NewNodeText, Dictionary<string, string> NewNodeChildNode,
            Dictionary<string, Dictionary<string, string>> NewNodeChildNodeAtt)
        {
            try
            {
                xmldoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                xmldoc.XmlResolver = null;
                xmldoc.Load(XmlFile);

                // The XPath is evaluated from the document node, so "Config" or "/Config/Packages"
                // match, but "Packages" alone only matches a root element of that name.
                XmlNode xn = xmldoc.SelectSingleNode(fatherNode);
                //如果找不到此父节点，则去子节点修改
                if (xn == null)
                {
                    //Get the childnode 
                    xmlelem = GetXmlElement(xmldoc.DocumentElement.ChildNodes, fatherNode, null, null, null);
                    // xn keeps the parent because xmlelem is reused for the new element next; the
                    // fallback only looks at direct children of the root, so for
                    // <Config><Packages/></Config> and fatherNode "Packages" it returns that
                    // Packages element.
                    xn = xmlelem;
                }

                //创建节点  
                xmlelem = xmldoc.CreateElement(NewNodeName);
                //节点带属性
                if (NewNodeAttributes != null)
                {
                    // Attributes are applied only when the dictionary is given and the flag is
                    // set; either alone adds none.
                    if(NewNodeHasAttributes)
                    {
                        //给节点增加属性
                        SetAttributes(xmlelem, NewNodeAttributes);
                    }
                }

                //给节点添加内容
                if (NewNodeText != null)
                {
                    // The text is set before SetNodes runs, so the text node comes first and the
                    // child elements follow it.
                    xmlelem.InnerText = NewNodeText;
                }

                if (NewNodeChildNode != null)
                {
                    //给节点添加子节点及其属性
                    SetNodes(xmldoc, xmlelem, NewNodeChildNode, NewNodeChildNodeAtt);
                }

                //添加到父节点
                xn.AppendChild(xmlelem);

                xmldoc.Save(XmlFile);

                return true;
            }
            catch (Exception e)
            {
                throw new Exception("InsertNode catch an error:" + e.Message);
            }
        }

        /// <summary>
        /// Appends one child element per SubNodes entry, in dictionary order;
        /// {"Name":"a","Size":null} with SubNodesAtt {"Name":{"lang":"en"}} gives &lt;Name
        /// lang="en"&gt;a&lt;/Name&gt;&lt;Size /&gt;.
        /// </summary>
        private static void SetNodes(XmlDocument XmlDoc, XmlElement NewNode, Dictionary<string, string> SubNodes, Dictionary<string, Dictionary<string, string>> SubNodesAtt)
        {
            try
            {
                if (SubNodes == null)
                    return;

                foreach (KeyValuePair<string, string> item in SubNodes)
                {
                    // An invalid element name throws XmlException here, rethrown as "SetNodes
                    // catch an error:".
                    XmlElement xe = XmlDoc.CreateElement(item.Key);
                    //子节点属性
                    if (SubNodesAtt != null)
                    {
                        string key = item.Key;

                        // A child with no entry, or a null entry, in SubNodesAtt gets no
                        // attributes.
                        if (SubNodesAtt.ContainsKey(key) && SubNodesAtt[key] != null)
                            SetAttributes(xe, SubNodesAtt[key]);
                    }
                    // A null value leaves the element without text; dictionary keys are unique, so
                    // each child name appears once per call.
                    if (item.Value != null && item.Value != "")
                    {
                        xe.InnerText = item.Value;
                    }
                    else if (item.Value == "")
                    {
                        xe.InnerText = "";
                    }

                    NewNode.AppendChild(xe);
                }
            }
            catch (Exception e)
            {
                throw new Exception("SetNodes catch an error:" + e.Message);
            }
        }

        /// <summary>
        /// 插入属性
        /// </summary>
        public static void InsertAttributes(string XmlFile, string fatherNode, string childName,
            string childAttkey, string childAttvalue , Dictionary<string, string> NewAttributes)
        {
            try
            {
                xmldoc = new XmlDocument();
                xmldoc.PreserveWhitespace = false;
                xmldoc.XmlResolver = null;
                xmldoc.Load(XmlFile);

                // Lookup follows InsertNode: XPath first, then the name-and-attribute search under
                // the root's direct child named fatherNode.
                XmlNode xn = xmldoc.SelectSingleNode(fatherNode);
                if (xn == null)
                {
                    //Get the childnode 
                    xmlelem = GetXmlElement(xmldoc.DocumentElement.ChildNodes, fatherNode, childName, childAttkey, childAttvalue);
                }
                else
                {
                    // The XPath path ignores childAttkey and childAttvalue and takes the first
                    // direct child named childName.
                    XmlNodeList xnl = xn.ChildNodes;
                    // If no child matches, xmlelem stays null and adding an attribute throws.
                    xmlelem = null;
                    foreach (XmlNode xndoc in xnl)
                    {
                        if (xndoc.Name == childName)
                        {
                            xmlelem = (XmlElement)xndoc;
                            break;
                        }
                    }
                }
                // NewAttributes must not be null; a null dictionary fails here and is rethrown
                // below.
                foreach (KeyValuePair<string, string> item in NewAttributes)
                {
                    if (item.Key != null && item.Value != null)
                    {
                        XmlAttribute xmlattr = xmldoc.CreateAttribute(item.Key);
                        xmlattr.InnerText = item.Value;
                        // XmlAttributeCollection.Append replaces an attribute of the same name, so
                        // existing version="1" plus {"version":"2"} leaves version="2".
                        xmlelem.Attributes.Append(xmlattr);
                    }
                }

                xmldoc.Save(XmlFile);
            }
            catch (Exception e)
            {
                throw new Exception("InsertAttributes catch an error:" + e.Message);
            }
        }

        /// <summary>
        /// 给XML节点设置属性
        /// </summary>
        /// <param name="htAttribute">属性集合 HashTable< key, value></param>
        private static void SetAttributes(XmlElement xe, Dictionary<string, string> htAttribute)
        {
            try
            {
                // Attributes are set in dictionary order; a null value skips the key.
                foreach (KeyValuePair<string, string> item in htAttribute)
                {
                    //原因如下：
                    // 1.属性的名字区分大小写
                    // 2.属性的名字要使用英文字母（大小都可以）或者下划线开头，可以包括数字（但开头不能用数字）
                    // 3.属性的名字不能以“xml”（任意大小写的组合）开头，也不能使用冒号或者空格
                    if (item.Value != null)
                    {
                        // SetAttribute overwrites an existing value, and a name breaking the rules
                        // above throws XmlException, rethrown as "SetAttributes catch an error:".
                        xe.SetAttribute(item.Key, item.Value);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("SetAttributes catch an error:" + e.Message);
            }
        }

        /// <summary>
        /// 根据新属性值修改该节点属性值
        /// </summary>
        public static bool UpdateNode(string FileName,string fatherNode,string childName, 
            string childAttkey, string childAttvalue, Dictionary<string, string> NewAttvalue,string NewInnerText)
        {
            // The lock is held across load, edit and save, so the rethrown exception also leaves
            // the lock released by the lock statement.
            lock (UpdateNodeLock)
            {
                try
                {
                    xmldoc = new XmlDocument();
                    xmldoc.PreserveWhitespace = false;
                    xmldoc.XmlResolver = null;
                    // Loading and saving the whole file under UpdateNodeLock keeps two UpdateNode
                    // calls in this process from interleaving a read and a write; other processes
                    // are not held off.
                    xmldoc.Load(FileName);

                    // The target is found as in InsertAttributes: XPath then first direct child by
                    // name, or the fallback search with the attribute filter.
                    XmlNode xn = xmldoc.SelectSingleNode(fatherNode);
                    if (xn == null)
                    {
                        //Get the childnode 
                        xmlelem = GetXmlElement(xmldoc.DocumentElement.ChildNodes, fatherNode, childName, childAttkey, childAttvalue);
                    }
                    else
                    {
                        XmlNodeList xnl = xn.ChildNodes;
                        xmlelem = null;
                        foreach (XmlNode xndoc in xnl)
                        {
                            if (xndoc.Name == childName)
                            {
                                xmlelem = (XmlElement)xndoc;
                                break;
                            }
                        }
                    }

                    //修改属性值
                    foreach (KeyValuePair<string, string> item in NewAttvalue)
                    {
                        if (item.Key != null && item.Value != null)
                        {
                            // Only existing attributes can be changed; a key absent from the
                            // element makes Attributes[key] null and the call fails and is
                            // rethrown, and NewAttvalue must not be null.
                            xmlelem.Attributes[item.Key].Value = item.Value;
                        }
                    }

                    //修改内容
                    if (NewInnerText != null)
                    {
                        // Setting InnerText replaces all of the element's children, child elements
                        // included, with one text node.
                        xmlelem.InnerText = NewInnerText;
                    }

                    // Nothing is written unless every step above succeeded, so a failed lookup
                    // leaves the file unchanged.
                    xmldoc.Save(FileName);

                    return true;
                }
                catch (Exception e)
                {
                    throw new Exception("UpdateNode catch an error:" + e.Message);
                }
            }
        }
        
        
        /// <summary>
        /// 根据新值修改该节点值
        /// </summary>
        ///<param name="FileName" : File name to update ></param>
        ///<param name="xmlNode" : Node whoes value will be updated></param>
        ///<param name="childName" : Child item which will be updated></param>
        ///<param name="childValue" : Value to use to update></param>
        public static bool UpdateNode(string FileName, string fatherNode, string childName, string childValue)
        {
            // Every failure, including a missing file or bad XML, becomes a false return rather
            // than an exception.
            try
            {
                xmldoc = new XmlDocument();
                xmldoc.PreserveWhitespace = false;
                xmldoc.XmlResolver = null;
                xmldoc.Load(FileName);

                // A null fatherNode returns false without saving.
                if (fatherNode != null)
                {
                    // Unlike the other editors there is no fallback search: an XPath that matches
                    // nothing makes SelectSingleNode return null, the next access throws, and the
                    // catch returns false.
                    XmlNodeList collection = xmldoc.SelectSingleNode(fatherNode).ChildNodes;

                    if (collection != null)
                    {
                        foreach (XmlNode xn in collection)
                        {
                            // Each child must be an element; a comment or text child fails this
                            // cast and the method returns false with nothing saved.
                            xmlelem = (XmlElement)xn;
                            // Every child with the name is updated, not just the first: two <Path>
                            // children both receive childValue.
                            if (xmlelem.Name == childName)
                            {
                                //修改节点内部文本
                                xmlelem.InnerText = childValue;
                            }
                        }
                        // The file is saved and true returned even when no child matched
                        // childName.
                        xmldoc.Save(FileName);
                        return true;
                    }
                    return false;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 根据节点特定属性值查找该节点
        /// </summary>
        /// <param name="childList">子节点集合</param>
        /// <param name="fatherNode">父节点</param>
        /// <param name="childName">子节点名称</param>
        /// <param name="childAttkey">子节点属性Key</param>
        /// <param name="childAttvalue">子节点属性值</param>
        public static XmlElement GetXmlElement(XmlNodeList childList, string fatherNode,
            string childName, string childAttkey, string childAttvalue)
        {
            // Recursive calls re-enter GetXmlElementLock on the same thread, which Monitor allows.
            lock (GetXmlElementLock)
            {
                try
                {
                    // Two modes: with fatherNode set, it finds a direct item of childList named
                    // fatherNode and either returns it (childName null) or searches its subtree;
                    // with fatherNode null it walks the subtree depth-first in document order for
                    // the first element named childName whose childAttkey equals childAttvalue, or
                    // any such element when either is null. Each recursive call resets the shared
                    // xmlelem, which the caller then overwrites with the returned value.
                    xmlelem = null;
                    // A null list finds nothing and returns null.
                    if (childList != null)
                    {
                        foreach (XmlNode childItem in childList)
                        {
                            //逐层访问
                            if (fatherNode != null)
                            {
                                // fatherNode is only compared against items of this list, never
                                // searched for deeper, so it must be a direct child there.
                                if (childItem.Name == fatherNode)
                                {
                                    // If childName is not under this element, the loop goes on to
                                    // later siblings with the same name.
                                    if (childName != null)
                                    {
                                        //getxmlelement return again because 'childItem' wont change any more
                                        xmlelem = GetXmlElement(childItem.ChildNodes, null, childName, childAttkey, childAttvalue);
                                    }
                                    else
                                    {
                                        // This is the mode InsertNode uses to resolve a parent by
                                        // name alone.
                                        return (XmlElement)childItem;  //目的子节点为父节点
                                    }
                                }
                            }
                            else
                            {
                                if (childItem.Name == childName)
                                {
                                    if (childAttkey != null && childAttvalue != null)
                                    {
                                        xmlelem = (XmlElement)childItem;
                                        // Every element named childName met before the match must
                                        // carry childAttkey; a missing attribute makes this lookup
                                        // null and the search fails and is rethrown.
                                        if (xmlelem.Attributes[childAttkey].Value == childAttvalue)
                                        {
                                            return xmlelem;
                                        }
                                        else
                                        {
                                            // A same-named element whose attribute differs still
                                            // has its descendants searched, so a matching nested
                                            // element is found.
                                            if (childItem.ChildNodes.Count > 0)
                                            {
                                                //遍历该目的子节点的子节点
                                                xmlelem = GetXmlElement(childItem.ChildNodes, null, childName, childAttkey, childAttvalue);
                                            }
                                            else
                                            {
                                                // Resetting here stops the check below from
                                                // returning this mismatched element merely because
                                                // its name equals childName.
                                                xmlelem = null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return (XmlElement)childItem;  //目的子节点无属性
                                    }
                                }
                                else
                                {
                                    // Elements with other names are descended into, which makes
                                    // the search cover the whole subtree.
                                    if (childItem.ChildNodes.Count > 0)
                                    {
                                        //遍历子节点的子节点
                                        xmlelem = GetXmlElement(childItem.ChildNodes, null, childName, childAttkey, childAttvalue);
                                    }
                                }
                            }

                            //返回目的节点，退出循环
                            if (xmlelem != null && xmlelem.Name == childName)
                            {
                                // For <Packages><Package id="a"/><Package id="b"/></Packages> with
                                // fatherNode "Packages", childName "Package", key "id", value "b":
                                // the first Package mismatches and resets xmlelem, the second is
                                // returned, and this check passes it up.
                                return xmlelem;
                            }
                        }
                    }
                    // Every match returns earlier, so reaching here means xmlelem is null and
                    // nothing was found.
                    return xmlelem;
                }
                catch (Exception e)
                {
                    throw new Exception("GetXmlElement catch an error:" + e.Message);
                }
            }
        }
    }
}
