/*
 * Runs one device operation (download, upload, clock, custom command or log) through the
 * memory-operations object in memOp, and reports the outcome in the CommunicationData passed in.
 * The caller assigns memOp and fills in the data object, then calls Communicate. Communicate
 * initialises the device, connects, runs the chosen operation, disconnects, and writes xml, result
 * and exception back into that same object. memOp is cleared at the end of every call, so a new
 * one must be assigned before the next call. Version mismatches raised by the device are answered
 * by the user through a Yes/No dialog.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using WelteRex.Language;
using log4net;

using System.Windows.Forms;

namespace WelteRex.Communication
{
    class InterfaceData
    {
        public int SelectedTabIndex;

        //RS232_1
        public string ddlRSComPort_Text;
        public int ddlRSParity_SelectedIndex;
        public int ddlRSBaudRate_SelectedIndex;
        public int ddlRSStopBits_SelectedIndex;
        public decimal nuRSDatabits_Value;

        //PTM_1
        public string ddlMComPort_Text;
        public int ddlMParity_SelectedIndex;
        public int ddlMBaudRate_SelectedIndex;
        public int ddlMStopBits_SelectedIndex;
        public decimal nuMDatabits_Value;
        public string tbMNumber_Text;
        public decimal nuMRetry_Value;
        public string tbInitString_Text;

        //TCP-IP
        public string ipTHost_Text;
        public decimal nuTPort_Value;

        /// <summary>
        /// A static dictionary shared by every caller, so its entries last for the life of the
        /// process.
        /// </summary>
        public static Dictionary<String, InterfaceData> Instances = new Dictionary<string, InterfaceData>();  
    }

    public class CommunicationData
    {
        //GUI parameters
        public string BasePath;
        public string xml;
        public string ReadXml;
        public string WriteXml;
        public string LogXml;
        public string TimeXml;
        public WelteRex.Interface.CustomCommandProperties CustomCommandProperties;        
        public string DeviceClass;
        public XmlDocument ConnectionProperties;
        /// <summary>
        /// Set to 1 when the operation finished with no exception and no device warnings, and to 2
        /// after an exception or any device warning.
        /// </summary>
        public int result;
        public WelteRex.Interface.Operation Operation;
        public int CommType;
        public XmlDocument AdditionalParams;
        
        /// <summary>
        /// Holds either the caught exception or a new one whose message is the list of device
        /// warnings, so callers check a single field for every kind of failure.
        /// </summary>
        public Exception exception;
        public List<WelteRex.Interface.ChangeDic> swapDics;
    }

    public class Communication
    {
        private ILog logger;

        public WelteRex.Interface.IMemoryOperations memOp;


        /// <summary>
        /// Also works when memOp is already null. Clearing it means a fresh memory-operations
        /// object must be assigned before Communicate is called again.
        /// </summary>
        public void Disconnect()
        {
            if (memOp != null)
            {
                memOp.Disconnect();
            }
            memOp = null;
        }

        public void Communicate(object o)
        {
            this.logger = LogManager.GetLogger(GetType());

            CommunicationData commData = (CommunicationData)o;

            try
            {
                memOp.initDevice(commData.ConnectionProperties, commData.CommType, commData.AdditionalParams, commData.swapDics);                
                // The handler is attached only after initDevice. It stays on this memOp instance,
                // which is dropped at the end of Communicate.
                memOp.VersionMissmatch += memOp_VersionMissmatch;
                
                switch (commData.Operation)
                {
                    case WelteRex.Interface.Operation.Download:
                        {
                            memOp.Connect();
                            // Overwrites commData.xml with the XML text of the document read from
                            // the device.
                            commData.xml = memOp.ProcessReading().InnerXml.ToString();
                            memOp.Disconnect();
                            break;
                        }
                    case WelteRex.Interface.Operation.Upload:
                        {
                            memOp.Connect();
                            XmlDocument xmlDoc = new XmlDocument();
                            // Malformed XML throws here after Connect has already run. The catch
                            // block then disconnects and sets result to 2.
                            xmlDoc.LoadXml(commData.xml);
                            memOp.ProcessWriting(xmlDoc);
                            memOp.Disconnect();
                            break;
                        }
                    case WelteRex.Interface.Operation.Clock:
                        {
                            memOp.Connect();
                            memOp.ProcessTime(null);
                            memOp.Disconnect();
                            break;
                        }
                    case WelteRex.Interface.Operation.CustomCommand:
                        {
                            memOp.Connect();
                            memOp.ProcessCustomCommand(null, commData.CustomCommandProperties);
                            memOp.Disconnect();
                            break;
                        }
                    case WelteRex.Interface.Operation.Log:
                        {
                            memOp.Connect();
                            commData.xml = memOp.ProcessLog();
                            memOp.Disconnect();
                            break;
                        }
                    
                } 
                // No case sets result itself: an operation counts as success only through this
                // check, when the device reported no warnings.
                if (memOp.DeviceWarnings.Count == 0)
                {
                    commData.result = 1;
                }
            }
            
            catch (Exception ex)
            {
                // Closes any connection opened before the failure. The null check covers the case
                // where the exception came from memOp never being set.
                if (memOp != null)
                {
                    memOp.Disconnect();
                }
                this.logger.Error(string.Format("Error executing operation '{0}' with device: {1}", commData.Operation.ToString(), ex.ToString()));
                if (ex.InnerException != null)
                    this.logger.Error(string.Format("\tInner exception: {0}", ex.InnerException.ToString())); 
    
                commData.exception = ex;
                commData.result = 2;
            }
            // Warnings turn an otherwise clean run into a failure. For example, two warnings "A"
            // and "B" produce the message "A\r\nB\r\n" and result 2. This is skipped once an
            // exception is recorded, which also keeps memOp from being read after a null failure.
            if (commData.exception == null && memOp.DeviceWarnings.Count>0)
            {
                string warnings = string.Empty;
                foreach (KeyValuePair<string, string> kvp in memOp.DeviceWarnings)
                {
                    warnings = warnings + kvp.Value.ToString() + "\r\n";
                }
                Exception ex = new Exception(warnings);
                commData.exception = ex;
                commData.result = 2;
            }
            memOp = null;
        }

        void memOp_VersionMissmatch(object sender, WelteRex.Interface.VersionEventArgs e)
        {
            // Button2 is the default, so pressing Enter chooses No. That sets e.Cancel to true.
            DialogResult dialogResult = MessageBox.Show(e.Message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            e.Cancel = dialogResult == DialogResult.No;
        }
    }
}
