/*
 * Runs XML-scripted command exchanges with a device to read its memory into a new XML document,
 * write values taken from an input document, set its clock or fetch its log. The constructor loads
 * a TTDevice subclass by reflection and keeps one config document per operation. Each public
 * Process method checks the connection, then runs the config's PREOPERATIONS, then its main part,
 * then its POSTOPERATIONS. Every command goes through CommunicateWithDevice, which retries and
 * validates. Responses tagged SAVEAS go into SavedResponses, where later properties, conditions
 * and version checks read them. Conversions between hex text and device bytes can be delegated to
 * device methods named in the XML and found by reflection.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using log4net;
using WelteRex.Device;
using WelteRex.Media;

using WelteRex.Language;

namespace WelteRex.ReadWrite
{
    /// <summary>
    /// Picks which of the four config documents GetRightConfig hands to the pre- and post-operation
    /// runners.
    /// </summary>
    public enum Operation { Download = 1, Upload = 2, Clock = 3, Log = 4 };

    public class TTMemoryOperations
    {
        ILog logger;

        /// <summary>
        /// Attempts per command in CommunicateWithDevice. With zero the loop never runs, the result
        /// stays null and every command fails with the no-response ReadException.
        /// </summary>
        int RetryCount;
        /// <summary>
        /// Passed to the device constructor and used as the prefix for version-specific config
        /// files, joined to "readwrite\\" with no separator added.
        /// </summary>
        string BasePath;
        TTDevice device;
        /// <summary>
        /// Each document is used through its LastChild as the root element. A version match in
        /// ProcessPreOperations replaces that root inside the stored document, so the swap persists
        /// for every later call on this instance.
        /// </summary>
        XmlDocument readConfig, writeConfig, logConfig, timeConfig, AdditionalValues, connectionProperties;

        /// <summary>
        /// Raw device answers keyed by SAVEAS name. A repeated name overwrites the earlier answer,
        /// and nothing here ever clears the dictionary, so entries outlive the operation that made
        /// them.
        /// </summary>
        Dictionary<string, byte[]> SavedResponses;

        /// <summary>
        /// commType outside 0..3 keeps the device's own communication type. cProps must have a root
        /// element, because RETRYCOUNT is read from its LastChild.
        /// </summary>
        public TTMemoryOperations(string basePath, XmlDocument rconfig, XmlDocument wconfig, XmlDocument lconfig, XmlDocument tconfig, string deviceClass, XmlDocument cProps, int commType, XmlDocument additionalValues)
        {
            logger = LogManager.GetLogger(this.GetType());
            BasePath = basePath;
            SavedResponses = new Dictionary<string, byte[]>();


            DynamicLoaderBits loaderBits = new DynamicLoaderBits(deviceClass);
            // The same ClassName string serves as both the assembly name and the type name. If
            // GetType finds no such type it returns null, and CreateInstance then throws.
            Assembly assembly = Assembly.Load(loaderBits.ClassName);
            // The device type needs a public constructor taking the base path string.
            device = (TTDevice)Activator.CreateInstance(assembly.GetType(loaderBits.ClassName), basePath);
            device.AdditionalValues = additionalValues;

            // The commType is the communication form's tab code (0 RS232, 1 Modem, 2 USB, 3 TCP),
            // which equals the enum value; any other leaves the device's own default in place.
            if (commType >= 0 && commType <= 3)
                device.CommunicationType = (TTCommunicationType)commType;


            connectionProperties = cProps;
            readConfig = rconfig;
            writeConfig = wconfig;
            logConfig = lconfig;
            timeConfig = tconfig;
            AdditionalValues = additionalValues;
            RetryCount = 3;
            // int.Parse throws on a non-numeric RETRYCOUNT, so a malformed attribute aborts
            // construction instead of falling back to 3.
            if (connectionProperties.LastChild.Attributes["RETRYCOUNT"] != null)
                RetryCount = int.Parse(connectionProperties.LastChild.Attributes["RETRYCOUNT"].Value);


        }

        public Dictionary<string, string> DeviceWarnings
        {
            get
            {
                return device.Warnings;
            }
        }


        /// <summary>
        /// Turns each pair of hex digits into one byte, so "0A1F" gives {0x0A, 0x1F}. An odd
        /// trailing digit is dropped ("ABC" gives {0xAB}), an empty string gives an empty array,
        /// and a non-hex pair throws FormatException.
        /// </summary>
        public static byte[] String2ByteArray(string ins)
        {
            byte[] ret = new byte[ins.Length / 2];
            for (int i = 0; i < ins.Length - 1; i += 2)
            {
                string s = ins.Substring(i, 1) + ins.Substring(i + 1, 1);
                ret[i / 2] = Convert.ToByte(s, 16);
            }
            return ret;
        }

        /// <summary>
        /// Turns length bytes of data starting at bytePos into the text stored as a property VALUE.
        /// A named operation is a device method taking (byte[], int, int, string) whose fourth
        /// argument is by-reference; Invoke copies it back into parameters[3], which is why the
        /// result is read from the array afterwards.
        /// </summary>
        private string Hw2MemoryDataOperation(byte[] data, int bytePos, int length, string operation, int inc)
        {
            if (operation != "")
            {
                string ret = "";
                object[] parameters = new object[4];
                parameters[0] = data;
                parameters[1] = bytePos;
                parameters[2] = length;
                parameters[3] = ret;

                MethodInfo mi = device.GetType().GetMethod(operation);
                Object objectInstance = device;

                // Type.GetMethod(string) does not return public static methods declared on a base
                // class, so this second lookup on the direct base picks those up.
                if (mi == null)
                    mi = device.GetType().BaseType.GetMethod(operation);
                if (mi == null)
                    throw new Exception(String.Format("Could not find operation '{0}'", operation));

                // Invoke ignores the target for static methods, but clearing it keeps the call
                // uniform for both kinds.
                if ((mi.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                    objectInstance = null;

                mi.Invoke(objectInstance, parameters);

                if (inc != 0)
                    parameters[3] = Convert.ToString(Convert.ToInt32(parameters[3].ToString()) + inc);

                return parameters[3].ToString();
            }
            else
            {
                // Without an operation, inc is added to the first byte inside the caller's array,
                // which may be an entry of SavedResponses. Convert.ToByte throws for inc below 0
                // or above 255. Example: bytes {0x09, 0x30}, inc 1, length 2 gives "0A30".
                data[bytePos] += Convert.ToByte(inc);
                return ByteArray2Hex(data, bytePos, length);
            }
        }

        /// <summary>
        /// The reverse of Hw2MemoryDataOperation. A named device method takes (string, byte[]) with
        /// the byte array by reference, and its output replaces the placeholder {0}. With no
        /// operation the text is parsed as hex pairs.
        /// </summary>
        private byte[] Memory2HwDataOperation(string data, string operation)
        {
            if (operation != "")
            {
                object[] parameters = new object[2];
                parameters[0] = data;
                parameters[1] = new byte[] { 0 };

                MethodInfo mi = device.GetType().GetMethod(operation);
                Object objectInstance = device;
                if (mi == null)
                    mi = device.GetType().BaseType.GetMethod(operation);
                if (mi == null)
                    throw new Exception(String.Format("Could not find operation '{0}'", operation));

                if ((mi.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                    objectInstance = null;

                mi.Invoke(objectInstance, parameters);

                return (byte[])parameters[1];
            }
            else
                return String2ByteArray(data);
        }

        /// <summary>
        /// Returns a new array holding arr1 followed by arr2; neither input is changed.
        /// </summary>
        public static byte[] AddArrays(byte[] arr1, byte[] arr2)
        {
            byte[] ret = new byte[arr1.Length + arr2.Length];
            Array.Copy(arr1, 0, ret, 0, arr1.Length);
            Array.Copy(arr2, 0, ret, arr1.Length, arr2.Length);
            return ret;
        }

        /// <summary>
        /// Two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF". A size of 0 gives "",
        /// and a range past the array end throws IndexOutOfRangeException.
        /// </summary>
        public static string ByteArray2Hex(byte[] inarr, int pos, int size)
        {
            string ret = "";
            string temp = "";
            for (int i = pos; i < pos + size; i++)
            {
                temp = Convert.ToString(inarr[i], 16);
                if (temp.Length == 1)
                    temp = "0" + temp;
                ret += temp;
            }
            return ret.ToUpper();
        }



        /// <summary>
        /// Any Operation value not listed falls back to the read configuration.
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
                default:
                    return readConfig;
            }
        }

        private bool ValidateAnswer(byte[] res, XmlNode nodeCmd)
        {
            // A command without OKVALUE accepts any non-null answer. With OKVALUE present, OKBYTE
            // is required and gives the offset in the answer.
            if (nodeCmd.Attributes["OKVALUE"] == null)
                return true;

            int pos = int.Parse(nodeCmd.Attributes["OKBYTE"].Value);
            string val = nodeCmd.Attributes["OKVALUE"].Value;

            // OKVALUE holds '|'-separated hex alternatives compared against the answer at OKBYTE.
            // Example: "06|15" with OKBYTE 0 accepts an answer starting 0x06 or 0x15.
            // ByteArray2Hex yields uppercase and the comparison is exact, so alternatives must be
            // written in uppercase to match.
            string[] okvals = val.Split(new char[] { '|' });
            foreach (string okval in okvals)
            {
                // An alternative longer than the answer cannot match it.
                if (pos + okval.Length / 2 > res.Length)
                    continue;
                string ansVal = ByteArray2Hex(res, pos, okval.Length / 2);
                if (okval == ansVal)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sends up to RetryCount times and stops at the first answer that passes ValidateAnswer.
        /// Send exceptions are logged and swallowed. If a later attempt throws, result keeps the
        /// previous attempt's answer, so the final checks see the last answer actually received.
        /// </summary>
        private byte[] CommunicateWithDevice(byte[] commandArgument, XmlNode validationNode)
        {
            byte[] result = null;
            for (int i = 0; i < RetryCount; i++)
            {
                try
                {
                    result = device.SendCommand(commandArgument);
                }
                catch (Exception exc)
                {
                    logger.Error("CommunicateWithDevice: " + exc.ToString());
                }
                if (result != null && ValidateAnswer(result, validationNode))
                    break;
            }

            if (result == null)
            {
                logger.Error("No response from device");
                throw new ReadException(Translations.Translate("RW_NO_RESPONSE_FROM_DEVICE"));
            }


            // When all attempts returned answers but none passed, the exchange is logged and a
            // ReadException ends the whole operation, skipping any remaining commands and the
            // post-operations.
            if (!ValidateAnswer(result, validationNode))
            {
                logger.Error(String.Format("Invalid reponse from device: {0}", DisplayComm(commandArgument, result)));
                throw new ReadException(Translations.Translate("RW_INVALID_REPONSE_FROM_DEVICE"));
            }

            return result;
        }
        /// <summary>
        /// Runs each PREOPERATIONS/OPERATION/COMMANDS/COMMAND of the chosen config in document
        /// order. The VERSIONING step runs only after all of them, so it can read their saved
        /// answers.
        /// </summary>
        private void ProcessPreOperations(Operation op)
        {
            XmlDocument config = GetRightConfig(op);
            foreach (XmlNode nodeOperation in config.LastChild.SelectNodes("PREOPERATIONS/OPERATION"))
                foreach (XmlNode nodeCmd in nodeOperation.SelectNodes("COMMANDS/COMMAND"))
                {
                    byte[] commandArgument = String2ByteArray(nodeCmd.Attributes["BYTES"].Value);
                    string addition = "";
                    if (nodeCmd.Attributes["ADDITION"] != null)
                        addition = nodeCmd.Attributes["ADDITION"].Value;
                    string additionOperation = "";
                    if (nodeCmd.Attributes["ADDITIONOPERATION"] != null)
                        additionOperation = nodeCmd.Attributes["ADDITIONOPERATION"].Value;
                    // ADDITION names a PARAM ID in the additional values root. Its VALUE is
                    // converted (by ADDITIONOPERATION or as hex) and appended to the command
                    // bytes. A missing PARAM throws NullReferenceException.
                    if (addition != "")
                    {
                        string additionValue = AdditionalValues.LastChild.SelectSingleNode(string.Format("PARAM[@ID='{0}']", addition)).Attributes["VALUE"].Value;
                        commandArgument = AddArrays(commandArgument, Memory2HwDataOperation(additionValue, additionOperation));
                    }

                    byte[] serialResponse = CommunicateWithDevice(commandArgument, nodeCmd);

                    if (nodeCmd.Attributes["SAVEAS"] != null)
                        if (SavedResponses.ContainsKey(nodeCmd.Attributes["SAVEAS"].Value))
                            SavedResponses[nodeCmd.Attributes["SAVEAS"].Value] = serialResponse;
                        else
                            SavedResponses.Add(nodeCmd.Attributes["SAVEAS"].Value, serialResponse);

                }

            // SAVEDDATA must name an answer saved by a preceding command, or the dictionary lookup
            // throws KeyNotFoundException. LENGTH bytes at BYTE are compared as uppercase hex to
            // each VERSION VALUE.
            XmlNode nodeVersion = config.LastChild.SelectSingleNode("PREOPERATIONS/VERSIONING");
            if (nodeVersion != null)
            {
                string ver = ByteArray2Hex(
                              SavedResponses[nodeVersion.Attributes["SAVEDDATA"].Value],
                              int.Parse(nodeVersion.Attributes["BYTE"].Value),
                              int.Parse(nodeVersion.Attributes["LENGTH"].Value)
                             );
                foreach (XmlNode nodeVer in nodeVersion.SelectNodes("VERSION"))
                    if (ver == nodeVer.Attributes["VALUE"].Value)
                    {
                        string file = BasePath + "readwrite\\" + nodeVer.Attributes["FILE"].Value;
                        XmlDocument xmlNew = new XmlDocument();
                        xmlNew.Load(file);

                        XmlNode nodeChange = config.LastChild;
                        XmlNode nodeNew = config.ImportNode(xmlNew.LastChild, true);

                        // The matching file's root replaces the config root. The caller reads
                        // config.LastChild afterwards, so the rest of this operation uses the new
                        // definitions. The new file's own PREOPERATIONS run only on a later call.
                        config.ReplaceChild(nodeNew, nodeChange);

                    }

            }
        }
        /// <summary>
        /// Post-operation commands use only BYTES. Their answers are validated but not saved, and
        /// ADDITION is not applied here.
        /// </summary>
        private void ProcessPostOperations(Operation op)
        {
            XmlDocument config = GetRightConfig(op);
            foreach (XmlNode nodeOperation in config.LastChild.SelectNodes("POSTOPERATIONS/OPERATION"))
                foreach (XmlNode nodeCmd in nodeOperation.SelectNodes("COMMANDS/COMMAND"))
                {
                    byte[] commandArgument = String2ByteArray(nodeCmd.Attributes["BYTES"].Value);
                    CommunicateWithDevice(commandArgument, nodeCmd);
                }
        }

        /// <summary>
        /// Runs an element's commands in order and joins their answers. For example, answers
        /// {01,02} and {03} give {01,02,03}, so property BYTE offsets for the second command's
        /// bytes start after the first answer's length. An element without commands yields null.
        /// </summary>
        private byte[] ProcessCommands(XmlNode srcRoot)
        {
            byte[] allValues = null;

            foreach (XmlNode nodeCmd in srcRoot.SelectNodes("COMMANDS/COMMAND"))
            {
                byte[] commandArgument = String2ByteArray(nodeCmd.Attributes["BYTES"].Value);
                string addition = "";
                if (nodeCmd.Attributes["ADDITION"] != null)
                    addition = nodeCmd.Attributes["ADDITION"].Value;
                string additionOperation = "";
                if (nodeCmd.Attributes["ADDITIONOPERATION"] != null)
                    additionOperation = nodeCmd.Attributes["ADDITIONOPERATION"].Value;
                if (addition != "")
                {
                    string additionValue = AdditionalValues.LastChild.SelectSingleNode(string.Format("PARAM[@ID='{0}']", addition)).Attributes["VALUE"].Value;
                    commandArgument = AddArrays(commandArgument, Memory2HwDataOperation(additionValue, additionOperation));
                }

                byte[] result = CommunicateWithDevice(commandArgument, nodeCmd);
                if (allValues == null)
                    allValues = result;
                else
                    allValues = AddArrays(allValues, result);


                string save = "";
                if (nodeCmd.Attributes["SAVEAS"] != null)
                    save = nodeCmd.Attributes["SAVEAS"].Value;
                if (save != "")
                {
                    if (SavedResponses.ContainsKey(save))
                        SavedResponses[save] = result;
                    else
                        SavedResponses.Add(save, result);
                }
            }

            return allValues;

        }

        /// <summary>
        /// Writes one PROPERTY with ID and VALUE per source PROPERTY. BYTE defaults to 0, and a
        /// missing LENGTH means the rest of data from BYTE. That default reads data.Length even
        /// when SAVEDKEY is used, so with null data (no commands) a property needs both LENGTH and
        /// SAVEDKEY.
        /// </summary>
        private void AddProperties(XmlNode srcRoot, XmlNode destRoot, byte[] data)
        {
            XmlNode destProps = destRoot.OwnerDocument.CreateNode(XmlNodeType.Element, "PROPERTIES", null);
            destRoot.AppendChild(destProps);
            foreach (XmlNode propX in srcRoot.SelectNodes("PROPERTIES/PROPERTY"))
            {

                XmlNode propY = destRoot.OwnerDocument.CreateNode(XmlNodeType.Element, "PROPERTY", null);
                destProps.AppendChild(propY);
                XmlAttribute propId = destRoot.OwnerDocument.CreateAttribute("ID");
                propY.Attributes.Append(propId);
                propId.Value = propX.Attributes["ID"].Value;
                XmlAttribute attrVal = destRoot.OwnerDocument.CreateAttribute("VALUE");
                propY.Attributes.Append(attrVal);
                int bytepos = 0;
                if (propX.Attributes["BYTE"] != null)
                    bytepos = int.Parse(propX.Attributes["BYTE"].Value);
                int length;
                if (propX.Attributes["LENGTH"] != null)
                    length = int.Parse(propX.Attributes["LENGTH"].Value);
                else
                    length = data.Length - bytepos;
                string operation = "";
                if (propX.Attributes["OPERATION"] != null)
                    operation = propX.Attributes["OPERATION"].Value;
                int inc = 0;
                if (propX.Attributes["INC"] != null)
                    inc = int.Parse(propX.Attributes["INC"].Value);
                string saved = "";
                if (propX.Attributes["SAVEDKEY"] != null)
                    saved = propX.Attributes["SAVEDKEY"].Value;

                // MASK always reads the single byte at BYTE of this element's data, takes priority
                // over SAVEDKEY, and ignores LENGTH. Example: byte 0xB4, MASK "F0", SHIFT -4 gives
                // 0xB0 >> 4 = 0x0B, then "0B" with no operation.
                if (propX.Attributes["MASK"] != null)
                {
                    byte tmp;
                    tmp = Convert.ToByte(data[bytepos] & Convert.ToByte(propX.Attributes["MASK"].Value, 16));
                    int shift = 0;
                    if (propX.Attributes["SHIFT"] != null)
                    {
                        shift = int.Parse(propX.Attributes["SHIFT"].Value);
                        if (shift < 0)
                        {
                            shift = -shift;
                            tmp = Convert.ToByte(tmp >> shift);
                        }
                        else
                            tmp = Convert.ToByte(tmp << shift);
                    }


                    byte[] res = new byte[] { tmp };
                    attrVal.Value = Hw2MemoryDataOperation(res, 0, 1, operation, inc);
                }

                else if (saved != "")
                    attrVal.Value = Hw2MemoryDataOperation(SavedResponses[saved], bytepos, length, operation, inc);
                else
                    attrVal.Value = Hw2MemoryDataOperation(data, bytepos, length, operation, inc);
            }
        }


        /// <summary>
        /// Elements without CONDITIONBYTE always pass. Otherwise CONDITIONLENGTH bytes at
        /// CONDITIONBYTE of the saved answer CONDITIONSAVEDDATA are compared case-insensitively
        /// with CONDITIONVALUE, so "0a" matches a saved byte 0x0A.
        /// </summary>
        private bool ConditionOk(XmlNode node)
        {
            if (node.Attributes["CONDITIONBYTE"] == null)
                return true;

            string result = ByteArray2Hex(SavedResponses[node.Attributes["CONDITIONSAVEDDATA"].Value], int.Parse(node.Attributes["CONDITIONBYTE"].Value), int.Parse(node.Attributes["CONDITIONLENGTH"].Value));
            string cond = node.Attributes["CONDITIONVALUE"].Value;

            return result.ToUpper() == cond.ToUpper();
        }
        /// <summary>
        /// Builds the output tree depth-first in source order. With destNode null (the top level)
        /// each element becomes the document root and takes XMLVERSION from the source root. An
        /// XmlDocument holds one root element, so a second passing top-level element makes
        /// AppendChild throw. If none passes, the detached ELEMENTS node is returned and becomes
        /// the root.
        /// </summary>
        private XmlNode GetSubElements(XmlNode srcRoot, XmlDocument destDoc, XmlNode destNode)
        {
            XmlNode eles = destDoc.CreateNode(XmlNodeType.Element, "ELEMENTS", null);
            if (destNode != null)
                destNode.AppendChild(eles);
            foreach (XmlNode nodeX in srcRoot.SelectNodes("ELEMENT"))
            {

                // The condition is checked before this element's own commands run, so it can only
                // see answers saved by earlier elements, pre-operations or earlier calls.
                if (!ConditionOk(nodeX))
                    continue;

                XmlNode nodeY = destDoc.CreateNode(XmlNodeType.Element, "ELEMENT", null);
                XmlAttribute eleId = destDoc.CreateAttribute("ID");
                eleId.Value = nodeX.Attributes["ID"].Value;
                nodeY.Attributes.Append(eleId);
                if (destNode != null)
                    eles.AppendChild(nodeY);
                else
                {
                    destDoc.AppendChild(nodeY);
                    eles = nodeY;
                    XmlAttribute eleXmlVersion = destDoc.CreateAttribute("XMLVERSION");
                    eleXmlVersion.Value = srcRoot.OwnerDocument.LastChild.Attributes["XMLVERSION"].Value;
                    nodeY.Attributes.Append(eleXmlVersion);
                }

                // Properties must exist before the element operation below, because that operation
                // reads one of them by ID.
                byte[] data = ProcessCommands(nodeX);
                AddProperties(nodeX, nodeY, data);



                if (nodeX.Attributes["OPERATION"] != null)
                {
                    // PROPERTY must name a property created just above, or SelectSingleNode
                    // returns null and the attribute access throws.
                    string propertyId = nodeX.Attributes["PROPERTY"].Value;
                    string propertyValue = nodeY.SelectSingleNode("PROPERTIES/PROPERTY[@ID='" + propertyId + "']").Attributes["VALUE"].Value;
                    ProcessElementOperation(nodeY, nodeX.Attributes["OPERATION"].Value, propertyValue);
                }

                XmlNode children = nodeX.SelectSingleNode("ELEMENTS");
                if (children != null)
                    nodeY.AppendChild(GetSubElements(children, destDoc, nodeY));

            }


            return eles;
        }

        /// <summary>
        /// Calls a device method taking (string, string), with the second argument by-reference.
        /// The text it returns there replaces the element's ID in the output.
        /// </summary>
        private void ProcessElementOperation(XmlNode node, string operation, string propertyValue)
        {
            string dataOut = "";
            object[] parameters = new object[2];
            parameters[0] = propertyValue;
            parameters[1] = dataOut;

            MethodInfo mi = device.GetType().GetMethod(operation);
            Object objectInstance = device;

            if (mi == null)
                mi = device.GetType().BaseType.GetMethod(operation);
            if (mi == null)
                throw new Exception(String.Format("Could not find operation '{0}'", operation));

            if ((mi.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                objectInstance = null;

            mi.Invoke(objectInstance, parameters);

            node.Attributes["ID"].Value = parameters[1].ToString();
        }
        /// <summary>
        /// Order matters here. Pre-operations may swap readConfig's root, and InitBases and the
        /// element walk both use the config after that swap. An exception anywhere skips the
        /// post-operations.
        /// </summary>
        public XmlDocument ProcessReading()
        {
            if (!device.IsConnected)
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            ProcessPreOperations(Operation.Download);
            device.InitBases(readConfig);

            XmlDocument retDoc = new XmlDocument();
            retDoc.AppendChild(GetSubElements(readConfig.LastChild.SelectSingleNode("ELEMENTS"), retDoc, null));
            ProcessPostOperations(Operation.Download);
            return retDoc;
        }




        /// <summary>
        /// ProcessWriting calls this once after all write operations and before the
        /// post-operations.
        /// </summary>
        private void CommitWriteCache()
        {
            device.CommitWriteCache();
        }
        /// <summary>
        /// Builds one command from its BYTES/BYTE nodes, appending each node's bytes in order, then
        /// sends it. The answer is validated against the command node's OK attributes and saved
        /// under SAVEAS if given.
        /// </summary>
        private void WriteOneCommand(XmlNode nodeCommand, XmlDocument inDoc)
        {

            byte[] data = null;
            foreach (XmlNode nodeByte in nodeCommand.SelectNodes("BYTES/BYTE"))
            {
                string val = "";
                string addition = "";
                string xpath = "";
                string operation = "";
                string posText = "";
                string incs = "0";
                string lengthText = "";
                string maskXpath = "";
                string maskOperation = "";
                string defaultValue = "";
                // INC is decimal text. It is added to the clock fields below and, for XPATH
                // values, to the byte read from the input.
                if (nodeByte.Attributes["INC"] != null)
                    incs = nodeByte.Attributes["INC"].Value;
                int inc = int.Parse(incs);
                if (nodeByte.Attributes["VALUE"] != null)
                    val = nodeByte.Attributes["VALUE"].Value;
                if (nodeByte.Attributes["XPATH"] != null)
                    xpath = nodeByte.Attributes["XPATH"].Value;
                if (nodeByte.Attributes["OPERATION"] != null)
                    operation = nodeByte.Attributes["OPERATION"].Value;
                if (nodeByte.Attributes["LENGTH"] != null)
                    lengthText = nodeByte.Attributes["LENGTH"].Value;
                if (nodeByte.Attributes["POS"] != null)
                    posText = nodeByte.Attributes["POS"].Value;
                if (nodeByte.Attributes["DEFAULT"] != null)
                    defaultValue = nodeByte.Attributes["DEFAULT"].Value;
                string additionValue = "";
                byte[] converted = null;


                // Clock parts are written as plain hex of the current local time plus INC, so hour
                // 13 becomes "d" and then "0d" after padding. When several clock attributes are
                // present, the last one checked here wins. A year gives three or four hex digits
                // and so two bytes.
                if (nodeByte.Attributes["YEAR"] != null)
                    val = Convert.ToString(DateTime.Now.Year + inc, 16);

                if (nodeByte.Attributes["MONTH"] != null)
                    val = Convert.ToString(DateTime.Now.Month + inc, 16);

                if (nodeByte.Attributes["DAY"] != null)
                    val = Convert.ToString(DateTime.Now.Day + inc, 16);

                if (nodeByte.Attributes["HOUR"] != null)
                    val = Convert.ToString(DateTime.Now.Hour + inc, 16);

                if (nodeByte.Attributes["MINUTES"] != null)
                    val = Convert.ToString(DateTime.Now.Minute + inc, 16);

                if (nodeByte.Attributes["SECONDS"] != null)
                    val = Convert.ToString(DateTime.Now.Second + inc, 16);

                if (nodeByte.Attributes["ADDITION"] != null)
                    addition = nodeByte.Attributes["ADDITION"].Value;
                // The PARAM VALUE is appended as text to val before any conversion, and it throws
                // if the PARAM is missing.
                if (addition != "")
                {

                    additionValue = AdditionalValues.LastChild.SelectSingleNode(string.Format("PARAM[@ID='{0}']", addition)).Attributes["VALUE"].Value;
                    val += additionValue;
                }

                // MASKS build one byte from input fields, replacing any earlier val. Each MASK's
                // input value is converted (by its OPERATION's first byte or as one hex byte) and
                // shifted (negative means right), then all are summed. Example: "3" with SHIFT 4
                // gives 0x30, plus "5" gives 0x35, so val is "35". Missing input nodes throw here
                // and are not caught.
                if (nodeByte.SelectSingleNode("MASKS/MASK") != null)
                {
                    byte wholeVal = 0;
                    foreach (XmlNode nodeMask in nodeByte.SelectNodes("MASKS/MASK"))
                    {
                        maskXpath = nodeMask.Attributes["XPATH"].Value;
                        string inputValue = inDoc.LastChild.SelectSingleNode(maskXpath).Attributes["VALUE"].Value;
                        byte subVal = 0;
                        if (nodeMask.Attributes["OPERATION"] != null)
                        {
                            maskOperation = nodeMask.Attributes["OPERATION"].Value;
                            subVal = Memory2HwDataOperation(inputValue, maskOperation)[0];
                        }
                        else
                            subVal = Convert.ToByte(inputValue, 16);

                        int shift = 0;
                        if (nodeMask.Attributes["SHIFT"] != null)
                        {
                            shift = int.Parse(nodeMask.Attributes["SHIFT"].Value);
                            if (shift < 0)
                            {
                                shift = -shift;
                                subVal = Convert.ToByte(subVal >> shift);
                            }
                            else
                                subVal = Convert.ToByte(subVal << shift);

                        }
                        wholeVal += subVal;

                    }
                    val = wholeVal.ToString("x2");
                }


                // Only a still-empty val is taken from the input document. Any failure (no node,
                // bad XPath, bad hex, or a byte overflow from INC) falls back to DEFAULT, which is
                // "" when absent. Example: input "09" with INC 1 gives byte 0x0A, written "a".
                if (val == "")
                {
                    try
                    {
                        val = inDoc.LastChild.SelectSingleNode(xpath).Attributes["VALUE"].Value;
                        if (inc != 0)
                        {
                            byte inc_val = Convert.ToByte(Convert.ToInt32(val, 16) + inc);
                            val = Convert.ToString(inc_val, 16);
                        }
                    }

                    catch
                    {
                        val = defaultValue;

                    }
                }

                // A leading zero keeps String2ByteArray from dropping the last digit of an
                // odd-length value, so "a" becomes "0a" and "7e8" becomes "07e8".
                if (val.Length % 2 == 1)
                    val = "0" + val;

                int pos;
                if (posText == "")
                    pos = 0;
                else
                    pos = int.Parse(posText);

                converted = Memory2HwDataOperation(val, operation);

                int length;
                if (lengthText == "")
                    length = converted.Length;
                else
                    length = int.Parse(lengthText);

                // A LENGTH above the converted size pads with trailing zero bytes, so {0x12} with
                // LENGTH 3 becomes {0x12, 0, 0}. A smaller LENGTH leaves the bytes as they are.
                if (length > converted.Length)
                {
                    byte[] temp_byte = new byte[length];
                    Array.Copy(converted, 0, temp_byte, 0, converted.Length);
                    converted = temp_byte;

                }



                if (data == null)
                    data = converted;
                else
                    data = AddArrays(data, converted);

            }

            byte[] serialResponse = CommunicateWithDevice(data, nodeCommand);
            string save = "";
            if (nodeCommand.Attributes["SAVEAS"] != null)
                save = nodeCommand.Attributes["SAVEAS"].Value;
            if (save != "")
            {
                if (SavedResponses.ContainsKey(save))
                    SavedResponses[save] = serialResponse;
                else
                    SavedResponses.Add(save, serialResponse);
            }

        }
        /// <summary>
        /// Writes each byte as lowercase hex followed by ';'. The "00" format has no effect on a
        /// string argument, so 0x05 shows as "5;".
        /// </summary>
        private string DisplayComm(byte[] command, byte[] result)
        {
            StringBuilder sb = new StringBuilder((command.Length + result.Length) * 2);

            sb.Append("send:");
            foreach (byte b in command)
                sb.Append(String.Format("{0:00};", Convert.ToString(b, 16)));
            sb.Append("receviced:");
            foreach (byte b in result)
                sb.Append(String.Format("{0:00};", Convert.ToString(b, 16)));

            return sb.ToString() + "\n";
        }
        /// <summary>
        /// A write operation without CONDITIONXPATH always runs. Otherwise it runs only when the
        /// XPath finds a node under the input document's root.
        /// </summary>
        private bool ConditionXPath(XmlNode writeNode, XmlDocument inDoc)
        {
            if (writeNode.Attributes["CONDITIONXPATH"] == null)
                return true;


            return inDoc.LastChild.SelectSingleNode(writeNode.Attributes["CONDITIONXPATH"].Value) != null;
        }
        /// <summary>
        /// Write operations run in config order, then the device write cache is committed, then the
        /// post-operations run. An exception ends the sequence before the commit.
        /// </summary>
        public void ProcessWriting(XmlDocument inDoc)
        {
            if (!device.IsConnected)
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            ProcessPreOperations(Operation.Upload);
            foreach (XmlNode nodeOperation in writeConfig.LastChild.SelectNodes("WRITEOPERATIONS/WRITEOPERATION"))
            {
                if (!ConditionXPath(nodeOperation, inDoc))
                    continue;

                WriteOneCommand(nodeOperation, inDoc);
            }
            CommitWriteCache();
            ProcessPostOperations(Operation.Upload);

        }
        /// <summary>
        /// Every SETOPERATIONS/OPERATION runs unconditionally. Clock attributes supply the current
        /// time, and inDoc still serves any XPATH bytes.
        /// </summary>
        public void ProcessTime(XmlDocument inDoc)
        {
            if (!device.IsConnected)
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            ProcessPreOperations(Operation.Clock);
            foreach (XmlNode nodeOperation in timeConfig.LastChild.SelectNodes("SETOPERATIONS/OPERATION"))
                WriteOneCommand(nodeOperation, inDoc);
            ProcessPostOperations(Operation.Clock);

        }
        public string ProcessLog()
        {
            if (!device.IsConnected)
                throw new ConnectException(Translations.Translate("RW_DEVICE_IS_NOT_CONNECTED"));
            ProcessPreOperations(Operation.Log);

            StringBuilder sb = new StringBuilder();
            // LOG_FUNCTION names a device method taking (device, StringBuilder). That method fills
            // the builder, and its text is returned once the post-operations have finished.
            string logFunction = logConfig.LastChild.SelectSingleNode("LOGOPERATIONS").Attributes["LOG_FUNCTION"].Value;

            object[] parameters = new object[2];
            parameters[0] = device;
            parameters[1] = sb;

            MethodInfo mi = device.GetType().GetMethod(logFunction);
            Object objectInstance = device;

            if (mi == null)
                mi = device.GetType().BaseType.GetMethod(logFunction);
            if (mi == null)
                throw new Exception(String.Format("Could not find operation '{0}'", logFunction));

            if ((mi.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                objectInstance = null;

            mi.Invoke(objectInstance, parameters);

            ProcessPostOperations(Operation.Log);
            return sb.ToString();
        }


        public void Disconnect()
        {
            if (device != null)
            {
                device.Disconnect();
            }
        }


        /// <summary>
        /// Any existing connection is dropped first, and errors from that are ignored, so Connect
        /// can be called again on an already connected device.
        /// </summary>
        public void Connect()
        {
            try
            {
                Disconnect();
            }
            catch
            { }

            device.Connect(connectionProperties);
        }
		
		

        /// <summary>
        /// Converts the text to UTF-16 little-endian bytes through UTF-8 and returns them as hex,
        /// so "A" becomes "4100".
        /// </summary>
        private static string GetUnicodeValue(string s)
        {
            byte[] utf8bytes = System.Text.Encoding.UTF8.GetBytes(s);
            byte[] unicodebytes = System.Text.Encoding.Convert(
                                Encoding.UTF8, Encoding.Unicode,
                                utf8bytes);
            return TTMemoryOperations.ByteArray2Hex(unicodebytes, 0, unicodebytes.Length);
        }

    }
}
