/*
 * Contract for a device back end: connecting and disconnecting, reading into an XML document,
 * writing, setting time, running custom commands, fetching a log, and raising a version-mismatch
 * event.
 */
using System.Collections.Generic;
using System.Xml;

namespace WelteRex.Interface
{
    public interface IMemoryOperations
    {
        void Disconnect();

        void Connect();

        Dictionary<string, string> DeviceWarnings { get; }
        
        XmlDocument ProcessReading();
        
        void ProcessWriting(XmlDocument inDoc);

        void ProcessTime(XmlDocument inDoc);

        void ProcessCustomCommand(XmlDocument inDoc, CustomCommandProperties props);

        string ProcessLog();

        XmlDocument connectionProperties { get; set; }

        event VersionEventHandler VersionMissmatch;

        /// <summary>
        /// Receives connection properties, a numeric communication type, extra values as XML, and a
        /// list of field-to-shown-text dictionaries.
        /// </summary>
        void initDevice(XmlDocument cProps,
            int commType,
            XmlDocument additionalValues,
            List<ChangeDic> SwapDics);
    }
}
