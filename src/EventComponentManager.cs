/*
 * Builds a catalogue of event definitions from an XML document and prints it.
 * LoadEventComponentTypes passes each top-level node to ParseECNode, which walks the tree
 * depth-first and carries a current EventComponent down to the children. An ec:Event element
 * creates that event and registers it in m_EventComponentList. ec:Message sets the event's text
 * and ec:BaseComponent appends a base component name to it. The names stay plain strings and
 * nothing here resolves them against base component definitions. GetComponentById looks an event
 * up and EventComponentDumpSummary lists them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Diagnostics;

namespace eventDecoderApp
{
    /// <summary>
    /// Log is stored but is not part of the lookup key, and m_BaseComponentList keeps names in
    /// document order, duplicates included.
    /// </summary>
    public class EventComponent
    {
        public string EventId;
        public string Log;
        public string Source;
        public string Version;
        public string MessageText;
        public List<string> m_BaseComponentList = new List<string>();

        public EventComponent()
        {

        }
    }

    public class EventComponentManager
    {
        private static TraceSource m_TraceSource = new TraceSource("EventDecoderApp");
        /// <summary>
        /// Keyed by EventId, Source and Version joined by ';', e.g. "12;App;2".
        /// </summary>
        Dictionary<string, EventComponent> m_EventComponentList = new Dictionary<string, EventComponent>();
        
        public EventComponentManager()
        {

        }

        /// <summary>
        /// Arguments go in Id, Source, Version order to match the key NewECEvent builds, not the
        /// Id, Version order of the attribute checks; the result is null when no event has that
        /// key.
        /// </summary>
        public EventComponent GetComponentById(string EventId, string EventSrc, string EventVersion)
        {
            string key = string.Format("{0};{1};{2}", EventId, EventSrc, EventVersion);
            EventComponent foundComponent = null;

            if (!m_EventComponentList.TryGetValue(key, out foundComponent))
            {
                return null;
            }

            return foundComponent;
        }


        public EDStatus LoadEventComponentTypes(XmlDocument Document)
        {
            // Each top-level node starts with a placeholder event that is never registered, so
            // ec:Message or ec:BaseComponent nodes met before any ec:Event are applied to it and
            // dropped.
            System.Collections.IEnumerator nodesEnumerator = Document.GetEnumerator();
            while (nodesEnumerator.MoveNext())
            {
                XmlNode childNode = (XmlNode)nodesEnumerator.Current;
                EventComponent newEventComp = new EventComponent();
                newEventComp.EventId = "DUMMY";
                EDStatus status = ParseECNode(childNode, ref newEventComp);
                if (status != EDStatus.Success)
                {
                    // Returns the first failing status; events registered earlier remain loaded.
                    return status;
                }
            }

            return EDStatus.Success;
        }

        /// <summary>
        /// Writes the event count, then each event as EventComp(Id;Source;Version;name count)
        /// followed by one tabbed line per base component name, in dictionary enumeration order.
        /// </summary>
        public void EventComponentDumpSummary(EventFormatter Formatter)
        {
            string tempString;
            tempString = string.Format("Event Components: {0}",
                m_EventComponentList.Count());
            Formatter.WriteToOutput(tempString);

            foreach (KeyValuePair<string, EventComponent> pair in m_EventComponentList)
            {
                EventComponent newComp = pair.Value;
                tempString = string.Format("EventComp({0};{1};{2};{3})", newComp.EventId,
                    newComp.Source, newComp.Version, newComp.m_BaseComponentList.Count);
                Formatter.WriteToOutput(tempString);

                foreach (string newBaseComp in newComp.m_BaseComponentList)
                {
                    tempString = string.Format("\tComponent({0})", newBaseComp);
                    Formatter.WriteToOutput(tempString);
                }
            }
        }

        /// <summary>
        /// Checks Id, Version, Log and Source in that order; the first missing one throws
        /// EventComponentAttributeNotFoundException and nothing is registered. On success the event
        /// is stored before its children are parsed, so later additions show on the stored object.
        /// </summary>
        private EventComponent NewECEvent(XmlNode Node)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewECEvent: Begin");
            XmlAttributeCollection toBeCheckedAttributes = Node.Attributes;
            if (toBeCheckedAttributes == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewECEvent: NoAttributesFound");
                throw new EventComponentAttributeNotFoundException("No attributes found");
            }

            XmlAttribute foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("Id");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewECEvent: AttributeNotFound(Id)");
                throw new EventComponentAttributeNotFoundException("Attribute 'Id' not found");
            }
            EventComponent newEvent = new EventComponent();
            newEvent.EventId = foundAttr.Value;

            foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("Version");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewECEvent: AttributeNotFound(Version)");
                throw new EventComponentAttributeNotFoundException("Attribute 'Version' not found");
            }
            newEvent.Version = foundAttr.Value;
            foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("Log");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewECEvent: AttributeNotFound(Log)");
                throw new EventComponentAttributeNotFoundException("Attribute 'Log' not found");
            }
            newEvent.Log = foundAttr.Value;

            foundAttr = (XmlAttribute)toBeCheckedAttributes.GetNamedItem("Source");
            if (foundAttr == null)
            {
                m_TraceSource.TraceEvent(TraceEventType.Error, 0, "NewECEvent: AttributeNotFound(Source)");
                throw new EventComponentAttributeNotFoundException("Attribute 'Source' not found");
            }
            newEvent.Source = foundAttr.Value;

            string key = string.Format("{0};{1};{2}", newEvent.EventId,
                newEvent.Source, newEvent.Version);

            // Throws ArgumentException on a repeated key; ParseECNode turns it into an error status.
            m_EventComponentList.Add(key, newEvent);

            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewECEvent: End");

            return newEvent;
        }

        /// <summary>
        /// Handles Node, then each child in order with the event that is current after Node. A
        /// failing child stops the loop and its status is passed up, so an ec:Event with bad
        /// attributes at any depth ends LoadEventComponentTypes with Error.
        /// </summary>
        private EDStatus ParseECNode(XmlNode Node, ref EventComponent EventComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ParseECNode: Begin");
            // A null current event gives InvalidParameter before Node is read.
            if (EventComp == null)
            {
                return EDStatus.InvalidParameter;
            }
            EventComponent newEventComp = EventComp;
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "ParseECNode: Name {0}", Node.Name);
            // Matching uses the prefixed name, so elements need the ec prefix; all other nodes
            // only have their children visited.
            switch (Node.Name)
            {
                case "ec:Event":
                    // Missing attributes and a repeated Id;Source;Version key both become
                    // EDStatus.Error, and this node's children are skipped.
                    try
                    {
                        newEventComp = NewECEvent(Node);
                    }
                    catch (EventComponentAttributeNotFoundException ex)
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "ParseECNode EXCEPTION: {0}", ex.Message);
                        return EDStatus.Error;
                    }
                    catch (ArgumentException ex)
                    {
                        m_TraceSource.TraceEvent(TraceEventType.Error, 0, "ParseECNode EXCEPTION: {0}", ex.Message);
                        return EDStatus.Error;
                    }
                    break;
                case "ec:Message":
                    NewECMessage(Node, ref newEventComp);
                    break;
                case "ec:BaseComponent":
                    NewECBaseComponent(Node, ref newEventComp);
                    break;
                default:

                    break;

            }

            if (Node.HasChildNodes)
            {
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    m_TraceSource.TraceEvent(TraceEventType.Information, 0, "ParseECNode: CallAgain {0}", newEventComp);
                    // The child can only replace its own local copy, so this method's newEventComp
                    // changes solely when Node itself is an ec:Event.
                    EDStatus status = ParseECNode(Node.ChildNodes[i], ref newEventComp);
                    if (status != EDStatus.Success)
                    {
                        return status;
                    }
                }
            }
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ParseECNode: End");

            return EDStatus.Success;
        }

        /// <summary>
        /// Appends the element's full InnerText as the name, with no trimming and no check that
        /// such a base component was loaded.
        /// </summary>
        private void NewECBaseComponent(XmlNode Node, ref EventComponent EventComp)
        {
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewECBaseComponent: Begin");

            string newBaseCompName = Node.InnerText;
            m_TraceSource.TraceEvent(TraceEventType.Information, 0, "NewECBaseComponent: {0}", newBaseCompName);

            EventComp.m_BaseComponentList.Add(newBaseCompName);
            m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, "NewECBaseComponent: End");
        }
        /// <summary>
        /// Overwrites MessageText, so when one event has several ec:Message nodes the last in
        /// document order wins.
        /// </summary>
        private void NewECMessage(XmlNode Node, ref EventComponent EventComp)
        {
            EventComp.MessageText = Node.InnerText;
        }


    }
}
