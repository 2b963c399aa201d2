/*
 * Loads include/exclude rules from InExclusionConfig.xml in the process's current directory into a
 * list of InExclusionConfig objects held by one shared ExternalConfigParser. Callers get the
 * instance from GetInstance and then call LoadConfig, which reads the file only until the list has
 * content or the file has once been found missing. Each top-level element becomes one config for a
 * device type, holding BasicTestItem and DeviceCheck entries. Their Include/Exclude blocks become
 * trees of OR alternatives, each an AND list of key/value properties that can carry a nested
 * Include/Exclude, built by the AddInExProperty overloads and RecursiveAddInExProperty. Parse
 * errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using ADCommonType;

namespace DiagnosticPlugin
{
    /// <summary>
    /// 讀取外部自定義整合檔， 若有特定條件要排除則修改InExclusionConfig.xml
    /// </summary>
    public class ExternalConfigParser
    {
        /// <summary>
        /// Public and filled in place; LoadConfig only appends, so any entries already here make it
        /// skip reading the file.
        /// </summary>
        public List<InExclusionConfig> m_InExclusionConfigList = new List<InExclusionConfig>();
        private static ExternalConfigParser _pExternalConfigParser;
        /// <summary>
        /// Static and set false once the file is found missing, so later LoadConfig calls return at
        /// once even if the file appears afterwards.
        /// </summary>
        private static bool isConfigExist = true;
        private static object LockObject = new object();

        /// <summary>
        /// Creation happens under the lock so concurrent first calls share one instance; LoadConfig
        /// itself takes no lock.
        /// </summary>
        public static ExternalConfigParser GetInstance()
        {
            lock (LockObject)
            {
                if (_pExternalConfigParser == null)
                {
                    _pExternalConfigParser = new ExternalConfigParser();
                }
            }

            return _pExternalConfigParser;
        }

        public void LoadConfig()
        {
            // 若特定條件排除的Config已有內容，就不需再重新讀一次檔案了
            if ((m_InExclusionConfigList != null && m_InExclusionConfigList.Count > 0) || !isConfigExist)
            {
                // The same message is logged when the skip is caused by an earlier missing file.
                LogDebug.Log.w("[ExternalConfigParser] already Load Config");
                return;
            }

            // Relative path, resolved against the process's current directory.
            if (!File.Exists("InExclusionConfig.xml"))
            {
                LogDebug.Log.w("[ExternalConfigParser] LoadConfig(): InExclusionConfig NOT Exists");
                isConfigExist = false;
                return;
            }

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // A null resolver keeps the loader from fetching external entities or DTDs.
                xmldoc.XmlResolver = null;
                LogDebug.Log.w("[ExternalConfigParser] Load Config");
                xmldoc.Load("InExclusionConfig.xml");

                // SelectSingleNode returns null if the root element is not named
                // InExclusionConfig; the next line then throws and control passes to the catch
                // below.
                XmlElement rootElement = (XmlElement)xmldoc.SelectSingleNode("InExclusionConfig");
                XmlNodeList rootList = rootElement.ChildNodes;

                // Each child node is cast to XmlElement, here and in every loop below, so a
                // comment or text node among the children throws; the catch logs it, and configs
                // added before the failure stay in the list and block a later retry.
                foreach (XmlElement typeElement in rootList)
                {
                    InExclusionConfig InExclusionConfig = new InExclusionConfig();  //蒐集基本測試項、設備型態檢查項的判斷排除資訊容器
                    // GetAttribute returns an empty string when the attribute is absent, so a
                    // missing type gives an empty device type.
                    InExclusionConfig.m_DeviceType = typeElement.GetAttribute("type");

                    XmlNodeList typeChildList = typeElement.ChildNodes;

                    foreach (XmlElement typeChildElement in typeChildList)
                    {
                        if (typeChildElement.Name.Equals("BasicTestItem"))           // 排除條件在整合檔中定義於基本測試項中
                        {
                            BasicTestItem m_BasicTestItem = new BasicTestItem();
                            m_BasicTestItem.m_TestItemName = typeChildElement.GetAttribute("name");
                            XmlNodeList ContentList = typeChildElement.ChildNodes;

                            foreach (XmlElement ContentElement in ContentList)
                            {
                                if (ContentElement.Name.Equals("Include"))
                                {
                                    AddInExProperty(m_BasicTestItem, ContentElement, true);
                                }
                                else if (ContentElement.Name.Equals("Exclude"))
                                {
                                    AddInExProperty(m_BasicTestItem, ContentElement, false);
                                }
                            }
                            // A BasicTestItem is kept only if its Include/Exclude blocks gave at
                            // least one alternative; the InExclusionConfig itself is added below
                            // even when both of its lists stay empty.
                            if (m_BasicTestItem.m_InExclusion.m_ORInExclusionList.Count > 0)
                            {
                                InExclusionConfig.m_BasicTestItemList.Add(m_BasicTestItem);
                            }
                        }
                        else if (typeChildElement.Name.Equals("DeviceCheck"))        // 排除條件在整合檔中定義於設備型態檢查項中
                        {
                            DeviceCheck m_DeviceCheck = new DeviceCheck();
                            m_DeviceCheck.m_CheckName = typeChildElement.GetAttribute("name");
                            m_DeviceCheck.m_FailMessage = typeChildElement.GetAttribute("failMessage");

                            XmlNodeList ContentList = typeChildElement.ChildNodes;
                        
                            foreach (XmlElement ContentElement in ContentList)
                            {
                                if (ContentElement.Name.Equals("TestContent"))
                                {
                                    XmlNodeList inventoryList = ContentElement.ChildNodes;
                                    // Every child element of TestContent becomes an Inventory from
                                    // its key and value attributes, whatever the element is named.
                                    foreach (XmlElement inventoryElement in inventoryList)
                                    {
                                        Inventory currentInventory = new Inventory();
                                        currentInventory.m_Key = inventoryElement.GetAttribute("key");
                                        currentInventory.m_Value = inventoryElement.GetAttribute("value");
                                        m_DeviceCheck.m_InventoryList.Add(currentInventory);
                                    }
                                }
                                else if (ContentElement.Name.Equals("TestItem"))
                                {
                                    XmlNodeList ItemList = ContentElement.ChildNodes;
                                    foreach (XmlElement itemElement in ItemList)
                                    {
                                        // Only the key attribute is read for a test item name.
                                        string ItemName = itemElement.GetAttribute("key");
                                        m_DeviceCheck.m_TestItem.Add(ItemName);
                                    }
                                }
                                else if (ContentElement.Name.Equals("Include"))
                                {
                                    AddInExProperty(m_DeviceCheck, ContentElement, true);  // 因檢查項中只有單一檢查項，故條件性排除中在define AND 或 OR 時須把所有properties 放在 <INCLUDE> or <EXCLUDE> 中 即可
                                }
                                else if (ContentElement.Name.Equals("Exclude"))
                                {
                                    AddInExProperty(m_DeviceCheck, ContentElement, false);
                                }
                                
                            }
                            // Same filter as for BasicTestItem: a check that has inventory or test
                            // items but no Include/Exclude alternative is dropped.
                            if (m_DeviceCheck.m_InExclusion.m_ORInExclusionList.Count > 0)
                            {
                                InExclusionConfig.m_DeviceCheckList.Add(m_DeviceCheck);
                            }
                        }
                    }

                    m_InExclusionConfigList.Add(InExclusionConfig);
                }
            }
            catch (System.Exception ex)
            {
                // After logging, the error is not passed on, so callers see a partial or empty
                // list rather than an exception.
                LogDebug.Log.e("[ExternalConfigParser] LoadConfig()", ex);
            }
        }

        /// <summary>
        ///  如特定規則需要於 Define 若達成條件 "就略過該 基本測試項" 要排除在測試範圍外  BasicTestItem 條件排除用 
        /// </summary>
        private void AddInExProperty(BasicTestItem m_BasicTestItem, XmlElement ContentElement, bool IsInclude)
        {
            // If an item has both an Include and an Exclude block, each call sets this flag, so
            // the last block read decides it while alternatives from both go into the same list.
            m_BasicTestItem.m_InExclusion.m_IsInclude = IsInclude;

            // Each child of the Include/Exclude element is one OR alternative. For example, an
            // Exclude holding an AND of properties A=1 and B=2, followed by a lone property C=3,
            // gives m_IsInclude false and two alternatives, [A=1, B=2] and [C=3].
            XmlNodeList ORConditionList = ContentElement.ChildNodes; //如有兩個確認條件必須所有條件都成立: '<AND></AND>'
            
            foreach (XmlElement ORConditionElement in ORConditionList)
            {
                LogicInExProperty tempLogicInEx = new LogicInExProperty();

                if (ORConditionElement.Name.Equals("AND"))
                {
                    XmlNodeList ANDConditionList = ORConditionElement.ChildNodes;
                    foreach (XmlElement ANDContentElemet in ANDConditionList)
                    {
                        InExProperty anInEx = new InExProperty();
                        // Inside AND, only property elements add to the AND list; a nested Include
                        // or Exclude fills this alternative's own m_InExclusion, and other element
                        // names are ignored.
                        if (ANDContentElemet.Name.Equals("property"))
                        {
                            anInEx.m_Key = ANDContentElemet.GetAttribute("key");
                            anInEx.m_Value = ANDContentElemet.GetAttribute("value");
                            tempLogicInEx.m_ANDInExPropertyList.Add(anInEx);
                        }
                        else if (ANDContentElemet.Name.Equals("Include") || ANDContentElemet.Name.Equals("Exclude"))//檢查此 AND內是否還有Include Exclude
                        {
                            RecursiveAddInExProperty(tempLogicInEx.m_InExclusion, ANDContentElemet, true);
                        }
                    }
                }//IF "AND" END
                else   //IF under OR-condition
                {
                    // Any child other than AND is read as one property whatever its name, with
                    // missing key or value attributes becoming empty strings.
                    InExProperty anInEx = new InExProperty();
                    anInEx.m_Key = ORConditionElement.GetAttribute("key");
                    anInEx.m_Value = ORConditionElement.GetAttribute("value");
                    tempLogicInEx.m_ANDInExPropertyList.Add(anInEx);
                    // Passes false so the recursion looks for a nested Include/Exclude as the
                    // first child of this property element.
                    RecursiveAddInExProperty(tempLogicInEx.m_InExclusion, ORConditionElement, false);
                }
                

                m_BasicTestItem.m_InExclusion.m_ORInExclusionList.Add(tempLogicInEx);
            }
        }

        /// <summary>
        /// 如特定規則需要於 Define 若達成條件 "就略過該 測試項" 要排除在測試範圍外  測試項  條件排除用 
        /// </summary>
        private void AddInExProperty(DeviceCheck m_DeviceCheck, XmlElement ContentElement, bool IsInclude)
        {
            // Parses the same way as the BasicTestItem overload, writing into the DeviceCheck's
            // m_InExclusion instead; the Include/Exclude flag is likewise set by whichever block
            // is read last.
            m_DeviceCheck.m_InExclusion.m_IsInclude = IsInclude;
            XmlNodeList ORConditionList = ContentElement.ChildNodes; //如有兩個確認條件必須所有條件都成立: '<AND></AND>'
            
            foreach (XmlElement ORConditionElement in ORConditionList)
            {
                LogicInExProperty tempLogicInEx = new LogicInExProperty();

                if (ORConditionElement.Name.Equals("AND"))
                {
                    XmlNodeList ANDConditionList = ORConditionElement.ChildNodes;

                    foreach (XmlElement ANDContentElemet in ANDConditionList)
                    {
                        InExProperty anInEx = new InExProperty();
                        if (ANDContentElemet.Name.Equals("property"))
                        {
                            anInEx.m_Key = ANDContentElemet.GetAttribute("key");
                            anInEx.m_Value = ANDContentElemet.GetAttribute("value");
                            tempLogicInEx.m_ANDInExPropertyList.Add(anInEx);
                        }
                        else if (ANDContentElemet.Name.Equals("Include") || ANDContentElemet.Name.Equals("Exclude"))//檢查此 AND內是否還有Include Exclude
                        {
                            RecursiveAddInExProperty(tempLogicInEx.m_InExclusion, ANDContentElemet, true);
                        }
                    }
                }//IF "AND" END
                else
                {
                    InExProperty anInEx = new InExProperty();
                    anInEx.m_Key = ORConditionElement.GetAttribute("key");
                    anInEx.m_Value = ORConditionElement.GetAttribute("value");
                    tempLogicInEx.m_ANDInExPropertyList.Add(anInEx);
                    RecursiveAddInExProperty(tempLogicInEx.m_InExclusion, ORConditionElement, false);
                }

                m_DeviceCheck.m_InExclusion.m_ORInExclusionList.Add(tempLogicInEx);
            }
        }

        /// <summary>
        /// 初始化判斷是否要略過%特定測試項%  %特定設備型態%檢查項
        /// </summary>
        private void RecursiveAddInExProperty(InExclusion ParentInExclusion, XmlElement ParentElement, bool IsANDChild)
        {
            XmlNodeList leftInExclusionXmlNodeList;
            
            // With IsANDChild true, ParentElement is itself an Include or Exclude found inside an
            // AND, and its children are the alternatives.
            if (IsANDChild)
            {
                leftInExclusionXmlNodeList = ParentElement.ChildNodes;
                ParentInExclusion.m_IsInclude = (ParentElement.Name.Equals("Include"));
            }
            else
            {
                // With IsANDChild false, ParentElement is a property that may carry a nested
                // Include/Exclude; a property with no children adds nothing and leaves
                // ParentInExclusion untouched.
                if (ParentElement.ChildNodes.Count == 0) { return; } //檢查是否 property是第二層級  包含於 <ORCondition 與 INCLUDE/><EXCLUDE內>  中

                XmlNodeList LeftAloneXmlNodeList = ParentElement.ChildNodes;//%此層為INCLUDE/EXCLUDE元素%aleftInEx為最上層 INCLUDE/EXCLUDE元素
                // Only the first child is read and any later children of the property are ignored;
                // m_IsInclude is true only if that first child is named Include.
                leftInExclusionXmlNodeList = LeftAloneXmlNodeList[0].ChildNodes;  //檢查此 INCLUDE/EXCLUDE 內是否還有AND包含於此Node
                ParentInExclusion.m_IsInclude = (LeftAloneXmlNodeList[0].Name.Equals("Include"));                
            }
            // Each child becomes one OR alternative in ParentInExclusion, parsed the same way as
            // at the top level and recursing for every nested Include/Exclude.
            foreach (XmlElement ANDConditionEleme in leftInExclusionXmlNodeList) //此 ANDConditionEleme為最上層--如有兩個條件必須所有條件都成立: '<AND></AND>' 標籤包住
            {
                LogicInExProperty tempLogicInEx = new LogicInExProperty();

                if (ANDConditionEleme.Name.Equals("AND"))
                {
                    XmlNodeList leftXmlNodeList = ANDConditionEleme.ChildNodes;

                    foreach (XmlElement leftXmlContent in leftXmlNodeList)
                    {
                        InExProperty aProperty = new InExProperty();

                        if (leftXmlContent.Name.Equals("property"))
                        {
                            aProperty.m_Key = leftXmlContent.GetAttribute("key");
                            aProperty.m_Value = leftXmlContent.GetAttribute("value");
                            tempLogicInEx.m_ANDInExPropertyList.Add(aProperty);
                        }
                        else if (leftXmlContent.Name.Equals("Include") || leftXmlContent.Name.Equals("Exclude"))
                        {
                            RecursiveAddInExProperty(tempLogicInEx.m_InExclusion, leftXmlContent, true);
                        }
                    }
                }//IF "AND" END
                else
                {
                    InExProperty aProperty = new InExProperty();
                    aProperty.m_Key = ANDConditionEleme.GetAttribute("key");
                    aProperty.m_Value = ANDConditionEleme.GetAttribute("value");
                    tempLogicInEx.m_ANDInExPropertyList.Add(aProperty);
                    // Recursion ends at properties with no children, so its depth follows the XML
                    // nesting.
                    RecursiveAddInExProperty(tempLogicInEx.m_InExclusion, ANDConditionEleme, false);
                }

                ParentInExclusion.m_ORInExclusionList.Add(tempLogicInEx);
            }//foreach  END
        }//RecusiveAddInExProperty END
    }//ExternalConfigParser CLASS END
}//NameSpace END
