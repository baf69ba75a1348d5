/*
 * Drives a device through XML configurations that describe each exchange as hex command bytes, to
 * read settings into a new XML document, write settings, set its clock, run named custom commands
 * or collect a log. The constructor loads the device class by reflection, and initDevice must run
 * before Connect or any operation, because it supplies the connection properties, additional
 * values, swap dictionaries and retry count. Each public operation checks the connection, runs the
 * configuration's pre-operations, does its own commands, then runs its post-operations. Device
 * responses saved under SAVEAS keys go into one shared dictionary that later version checks,
 * conditions and properties read back. Named conversions and element operations are methods on the
 * device, found and called through InvokeCommand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;

using log4net;
using WelteRex.Interface;
using WelteRex.Device;
using WelteRex.Media;
using WelteRex.Language;

namespace WelteRex.ReadWriteIO
{
    public class TTMemoryOperations : IMemoryOperations
    {
        /// <summary>
        /// Explicit interface property with its own storage; it is separate from the private
        /// connectionProperties field that initDevice fills and Connect uses.
        /// </summary>
        XmlDocument IMemoryOperations.connectionProperties { get; set; }

        #region Class-Level Private Variables
        private ILog logger;
        /// <summary>
        /// Panel IDs written in non-legacy mode: ProcessWriting truncates over-long values to their
        /// LENGTH only for these IDs.
        /// </summary>
        private static readonly string[] newPanels = { "IRIS8_PANEL", "IRIS4_PANEL", "ECLIPSE32_ECLIPSE32", "ECLIPSE99_ECLIPSE" };

        /// <summary>
        /// Number of send attempts per command in CommunicateWithDevice; 3 unless the connection
        /// properties give RETRYCOUNT. With 0, no attempt is made and every command fails as
        /// unanswered.
        /// </summary>
        private int RetryCount;
        string BasePath;
        private TTDevice device;
        private XmlDocument readConfig;
        private XmlDocument writeConfig;
        private XmlDocument logConfig;
        private XmlDocument timeConfig;
        private XmlDocument customCommandConfig;
        /// <summary>
        /// PARAM list whose VALUE attributes are appended to commands through ADDITION attributes,
        /// in both reading and writing.
        /// </summary>
        private XmlDocument AdditionalValues;
        /// <summary>
        /// Maps used by ChangeElement to swap an element ID according to a property value.
        /// </summary>
        private List<ChangeDic> SwapDics;
        private XmlDocument connectionProperties;

        /// <summary>
        /// Device responses keyed by SAVEAS name. Entries persist for the life of this instance, so
        /// a later save under the same key overwrites the earlier response. VERSIONING,
        /// CONDITIONSAVEDDATA and SAVEDKEY lookups read from it and throw KeyNotFoundException if
        /// the key was never saved.
        /// </summary>
        private Dictionary<string, byte[]> SavedResponses;
        #endregion

        /// <summary>
        /// Raised when the device version is not in the supported list; a handler that sets Cancel
        /// aborts with a ConnectException, and with no handler the operation continues.
        /// </summary>
        public event VersionEventHandler VersionMissmatch;

        #region Constructor
        public TTMemoryOperations(string basePath, XmlDocument rconfig, XmlDocument wconfig, XmlDocument lconfig,
            XmlDocument tconfig, XmlDocument ccconfig, string deviceClass)
        {
            logger = LogManager.GetLogger(GetType());

            BasePath = basePath;

            SavedResponses = new Dictionary<string, byte[]>();

            // ldr.ClassName serves both as the assembly name to load and as the type name looked
            // up in that assembly; the device is constructed with basePath as its only argument.
            DynamicLoaderBits ldr = new DynamicLoaderBits(deviceClass);
            Assembly deviceAssembly = Assembly.Load(ldr.ClassName);

            device = (TTDevice)Activator.CreateInstance(deviceAssembly.GetType(ldr.ClassName),
                new object[] { basePath });

            readConfig = rconfig;
            writeConfig = wconfig;
            logConfig = lconfig;
            timeConfig = tconfig;
            customCommandConfig = ccconfig;
            RetryCount = 3;
        }

        /// <summary>
        /// commType is cast straight to TTCommunicationType. RETRYCOUNT is read from the last child
        /// of cProps, so cProps needs a root element, and a non-integer value throws
        /// FormatException.
        /// </summary>
        public void initDevice(XmlDocument cProps, int commType, XmlDocument additionalValues, List<ChangeDic> SwapDics)
        {
            device.AdditionalValues = additionalValues;
            device.CommunicationType = (TTCommunicationType)commType;
            this.SwapDics = SwapDics;

            connectionProperties = cProps;
            AdditionalValues = additionalValues;

            if (connectionProperties.LastChild.Attributes["RETRYCOUNT"] != null)
            {
                RetryCount = Int32.Parse(connectionProperties.LastChild.Attributes["RETRYCOUNT"].Value);
            }
        }

        public Dictionary<string, string> DeviceWarnings
        {
            // Hands out the device's own dictionary rather than a copy taken here.
            get { return device.Warnings; }
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Parses pairs of hex digits into bytes, e.g. "0A1F" gives {0x0A, 0x1F}. With odd length
        /// the last digit is dropped ("ABC" gives {0xAB}), an empty string gives an empty array,
        /// and non-hex digits throw FormatException.
        /// </summary>
        public static byte[] String2ByteArray(string ins)
        {
            byte[] result = new byte[ins.Length / 2];
            for (int i = 0; i < ins.Length - 1; i += 2)
            {
                string s = ins.Substring(i, 1) + ins.Substring(i + 1, 1);

                result[i / 2] = Convert.ToByte(s, 16);
            }
            return result;
        }

        /// <summary>
        /// Turns length bytes of data at bytePos into the string stored as a property VALUE:
        /// through the named device method when operation is set, otherwise as uppercase hex.
        /// </summary>
        private string Hw2MemoryDataOperation(byte[] data, int bytePos, int length, string operation, int inc)
        {
            if (operation != "")
            {
                string changedValue = "";
                Object[] options = { data, bytePos, length, changedValue };
                // The device method writes its result into the fourth argument; reflection copies
                // by-reference arguments back into the options array, which is why options[3] is
                // read afterwards.
                InvokeCommand(operation, options);

                if (inc != 0)
                {
                    // The increment assumes the operation returned a decimal number: "41" with inc
                    // 2 becomes "43", while a non-numeric result throws FormatException.
                    options[3] = Convert.ToString(Convert.ToInt32(options[3].ToString()) + inc);
                }
                return options[3].ToString();
            }

            // With no operation, the increment is added to the first byte of a copy of the
            // caller's array and wraps at 256, so a saved response stays as received.
            data = (byte[])data.Clone();
            data[bytePos] = (byte)(data[bytePos] + inc);
            return ByteArray2Hex(data, bytePos, length);
        }

        /// <summary>
        /// Converts a stored string into bytes for the device: either a device method fills the
        /// second argument (the one-byte array is only a placeholder), or the string is parsed as
        /// hex.
        /// </summary>
        private byte[] Memory2HwDataOperation(string data, string operation)
        {
            if (operation != "")
            {
                byte[] result = new byte[1];
                Object[] options = { data, result };
                InvokeCommand(operation, options);
                return (byte[])options[1];
            }
            return String2ByteArray(data);
        }

        /// <summary>
        /// Returns a new array holding arr1 then arr2; neither input is changed.
        /// </summary>
        public static byte[] AddArrays(byte[] arr1, byte[] arr2)
        {
            byte[] workspace = new byte[arr1.Length + arr2.Length];
            Array.Copy(arr1, 0, workspace, 0, arr1.Length);
            Array.Copy(arr2, 0, workspace, arr1.Length, arr2.Length);

            return workspace;
        }

        /// <summary>
        /// Two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF". Reading past the end
        /// of inarr throws IndexOutOfRangeException, and size 0 gives "".
        /// </summary>
        public static string ByteArray2Hex(byte[] inarr, int pos, int size)
        {
            string result = "";
            string str = "";
            for (int i = pos; i < pos + size; i++)
            {
                str = Convert.ToString(inarr[i], 16);
                if (str.Length == 1) { str = "0" + str; }
                result += str;
            }
            return result.ToUpper();
        }
        #endregion

        #region Process Reading
        /// <summary>
        /// Returns the field itself, so when pre-operations replace a configuration root for a
        /// device version, the replacement persists for later calls on this instance.
        /// </summary>
        private XmlDocument GetRightConfig(Operation op)
        {
            switch (op)
            {
                case Operation.Download:
                    return readConfig;
                case Operation.Upload:
                    return writeConfig;
                case Operation.Log:
                    return logConfig;
                case Operation.Clock:
                    return timeConfig;
                case Operation.CustomCommand:
                    return customCommandConfig;
                default:
                    return readConfig;
            }
        }

        /// <summary>
        /// OKVALUE holds '|'-separated hex alternatives compared with the answer at OKBYTE; e.g.
        /// OKVALUE "06|15" with OKBYTE 0 accepts an answer starting with 0x06 or 0x15. The
        /// comparison is case-sensitive against uppercase hex, so alternatives must be written in
        /// uppercase. With OKVALUE present, OKBYTE is required.
        /// </summary>
        private bool ValidateAnswer(byte[] res, XmlNode nodeCmd)
        {
            if (nodeCmd.Attributes["OKVALUE"] == null) { return true; }
            int pos = Int32.Parse(nodeCmd.Attributes["OKBYTE"].Value);

            foreach (string s in nodeCmd.Attributes["OKVALUE"].Value.Split('|'))
            {
                // An answer too short for this alternative does not match it.
                if (res.Length < pos + s.Length / 2) { continue; }
                string val = ByteArray2Hex(res, pos, s.Length / 2);

                if (s == val)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends one command with retries and returns the validated answer. An ADDITION attribute
        /// on the node first appends the bytes of the named additional PARAM, converted by
        /// ADDITIONOPERATION or as hex.
        /// </summary>
        private byte[] CommunicateWithDevice(byte[] commandArgument, XmlNode validationNode)
        {
            string validationAdditionValue = "";
            if (validationNode.Attributes["ADDITION"] != null)
            {
                validationAdditionValue = validationNode.Attributes["ADDITION"].Value;
            }

            string additionOperation = "";
            if (validationNode.Attributes["ADDITIONOPERATION"] != null)
            {
                additionOperation = validationNode.Attributes["ADDITIONOPERATION"].Value;
            }

            if (validationAdditionValue != "")
            {
                // Throws NullReferenceException if no PARAM carries the requested ID.
                string additionalValue = AdditionalValues.LastChild.SelectSingleNode(String.Format("PARAM[@ID='{0}']", validationAdditionValue)).Attributes["VALUE"].Value;
                commandArgument = AddArrays(commandArgument, Memory2HwDataOperation(additionalValue, additionOperation));
            }

            byte[] result = null;
            Exception exp = null;

            // Timeouts are retried silently; other exceptions are logged and retried, and the last
            // one is rethrown if every attempt fails. A ValidationException ends the loop at once
            // by pushing i to RetryCount.
            for (int i = 0; i < RetryCount; i++)
            {
                try
                {
                    result = device.SendCommand(commandArgument);
                }
                catch (ValidationException ve)
                {
                    exp = ve;
                    i = RetryCount;
                }
                catch (TimeoutException)
                {
                }
                catch (Exception e)
                {
                    logger.Error("CommunicateWithDevice: " + e.ToString());
                    exp = e;
                }
                if (null != result)
                {
                    break;
                }
            }

            // A null result with no stored exception means every attempt timed out.
            if (result == null)
            {
                if (exp != null)
                    throw exp;

                logger.Error("No response from device");
                throw new ReadException(Translations.Translate("RW_NO_RESPONSE_FROM_DEVICE"));
            }

            // The answer is validated only after a response arrives, so a wrong answer is not
            // retried.
            if (!ValidateAnswer(result, validationNode))
            {
                throw new ReadException(Translations.Translate("RW_INVALID_REPONSE_FROM_DEVICE"));
            }

            return result;
        }

        private void ProcessPreOperations(Operation op)
        {
            ProcessPreOperations(op, true);
        }

        /// <summary>
        /// Sends every pre-operation command and saves answers under SAVEAS. If VERSIONING is
        /// present, the version hex read from a saved answer selects a VERSION whose FILE, under
        /// BasePath's readwrite folder, replaces the configuration root.
        /// </summary>
        private void ProcessPreOperations(Operation op, bool handleVersions)
        {
            XmlDocument config = GetRightConfig(op);
            foreach (object obj in config.LastChild.SelectNodes("PREOPERATIONS/OPERATION"))
            {
                foreach (XmlNode nodeCmd in (obj as XmlNode).SelectNodes("COMMANDS/COMMAND"))
                {
                    byte[] commandArgument = String2ByteArray(nodeCmd.Attributes["BYTES"].Value);
                    byte[] responseFromDevice = CommunicateWithDevice(commandArgument, nodeCmd);

                    if (nodeCmd.Attributes["SAVEAS"] != null)
                    {
                        if (SavedResponses.ContainsKey(nodeCmd.Attributes["SAVEAS"].Value))
                        {
                            SavedResponses[nodeCmd.Attributes["SAVEAS"].Value] = responseFromDevice;
                        }
                        else
                        {
                            SavedResponses.Add(nodeCmd.Attributes["SAVEAS"].Value, responseFromDevice);
                        }
                    }
                }
            }

            XmlNode versionNode = config.LastChild.SelectSingleNode("PREOPERATIONS/VERSIONING");
            if (versionNode != null)
            {
                // Handle supported versions
                if (handleVersions && _HandleSupportedVersions(versionNode) == SupportedVersionsResult.NotSupportedContinue) { ProcessPreOperations(op, false); return; }

                string val = ByteArray2Hex(SavedResponses[versionNode.Attributes["SAVEDDATA"].Value], Int32.Parse(versionNode.Attributes["BYTE"].Value), Int32.Parse(versionNode.Attributes["LENGTH"].Value));

                foreach (XmlNode versionSettingsNode in versionNode.SelectNodes("VERSION"))
                {
                    // VALUE must be uppercase hex to match; when no VERSION matches, the
                    // configuration stays as it is.
                    if (val == versionSettingsNode.Attributes["VALUE"].Value)
                    {
                        string filepath = BasePath + "readwrite\\" + versionSettingsNode.Attributes["FILE"].Value;
                        XmlDocument xdoc = new XmlDocument();
                        xdoc.Load(filepath);
                        XmlNode deviceConfigNode = config.LastChild;
                        XmlNode deviceCustomConfigNode = config.ImportNode(xdoc.LastChild, true);
                        // Replacing the root in the shared configuration document means later
                        // lookups on LastChild, such as the ELEMENTS or WRITEOPERATIONS sections,
                        // see the version-specific layout.
                        config.ReplaceChild(deviceCustomConfigNode, deviceConfigNode);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The supported set is every VERSION VALUE plus the SUPPORTEDVERSIONS list with spaces
        /// removed, split on ',' or '|'; e.g. "0102, 0103|0200" adds "0102", "0103" and "0200". A
        /// version in the set returns Supported.
        /// </summary>
        private SupportedVersionsResult _HandleSupportedVersions(XmlNode nodeVersions)
        {
            // No supported versions set, list default as supported
            if (nodeVersions.Attributes["SUPPORTEDVERSIONS"] == null) { return SupportedVersionsResult.Supported; }

            string val = ByteArray2Hex(SavedResponses[nodeVersions.Attributes["SAVEDDATA"].Value], Int32.Parse(nodeVersions.Attributes["BYTE"].Value), Int32.Parse(nodeVersions.Attributes["LENGTH"].Value));

            var supportedVersionNodes = nodeVersions.SelectNodes("VERSION");
            List<string> supportedVersions = new List<string>();

            foreach (XmlNode supportedVersionNode in supportedVersionNodes)
            {
                if (supportedVersionNode.Attributes["VALUE"] != null)
                {
                    supportedVersions.Add(supportedVersionNode.Attributes["VALUE"].Value);
                }
            }

            supportedVersions.AddRange(nodeVersions.Attributes["SUPPORTEDVERSIONS"].Value.Replace(" ", "").Split(new char[] { ',', '|' }));

            string message = "Unsupported device. Would you like to continue?";
            if (nodeVersions.Attributes["ERRORMESSAGE"] != null)
            {
                message = nodeVersions.Attributes["ERRORMESSAGE"].Value;
            }

            if (!supportedVersions.Contains(val))
            {
                VersionEventArgs e = new VersionEventArgs(message);
                if (VersionMissmatch != null)
                {
                    VersionMissmatch(this, e);
                }

                // A handler sets Cancel on the event args to stop; the exception then leaves the
                // whole operation before any further command is sent.
                if (e.Cancel)
                {
                    throw new ConnectException(new VersionMissmatchException(message));
                }

                return SupportedVersionsResult.NotSupportedContinue;
            }

            return SupportedVersionsResult.Supported;
        }

        private enum SupportedVersionsResult
        {
            Supported,
            NotSupportedContinue
        }

        /// <summary>
        /// Sends the post-operation commands only for their validation; their answers are neither
        /// saved nor returned.
        /// </summary>
        private void ProcessPostOperations(Operation op)
        {
            XmlDocument config = GetRightConfig(op);
            foreach (object obj in config.LastChild.SelectNodes("POSTOPERATIONS/OPERATION"))
            {
                foreach (XmlNode nodeCmd in (obj as XmlNode).SelectNodes("COMMANDS/COMMAND"))
                {
                    byte[] commandArgument = String2ByteArray(nodeCmd.Attributes["BYTES"].Value);
                    CommunicateWithDevice(commandArgument, nodeCmd);
                }
            }
        }

        /// <summary>
        /// Sends each command under srcRoot in document order and returns all answers joined in
        /// that order, e.g. answers {0x01,0x02} and {0x03} give {0x01,0x02,0x03}. Returns null when
        /// there are no commands. Each answer is also saved under its SAVEAS key.
        /// </summary>
        private byte[] ProcessCommands(XmlNode srcRoot)
        {
            byte[] commandArguments = null;
            foreach (XmlNode nodeCmd in srcRoot.SelectNodes("COMMANDS/COMMAND"))
            {
                byte[] commandArgument = String2ByteArray(nodeCmd.Attributes["BYTES"].Value);
                byte[] responseFromDevice = CommunicateWithDevice(commandArgument, nodeCmd);

                if (commandArguments == null)
                {
                    commandArguments = responseFromDevice;
                }
                else
                {
                    commandArguments = AddArrays(commandArguments, responseFromDevice);
                }
                string savedKey = "";
                if (nodeCmd.Attributes["SAVEAS"] != null)
                {
                    savedKey = nodeCmd.Attributes["SAVEAS"].Value;
                }

                if (savedKey != "")
                {
                    if (SavedResponses.ContainsKey(savedKey))
                    {
                        SavedResponses[savedKey] = responseFromDevice;
                    }
                    else
                    {
                        SavedResponses.Add(savedKey, responseFromDevice);
                    }
                }
            }
            return commandArguments;
        }

        /// <summary>
        /// Adds a PROPERTIES child to destRoot with one PROPERTY (ID, VALUE) per source PROPERTY.
        /// BYTE defaults to 0; the value comes from a masked single byte, from a saved response
        /// named by SAVEDKEY, or from data, in that order of precedence.
        /// </summary>
        private void AddProperties(XmlNode srcRoot, XmlNode destRoot, byte[] data)
        {
            XmlNode destParamNode = destRoot.OwnerDocument.CreateNode(XmlNodeType.Element, "PROPERTIES", null);
            destRoot.AppendChild(destParamNode);
            foreach (XmlNode srcParamNode in srcRoot.SelectNodes("PROPERTIES/PROPERTY"))
            {
                XmlNode destChildParamNode = destRoot.OwnerDocument.CreateNode(XmlNodeType.Element, "PROPERTY", null);
                destParamNode.AppendChild(destChildParamNode);
                XmlAttribute nameAttr = destRoot.OwnerDocument.CreateAttribute("ID");
                destChildParamNode.Attributes.Append(nameAttr);
                nameAttr.Value = srcParamNode.Attributes["ID"].Value;

                XmlAttribute valueAttr = destRoot.OwnerDocument.CreateAttribute("VALUE");
                destChildParamNode.Attributes.Append(valueAttr);

                int position = 0;
                if (srcParamNode.Attributes["BYTE"] != null)
                {
                    position = Int32.Parse(srcParamNode.Attributes["BYTE"].Value);
                }

                int length;
                if (srcParamNode.Attributes["LENGTH"] != null)
                {
                    length = Int32.Parse(srcParamNode.Attributes["LENGTH"].Value);
                }
                else
                {
                    // Without LENGTH, the property takes all bytes from BYTE to the end of the
                    // saved response named by SAVEDKEY, or else of the concatenated command
                    // responses.
                    length = (srcParamNode.Attributes["SAVEDKEY"] != null ? SavedResponses[srcParamNode.Attributes["SAVEDKEY"].Value] : data).Length - position;
                }

                string operation = "";
                if (srcParamNode.Attributes["OPERATION"] != null)
                {
                    operation = srcParamNode.Attributes["OPERATION"].Value;
                }

                int inc = 0;
                if (srcParamNode.Attributes["INC"] != null)
                {
                    inc = Int32.Parse(srcParamNode.Attributes["INC"].Value);
                }

                string savedKey = "";
                if (srcParamNode.Attributes["SAVEDKEY"] != null)
                {
                    savedKey = srcParamNode.Attributes["SAVEDKEY"].Value;
                }

                if (srcParamNode.Attributes["MASK"] != null)
                {
                    // MASK always reads from data at BYTE, even when SAVEDKEY is present.
                    byte tempData = Convert.ToByte(data[position] & Convert.ToByte(srcParamNode.Attributes["MASK"].Value, 16));
                    int shift = 0;
                    if (srcParamNode.Attributes["SHIFT"] != null)
                    {
                        shift = Int32.Parse(srcParamNode.Attributes["SHIFT"].Value);
                        // A negative SHIFT moves right and a positive one left; e.g. byte 0xB4
                        // with MASK "F0" and SHIFT -4 gives 0x0B, stored as "0B". A left shift
                        // that passes 0xFF, such as 0xF0 << 1, throws OverflowException in
                        // Convert.ToByte.
                        if (shift < 0)
                        {
                            shift = -shift;
                            tempData = Convert.ToByte(tempData >> shift);
                        }
                        else
                        {
                            tempData = Convert.ToByte(tempData << shift);
                        }
                    }
                    byte[] arrS = { tempData };
                    valueAttr.Value = Hw2MemoryDataOperation(arrS, 0, 1, operation, inc);
                }
                else if (savedKey != "")
                {
                    valueAttr.Value = Hw2MemoryDataOperation(SavedResponses[savedKey], position, length, operation, inc);
                }
                else
                {
                    valueAttr.Value = Hw2MemoryDataOperation(data, position, length, operation, inc);
                }
            }
        }

        /// <summary>
        /// An element without CONDITIONBYTE always passes. Otherwise CONDITIONLENGTH bytes of the
        /// saved response at CONDITIONBYTE are compared as hex with CONDITIONVALUE, ignoring case,
        /// so "0a" matches "0A".
        /// </summary>
        private bool ConditionOk(XmlNode node)
        {
            if (node.Attributes["CONDITIONBYTE"] == null)
            {
                return true;
            }

            string devValue = ByteArray2Hex(
                SavedResponses[node.Attributes["CONDITIONSAVEDDATA"].Value],
                Int32.Parse(node.Attributes["CONDITIONBYTE"].Value),
                Int32.Parse(node.Attributes["CONDITIONLENGTH"].Value));

            string condValue = node.Attributes["CONDITIONVALUE"].Value;
            return (devValue.ToUpper() == condValue.ToUpper());
        }

        /// <summary>
        /// Walks source ELEMENT nodes depth first; for each one whose condition passes it sends its
        /// commands, records its properties, optionally renames it, and recurses into child
        /// ELEMENTS. Device traffic therefore follows document order, and answers saved by earlier
        /// elements are visible to later conditions. A failed condition on srcRoot gives an empty
        /// ELEMENTS node.
        /// </summary>
        private XmlNode GetSubElements(XmlNode srcRoot, XmlDocument destDoc, XmlNode destNode)
        {
            XmlNode destEleNode = destDoc.CreateNode(XmlNodeType.Element, "ELEMENTS", null);
            if (destNode != null)
            {
                destNode.AppendChild(destEleNode);
            }

            if (!ConditionOk(srcRoot))
            {
                return destEleNode;
            }

            foreach (XmlNode srcEleNode in srcRoot.SelectNodes("ELEMENT"))
            {
                if (!ConditionOk(srcEleNode))
                {
                    continue;
                }

                XmlNode destChildEleNode = destDoc.CreateNode(XmlNodeType.Element, "ELEMENT", null);
                XmlAttribute nameAttr = destDoc.CreateAttribute("ID");
                nameAttr.Value = srcEleNode.Attributes["ID"].Value;
                destChildEleNode.Attributes.Append(nameAttr);

                // Nested levels go under an ELEMENTS container; at the top level, with no
                // destNode, the element becomes the document's root instead.
                if (destNode != null)
                {
                    destEleNode.AppendChild(destChildEleNode);
                }
                else
                {
                    // An XmlDocument holds only one root element, so at the top level at most one
                    // ELEMENT may pass its condition; a second one makes AppendChild throw
                    // InvalidOperationException.
                    destDoc.AppendChild(destChildEleNode);
                    destEleNode = destChildEleNode;
                    XmlAttribute xmlVersionAttr = destDoc.CreateAttribute("XMLVERSION");
                    xmlVersionAttr.Value = srcRoot.OwnerDocument.LastChild.Attributes["XMLVERSION"].Value;
                    destChildEleNode.Attributes.Append(xmlVersionAttr);
                }

                byte[] data;
                data = ProcessCommands(srcEleNode);
                AddProperties(srcEleNode, destChildEleNode, data);

                // OPERATION renames the element ID through a device method fed with the value of
                // the property named by PROPERTY; a missing property throws
                // NullReferenceException.
                if (srcEleNode.Attributes["OPERATION"] != null)
                {
                    string propId = srcEleNode.Attributes["PROPERTY"].Value;
                    XmlNode propNode = destChildEleNode.SelectSingleNode("PROPERTIES/PROPERTY[@ID='" + propId + "']");
                    string propVal = propNode.Attributes["VALUE"].Value;
                    ProcessElementOperation(destChildEleNode,
                        srcEleNode.Attributes["OPERATION"].Value,
                        propVal);


                }
                // Runs after any OPERATION rename, so the swap dictionaries are matched against
                // the possibly renamed ID.
                if (srcEleNode.Attributes["DEVPROPERTY"] != null)
                {
                    string propId = srcEleNode.Attributes["DEVPROPERTY"].Value;
                    XmlNode propNode = destChildEleNode.SelectSingleNode("PROPERTIES/PROPERTY[@ID='" + propId + "']");
                    string propVal = propNode.Attributes["VALUE"].Value;
                    ChangeElement(destChildEleNode, propId, propVal);
                }

                XmlNode srcChildEleNode = srcEleNode.SelectSingleNode("ELEMENTS");
                if (srcChildEleNode != null)
                {
                    // The recursive call has already placed the container under destChildEleNode;
                    // appending a node to the parent it already has moves it to the end and does
                    // not duplicate it.
                    destChildEleNode.AppendChild(GetSubElements(srcChildEleNode, destDoc, destChildEleNode));
                }
            }

            return destEleNode;
        }

        /// <summary>
        /// Uses the first ChangeDic entry whose element name matches the current ID and whose value
        /// equals propertyValue, and takes that entry's key as the new ID. Needs SwapDics from
        /// initDevice; with no match the ID is kept.
        /// </summary>
        private void ChangeElement(XmlNode node, string propertyID, string propertyValue)
        {
            string elementID = node.Attributes["ID"].Value;
            foreach (ChangeDic dic in SwapDics)
            {
                if (dic.ElementName == elementID)
                {
                    foreach (KeyValuePair<string, string> kvp in dic.Change)
                    {
                        if (propertyValue == kvp.Value)
                        {
                            node.Attributes["ID"].Value = kvp.Key;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The device method receives the property value and writes the new element ID into the
        /// second argument, copied back into options by reflection.
        /// </summary>
        private void ProcessElementOperation(XmlNode node, string operation, string propertyValue)
        {
            string changedValue = "";
            Object[] options = { propertyValue, changedValue };
            InvokeCommand(operation, options);
            node.Attributes["ID"].Value = options[1].ToString();
        }

        /// <summary>
        /// The order matters: pre-operations may replace readConfig's root, so InitBases and the
        /// ELEMENTS lookup must come after them. When no top-level element passes, the result's
        /// root is an empty ELEMENTS node.
        /// </summary>
        public XmlDocument ProcessReading()
        {
            if (!device.IsConnected)
            {
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            }

            ProcessPreOperations(Operation.Download);
            device.InitBases(readConfig);
            XmlDocument result = new XmlDocument();
            result.AppendChild(GetSubElements(readConfig.LastChild.SelectSingleNode("ELEMENTS"), result, null));
            ProcessPostOperations(Operation.Download);

            return result;
        }
        #endregion

        #region Process Writing
        private void CommitWriteCache()
        {
            device.CommitWriteCache();
        }

        /// <summary>
        /// Builds one command from its BYTES/BYTE parts, sends it and saves the answer under
        /// SAVEAS. Each part's hex comes from VALUE, from a clock component, from combined MASKS,
        /// or else from the VALUE at XPATH in inDoc, with DEFAULT used when that lookup or its
        /// increment fails. ADDITION may append a PARAM value to the VALUE or clock hex.
        /// </summary>
        private void WriteOneCommand(XmlNode nodeCommand, XmlDocument inDoc, bool legacyWrite)
        {
            byte[] resultCommand = null;
            foreach (XmlNode nodeByte in nodeCommand.SelectNodes("BYTES/BYTE"))
            {
                string val = "", addition = "", xpath = "", length = "", position = "", operation = "", inc = "0", defval = "";
                if (nodeByte.Attributes["INC"] != null)
                {
                    inc = nodeByte.Attributes["INC"].Value;
                }
                int intInc = Int32.Parse(inc);

                if (nodeByte.Attributes["VALUE"] != null)
                {
                    val = nodeByte.Attributes["VALUE"].Value;
                }
                if (nodeByte.Attributes["XPATH"] != null)
                {
                    xpath = nodeByte.Attributes["XPATH"].Value;
                }
                if (nodeByte.Attributes["OPERATION"] != null)
                {
                    operation = nodeByte.Attributes["OPERATION"].Value;
                }
                if (nodeByte.Attributes["LENGTH"] != null)
                {
                    length = nodeByte.Attributes["LENGTH"].Value;
                }
                if (nodeByte.Attributes["POS"] != null)
                {
                    position = nodeByte.Attributes["POS"].Value;
                }
                if (nodeByte.Attributes["DEFAULT"] != null)
                {
                    defval = nodeByte.Attributes["DEFAULT"].Value;
                }

                byte[] convertedValue = null;

                // Clock parts overwrite VALUE, and the last one present wins; e.g. HOUR with hour
                // 13 and INC 0 gives "d", padded below to "0d".
                if (nodeByte.Attributes["YEAR"] != null)
                {
                    val = Convert.ToString(DateTime.Now.Year + intInc, 16);
                }
                if (nodeByte.Attributes["MONTH"] != null)
                {
                    val = Convert.ToString(DateTime.Now.Month + intInc, 16);
                }
                if (nodeByte.Attributes["DAY"] != null)
                {
                    val = Convert.ToString(DateTime.Now.Day + intInc, 16);
                }
                if (nodeByte.Attributes["HOUR"] != null)
                {
                    val = Convert.ToString(DateTime.Now.Hour + intInc, 16);
                }
                if (nodeByte.Attributes["MINUTES"] != null)
                {
                    val = Convert.ToString(DateTime.Now.Minute + intInc, 16);
                }
                if (nodeByte.Attributes["SECONDS"] != null)
                {
                    val = Convert.ToString(DateTime.Now.Second + intInc, 16);
                }

                if (nodeByte.Attributes["ADDITION"] != null)
                {
                    addition = nodeByte.Attributes["ADDITION"].Value;
                }
                if (addition != "")
                {
                    val += AdditionalValues.LastChild.SelectSingleNode(String.Format("PARAM[@ID='{0}']", addition)).Attributes["VALUE"].Value;
                }

                if (nodeByte.SelectSingleNode("MASKS/MASK") != null)
                {
                    byte maskedValue = 0;
                    // Mask parts are summed with byte wraparound, not ORed; e.g. "03" with SHIFT 4
                    // plus "05" gives 0x30 + 0x05 = 0x35, written "35". Summing equals ORing only
                    // while the shifted fields do not overlap.
                    foreach (XmlNode childMaskNode in nodeByte.SelectNodes("MASKS/MASK"))
                    {
                        string maskXPath = childMaskNode.Attributes["XPATH"].Value;
                        string maskValue = inDoc.LastChild.SelectSingleNode(maskXPath).Attributes["VALUE"].Value;
                        byte tbyte = 0;
                        if (childMaskNode.Attributes["OPERATION"] != null)
                        {
                            // Only the first byte of the operation's output is used.
                            tbyte = Memory2HwDataOperation(maskValue, childMaskNode.Attributes["OPERATION"].Value)[0];
                        }
                        else
                        {
                            tbyte = Convert.ToByte(maskValue, 16);
                        }

                        int shift = 0;
                        if (childMaskNode.Attributes["SHIFT"] != null)
                        {
                            shift = Int32.Parse(childMaskNode.Attributes["SHIFT"].Value);
                            if (shift < 0)
                            {
                                shift = -shift;
                                tbyte = Convert.ToByte(tbyte >> shift);
                            }
                            else
                            {
                                tbyte = Convert.ToByte(tbyte << shift);
                            }
                        }
                        maskedValue = (byte)(maskedValue + tbyte);
                    }
                    val = maskedValue.ToString("x2");
                }
                else if (val == "")
                {
                    // A missing node throws NullReferenceException and an increment outside 0–255
                    // throws OverflowException; the catch turns either into the DEFAULT value.
                    // E.g. "7F" with INC 1 gives "80".
                    try
                    {
                        val = inDoc.LastChild.SelectSingleNode(xpath).Attributes["VALUE"].Value;
                        if (intInc != 0)
                        {
                            val = Convert.ToString(Convert.ToByte(Convert.ToInt32(val, 16) + intInc), 16);
                        }
                    }
                    catch
                    {
                        val = defval;
                    }
                }

                // Odd-length hex gets a leading zero so that String2ByteArray keeps the last
                // digit.
                if (val.Length % 2 == 1)
                {
                    val = "0" + val;
                }

                if (position != "")
                {
                    Int32.Parse(position);
                }

                convertedValue = Memory2HwDataOperation(val, operation);

                int leng;
                if (length == "") leng = convertedValue.Length;
                else leng = Int32.Parse(length);

                // A shorter value is padded with trailing zero bytes, e.g. "0A" with LENGTH 2
                // gives {0x0A, 0x00}. A longer one keeps its leading bytes only in non-legacy mode
                // and is sent whole in legacy mode.
                if (leng > convertedValue.Length)
                {
                    byte[] post = new byte[leng];
                    Array.Copy(convertedValue, 0, post, 0, convertedValue.Length);
                    convertedValue = post;
                }
                else if (!legacyWrite && leng < convertedValue.Length)
                {
                    byte[] post = new byte[leng];
                    Array.Copy(convertedValue, 0, post, 0, leng);
                    convertedValue = post;
                }

                if (resultCommand == null)
                {
                    resultCommand = convertedValue;
                }
                else
                {
                    resultCommand = AddArrays(resultCommand, convertedValue);
                }
            }

            // The command node also acts as the validation node, so its ADDITION, OKBYTE and
            // OKVALUE apply to the assembled bytes.
            byte[] data = CommunicateWithDevice(resultCommand, nodeCommand);

            string savedKey = "";
            if (nodeCommand.Attributes["SAVEAS"] != null)
            {
                savedKey = nodeCommand.Attributes["SAVEAS"].Value;
            }

            if (savedKey != "")
            {
                if (SavedResponses.ContainsKey(savedKey))
                {
                    SavedResponses[savedKey] = data;
                }
                else
                {
                    SavedResponses.Add(savedKey, data);
                }
            }
        }

        /// <summary>
        /// A write runs when it has no CONDITIONXPATH or when that XPath finds a node under inDoc's
        /// root element.
        /// </summary>
        private bool ConditionXPath(XmlNode writeNode, XmlDocument inDoc)
        {
            if (writeNode.Attributes["CONDITIONXPATH"] == null) { return true; }
            return (inDoc.LastChild.SelectSingleNode(writeNode.Attributes["CONDITIONXPATH"].Value) != null);
        }

        /// <summary>
        /// Pre-operations run first because they may replace writeConfig's root with the
        /// version-specific layout. Writes go out in configuration order, and the write cache is
        /// committed before the post-operations.
        /// </summary>
        public void ProcessWriting(XmlDocument inDoc)
        {
            if (!device.IsConnected)
            {
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            }

            ProcessPreOperations(Operation.Upload);

            string panelId = inDoc.FirstChild.Attributes["ID"].Value;
            // The panel ID is read from inDoc's first child; an ID missing from newPanels means
            // legacy mode, which does not truncate over-long values.
            bool legacyWrite = Array.IndexOf(newPanels, panelId) < 0;

            foreach (XmlNode nodeCommand in writeConfig.LastChild.SelectNodes("WRITEOPERATIONS/WRITEOPERATION"))
            {
                if (ConditionXPath(nodeCommand, inDoc))
                {
                    WriteOneCommand(nodeCommand, inDoc, legacyWrite);
                }
            }

            CommitWriteCache();
            ProcessPostOperations(Operation.Upload);
        }

        #endregion

        #region Process Time Synchronization
        /// <summary>
        /// Sends every SETOPERATIONS/OPERATION in legacy mode with no CONDITIONXPATH check and no
        /// cache commit; clock values come from the local time when each part is built.
        /// </summary>
        public void ProcessTime(XmlDocument inDoc)
        {
            if (!device.IsConnected)
            {
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            }

            ProcessPreOperations(Operation.Clock);
            foreach (XmlNode nodeCommand in timeConfig.LastChild.SelectNodes("SETOPERATIONS/OPERATION"))
            {
                WriteOneCommand(nodeCommand, inDoc, true);
            }
            ProcessPostOperations(Operation.Clock);
        }
        #endregion

        #region Process Custom Commands
        /// <summary>
        /// Selects the SETOPERATIONS/OPERATION whose ID equals props.Id; with no match only the
        /// pre- and post-operations run. The command answers are not returned and remain visible
        /// only through SAVEAS keys.
        /// </summary>
        public void ProcessCustomCommand(XmlDocument inDoc, CustomCommandProperties props)
        {
            if (!device.IsConnected)
            {
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            }

            ProcessPreOperations(Operation.CustomCommand);
            XmlNode command = customCommandConfig.LastChild.SelectSingleNode(
                String.Format("SETOPERATIONS/OPERATION[@ID='{0}']", props.Id));

            if (command != null)
            {
                ProcessCommands(command);
            }
            ProcessPostOperations(Operation.CustomCommand);
        }
        #endregion

        #region Process Log
        /// <summary>
        /// LOG_FUNCTION names a device method that receives the device and the StringBuilder and
        /// fills the builder with the log text returned here.
        /// </summary>
        public string ProcessLog()
        {
            if (!device.IsConnected)
            {
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            }

            ProcessPreOperations(Operation.Log);
            StringBuilder sb = new StringBuilder();
            string log_operation = logConfig.LastChild.SelectSingleNode("LOGOPERATIONS").Attributes["LOG_FUNCTION"].Value;
            Object[] options = { device, sb };
            InvokeCommand(log_operation, options);
            ProcessPostOperations(Operation.Log);

            return sb.ToString();
        }
        #endregion

        #region Utillity Private Methods
        /// <summary>
        /// Looks up a public method by name on the device's type, then on its base type, then on
        /// the next one up; the ancestor lookups also reach public static methods, which a lookup
        /// on the derived type leaves out. Static methods are called without a target. Overloads
        /// sharing the name make GetMethod throw AmbiguousMatchException.
        /// </summary>
        private object InvokeCommand(string command, object[] opts)
        {
            object me = device;
            MethodInfo mdinfo = device.GetType().GetMethod(command);
            if (mdinfo == null)
            {
                mdinfo = device.GetType().BaseType.GetMethod(command);
            }
            if (mdinfo == null && device.GetType().BaseType.BaseType != null)
            {
                mdinfo = device.GetType().BaseType.BaseType.GetMethod(command);
            }
            if (mdinfo == null)
            {
                throw new Exception(String.Format("Could not find operation '{0}'", command));
            }
            if ((mdinfo.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
            {
                me = null;
            }
            return mdinfo.Invoke(me, opts);
        }

        public void Disconnect()
        {
            if (device != null)
            {
                device.Disconnect();
            }
        }

        /// <summary>
        /// Errors from dropping an old connection are ignored so that a fresh connection can always
        /// be attempted; it uses the properties from initDevice.
        /// </summary>
        public void Connect()
        {
            try
            {
                Disconnect();
            }
            catch { }


            device.Connect(connectionProperties);
        }

        /// <summary>
        /// Re-encodes the text as UTF-16 little-endian and returns its hex, e.g. "A" gives "4100".
        /// </summary>
        private static string GetUnicodeValue(string s)
        {
            byte[] utf8bytes = Encoding.UTF8.GetBytes(s);
            byte[] unicodeBytes = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, utf8bytes);
            return ByteArray2Hex(unicodeBytes, 0, unicodeBytes.Length);
        }
        #endregion
    }
}
