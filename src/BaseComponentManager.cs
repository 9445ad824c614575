/*
 * Builds an in-memory catalogue of base component definitions from an XML document and prints it.
 * LoadBaseComponentTypes hands each top-level node to ParseBCNode, which walks the tree
 * depth-first, dispatches on each element's qualified name and carries a current BaseComponent
 * down to the children. A bc:Type element creates that component and registers it in
 * m_BaseComponentList. bc:Fields or bc:Components marks whether it holds fields or sub-components,
 * and bc:Field and bc:Component append entries. bc:Name, bc:Length and bc:Label then fill in
 * whichever entry was appended last. GetComponentByName looks definitions up and
 * BaseComponentDumpSummary lists them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Diagnostics;

namespace eventDecoderApp
{
    /// <summary>
    /// One sub-component reference inside a definition, filled in two steps: NewBCComponent sets
    /// Version from the attribute, and a later bc:Name node sets Name.
    /// </summary>
    public class BCSubComponent
    {
        public string Name;
        public string Version;

        public BCSubComponent()
        {

        }
    }
    /// <summary>
    /// One field of a definition, filled in two steps: NewBCField sets DataType and DisplayType
    /// from attributes, then bc:Name, bc:Length and bc:Label nodes set the rest; any never supplied
    /// stay null or 0.
    /// </summary>
    public class BCField
    {
        public string DataType;
        public string DisplayType;
        public string Name;
        public Int16 Length;
        public string Label;

        public BCField()
        {

        }
    }
    /// <summary>
    /// A definition identified by ComponentId and Version; the object is registered in the manager
    /// before its children are parsed, so fields and sub-components added afterwards appear through
    /// the stored reference.
    /// </summary>
    public class BaseComponent
    {
        public string ComponentId;
        public string Version;
        public List<BCField> m_FieldList = new List<BCField>();
        public List<BCSubComponent> m_ComponentList = new List<BCSubComponent>();
        /// <summary>
        /// Set by bc:Fields or bc:Components; it decides where bc:Name text goes and which count
        /// the summary prints, and when never set it keeps the enum's default value.
        /// </summary>
        public BCSubType SubType;

        public BaseComponent()
        {

        }

    }
    public class BaseComponentManager
    {

        /// <summary>
        /// Uses the same source name as the other classes, so one trace configuration covers them
        /// all.
        /// </summary>
        private static TraceSource m_TraceSource = new TraceSource("EventDecoderApp");
        /// <summary>
        /// Keyed by ComponentId and Version joined by ';', e.g. "AB;1".
        /// </summary>
        Dictionary<string, BaseComponent> m_BaseComponentList = new Dictionary<string, BaseComponent>();

        public BaseComponentManager()
        {

        }

        /// <summary>
        /// Returns null when no bc:Type with exactly that Id and Version was loaded; the key is
        /// formatted the same way as in NewBCType, so the two formats must change together.
        /// </summary>
        public BaseComponent GetComponentByName(string ComponentName, string Version)
        {
            string key = string.Format("{0};{1}", ComponentName, Version);
            BaseComponent foundComponent = null;

            if (!m_BaseComponentList.TryGetValue(key, out foundComponent))
            {
                return null;
            }

            return foundComponent;
        }

        public EDStatus LoadBaseComponentTypes(XmlDocument Document)
        {
            // Enumerating an XmlDocument yields its top-level child nodes, such as an XML
            // declaration and the root element, and each subtree is parsed on its own.
            System.Collections.IEnumerator nodesEnumerator = Document.GetEnumerator();
            while (nodesEnumerator.MoveNext())
            {
                XmlNode childNode = (XmlNode)nodesEnumerator.Current;
                BaseComponent newBaseComp = new BaseComponent();
                // A placeholder that is never added to the dictionary, so anything parsed before a
                // bc:Type element, such as a bc:Fields node directly under the root, lands on it
                // and is dropped.
                newBaseComp.ComponentId = "DUMMY";
                EDStatus status = ParseBCNode(childNode, ref newBaseComp);
                // Stops at the first top-level node whose parse fails; definitions registered
                // before that stay in the dictionary.
                if (status != EDStatus.Success)
                {
                    return status;
                }
            }

            return EDStatus.Success;
        }

        /// <summary>
        /// Writes the definition count, then each definition followed by its fields and
        /// sub-components, in dictionary enumeration order.
        /// </summary>
        public void BaseComponentDumpSummary(EventFormatter Formatter)
        {
            string tempString;
            tempString = string.Format("Base Components: {0}",
                m_BaseComponentList.Count());
            Formatter.WriteToOutput(tempString);

            foreach (KeyValuePair<string, BaseComponent> pair in m_BaseComponentList)
            {
                BaseComponent newComp = pair.Value;
                // The third value is the sub-component count for BCComponent and the field count
                // for BCField; a field-based type with three bc:Field entries, Id Hdr and Version
                // 2, prints BaseComp(Hdr;2;3).
                if (newComp.SubType == BCSubType.BCComponent)
                {
                    tempString = string.Format("BaseComp({0};{1};{2})", newComp.ComponentId,
                        newComp.Version, newComp.m_ComponentList.Count);
                }
                else if (newComp.SubType == BCSubType.BCField)
                {
                    tempString = string.Format("BaseComp({0};{1};{2})", newComp.ComponentId,
                        newComp.Version, newComp.m_FieldList.Count);
                }
                else
                {
                    tempString = string.Format("BaseComp(Unknown)");
                }

                Formatter.WriteToOutput(tempString);

                // Both lists are printed regardless of SubType.
                foreach (BCField newField in newComp.m_FieldList)
                {
                    tempString = string.Format("\tField({0};{1};{2};{3};{4})",
                        newField.DataType, newField.DisplayType, newField.Name,
                        newField.Length, newField.Label);
                    Formatter.WriteToOutput(tempString);
                }

                foreach (BCSubComponent subComp in newComp.m_ComponentList)
                {
                    tempString = string.Format("\tComponent({0};{1})",
                        subComp.Name, subComp.Version);
                    Formatter.WriteToOutput(tempString);
                }
            }
        }
       
        /// <summary>
        /// Handles Node itself, then recurses into each child with the component that is current
        /// after Node was handled.
        /// </summary>
        public EDStatus ParseBCNode(XmlNode Node, ref BaseComponent BaseComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ParseBCNode: Begin");
            // Returns InvalidParameter before Node is read when no current component is given.
            if (BaseComp == null)
            {
                return EDStatus.InvalidParameter;
            }
            // Local copy of the reference: bc:Type replaces it and children receive it by ref, but
            // BaseComp is never reassigned, so a component created here reaches only this node's
            // descendants, not its siblings or parent.
            BaseComponent newBaseComp = BaseComp;
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "ParseBCNode: Name {0}", Node.Name);
            // Node.Name is the qualified name, so elements must carry the bc prefix; text nodes,
            // comments and other names fall to default and only their children are visited.
            switch (Node.Name)
            {
                case "bc:Type":
                    // Missing attributes and a repeated Id and Version pair both end this subtree
                    // with EDStatus.Error before any of its children are parsed.
                    try
                    {
                        newBaseComp = NewBCType(Node);
                    }
                    catch (BaseComponentAttributeNotFoundException ex)
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "ParseBCNode EXCEPTION: {0}", ex.Message);
                        return EDStatus.Error;
                    }
                    catch (ArgumentException ex)
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "ParseBCNode EXCEPTION: {0}", ex.Message);
                        return EDStatus.Error;
                    }

                    break;
                case "bc:Fields":
                    NewBCFields(Node, ref newBaseComp);
                    break;
                case "bc:Field":
                    NewBCField(Node, ref newBaseComp);
                    break;
                case "bc:Name":
                    // bc:Name is the field name under bc:Fields and the sub-component name
                    // otherwise, so the bc:Fields or bc:Components node must come first in
                    // document order.
                    if (newBaseComp.SubType == BCSubType.BCField)
                    {
                        NewBCNameField(Node, ref newBaseComp);
                    } else
                    {
                        NewBCNameComponent(Node, ref newBaseComp);
                    }
                    break;
                case "bc:Length":
                    NewBCLength(Node, ref newBaseComp);
                    break;
                case "bc:Label":
                    NewBCLabel(Node, ref newBaseComp);
                    break;
                case "bc:Components":
                    NewBCComponents(Node, ref newBaseComp);
                    break;
                case "bc:Component":
                    NewBCComponent(Node, ref newBaseComp);
                    break;
                default:

                    break;

            }

            // Children are handled after the node itself, so a bc:Field element's attributes
            // create the field before any bc:Name, bc:Length or bc:Label among its children update
            // it.
            if (Node.HasChildNodes)
            {
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    m_TraceSource.TraceEvent(TraceEventType.Information, 0, "ParseBCNode: CallAgain {0}", newBaseComp);
                    ParseBCNode(Node.ChildNodes[i], ref newBaseComp);
                }
            }
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ParseBCNode: End");

            return EDStatus.Success;
        }

        /// <summary>
        /// Reads the required Id and Version attributes, creates a BaseComponent, registers it and
        /// returns it as the new current component. When the attribute collection or either
        /// attribute is missing it throws BaseComponentAttributeNotFoundException and registers
        /// nothing.
        /// </summary>
        public BaseComponent NewBCType(XmlNode Node)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCType: Begin");
            BaseComponent newBaseComponent = new BaseComponent();
            XmlAttributeCollection toBeCheckedAttributes = Node.Attributes;
            // Attributes is null only for non-element nodes; an element without attributes gives
            // an empty collection, which the Id check below rejects.
            if (toBeCheckedAttributes == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewBCType: NoAttributesFound");
                throw new BaseComponentAttributeNotFoundException("No attributes found");
            }
            XmlAttribute foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("Id");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewBCType: AttributeNotFound(Id)");
                throw new BaseComponentAttributeNotFoundException("Attribute 'Id' not found");
            }
            newBaseComponent.ComponentId = foundAttr.Value;
            foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("Version");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewBCType: AttributeNotFound(Version)");
                throw new BaseComponentAttributeNotFoundException("Attribute 'Version' not found");
            }
            newBaseComponent.Version = foundAttr.Value;

            // For example Id Hdr and Version 2 give the key Hdr;2, which GetComponentByName("Hdr",
            // "2") finds.
            string key = string.Format("{0};{1}", newBaseComponent.ComponentId,
                newBaseComponent.Version);

            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "NewBCType: {0}-{1}",
                newBaseComponent.ComponentId, newBaseComponent.Version);
            // Dictionary.Add throws ArgumentException when a definition repeats an Id and Version
            // pair; ParseBCNode turns that into an error status.
            m_BaseComponentList.Add(key, newBaseComponent);
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCType: End");

            return newBaseComponent;
        }

        /// <summary>
        /// Names the sub-component appended last; with an empty m_ComponentList the index is -1,
        /// and the indexer throws ArgumentOutOfRangeException, which propagates out of ParseBCNode
        /// and LoadBaseComponentTypes.
        /// </summary>
        public void NewBCNameComponent(XmlNode Node, ref BaseComponent BaseComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCNameComponent: Begin");

            int lastIndex = BaseComp.m_ComponentList.Count;
            BCSubComponent subComponent = BaseComp.m_ComponentList[lastIndex - 1];
            subComponent.Name = Node.InnerText;
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "NewBCNameComponent: Name {0}",
                subComponent.Name);
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCNameComponent: End");
        }

        /// <summary>
        /// Only marks the current definition as holding sub-components; the bc:Component nodes add
        /// them.
        /// </summary>
        public void NewBCComponents(XmlNode Node, ref BaseComponent BaseComp)
        {
            BaseComp.SubType = BCSubType.BCComponent;
        }
        /// <summary>
        /// Appends a sub-component whose Version comes from the attribute and whose Name comes
        /// later. Without attributes or a Version attribute it logs an error and adds nothing, so a
        /// following bc:Name renames the previous sub-component, or throws when there is none.
        /// </summary>
        public void NewBCComponent(XmlNode Node, ref BaseComponent BaseComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCComponent: Begin");
            BCSubComponent newComp = new BCSubComponent();
            XmlAttributeCollection toBeCheckedAttributes = Node.Attributes;
            if (toBeCheckedAttributes == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewBCComponent: NoAttributes");
                return;
            }
            XmlAttribute foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("Version");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewBCComponent: AttributeNotFound");
                return;
            }
            newComp.Version = foundAttr.Value;

            BaseComp.m_ComponentList.Add(newComp);

            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCComponent: End");
        }

        /// <summary>
        /// Appends a field only when both DataType and DisplayType are present. If either is
        /// missing it logs an error and adds nothing, so later bc:Name, bc:Length or bc:Label nodes
        /// update the previous field, or throw when the list is empty.
        /// </summary>
        public void NewBCField(XmlNode Node, ref BaseComponent BaseComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCField: Begin");
            BCField newField = new BCField();
            XmlAttributeCollection toBeCheckedAttributes = Node.Attributes;
            if (toBeCheckedAttributes == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewBCField: NoAttributes");
                return;
            }
            XmlAttribute foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("DataType");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewBCField: AttributeNotFound");
                return;
            }
            newField.DataType = foundAttr.Value;

            foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("DisplayType");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewBCField: AttributeNotFound");
                return;
            }
            newField.DisplayType = foundAttr.Value;

            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "NewBCField: {0}-{1}",
                newField.DataType, newField.DisplayType);

            BaseComp.m_FieldList.Add(newField);

            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCField: End");
        }

        /// <summary>
        /// Only marks the definition as field-based, which routes bc:Name nodes to NewBCNameField.
        /// </summary>
        public void NewBCFields(XmlNode Node, ref BaseComponent BaseComp)
        {
            BaseComp.SubType = BCSubType.BCField;
        }
        
        /// <summary>
        /// Sets the name of the field appended last, with the same last-index rule and the same
        /// exception on an empty list as NewBCNameComponent.
        /// </summary>
        public void NewBCNameField(XmlNode Node, ref BaseComponent BaseComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCNameField: Begin");

            int lastIndex = BaseComp.m_FieldList.Count;
            BCField fieldComponent = BaseComp.m_FieldList[lastIndex - 1];
            fieldComponent.Name = Node.InnerText;
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "NewBCNameField: Name {0}",
                fieldComponent.Name);
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCNameField: End");            

        }

        /// <summary>
        /// Convert.ToInt16 needs a whole number from -32768 to 32767: "16" gives 16, while "abc" or
        /// empty text throws FormatException and "40000" throws OverflowException, neither caught
        /// by ParseBCNode.
        /// </summary>
        public void NewBCLength(XmlNode Node, ref BaseComponent BaseComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCLength: Begin");

            int lastIndex = BaseComp.m_FieldList.Count;
            BCField fieldComponent = BaseComp.m_FieldList[lastIndex - 1];
            fieldComponent.Length = Convert.ToInt16(Node.InnerText);
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "NewBCLength: Length {0}",
                fieldComponent.Length);
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCLength: End");            
        }

        /// <summary>
        /// Sets the label of the field appended last; InnerText includes the text of any nested
        /// elements.
        /// </summary>
        public void NewBCLabel(XmlNode Node, ref BaseComponent BaseComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCLabel: Begin");

            int lastIndex = BaseComp.m_FieldList.Count;
            BCField fieldComponent = BaseComp.m_FieldList[lastIndex - 1];
            fieldComponent.Label = Node.InnerText;
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "NewBCLabel: {0}",
                fieldComponent.Label);
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewBCLabel: End");            
        }
    }
}
