/*
 * Runs one device operation, chosen by a CommunicationData object, through the memOp field, which
 * the caller must set before each call. Each operation connects, does its work and disconnects.
 * Results go back through that same data object: result 1 on success, or result 2 with the
 * exception stored on failure. Device warnings and version mismatch prompts are shown to the user
 * in message boxes. memOp is cleared at the end of every run.
 */
using System;
using System.Xml;
using WelteRex.Interface;
using System.Windows.Forms;
using log4net;
using System.Collections.Generic;

namespace WelteRex.Communication
{
   /// <summary>
   /// Class realize threaded comunication between PC and device
   /// </summary>
   public class Communication
   {
      /// <summary>
      /// The caller must assign this before calling Communicate, because both Communicate and
      /// Disconnect set it back to null.
      /// </summary>
      public IMemoryOperations memOp;

      private ILog logger;

      public void Disconnect()
      {
         if (memOp != null)
         {
            memOp.Disconnect();
         }

         memOp = null;
      }


      /// <summary>
      /// Takes object so it can serve as a parameterized thread entry point. If o is not a
      /// CommunicationData, the cast throws before the try block, so the failure is not recorded in
      /// any data object.
      /// </summary>
      public void Communicate(object o)
      {
         logger = LogManager.GetLogger(this.GetType());

         CommunicationData data = (CommunicationData)o;
         try
         {
            // The device is initialised before the mismatch handler is attached, and before any
            // Connect call.
            memOp.initDevice(data.ConnectionProperties, data.CommType, data.AdditionalParams, data.swapDics);
            memOp.VersionMissmatch += new VersionEventHandler(memOp_VersionMissmatch);
            switch (data.Operation)
            {
               case Operation.OPERATION_READ:
                  memOp.Connect();
                  // Replaces the input in data.xml with the inner XML read from the device.
                  data.xml = memOp.ProcessReading().InnerXml.ToString();
                  memOp.Disconnect();
                  data.result = 1;
                  break;
               case Operation.OPERATION_WRITE:
                  memOp.Connect();
                  XmlDocument xmlDataToWrite = new XmlDocument();
                  // For writing, data.xml must hold the XML to send. Malformed text throws here
                  // and ends in the catch with result 2.
                  xmlDataToWrite.LoadXml(data.xml);
                  memOp.ProcessWriting(xmlDataToWrite);
                  memOp.Disconnect();
                  data.result = 1;
                  break;
               case Operation.OPERATION_TIME:

                  memOp.Connect();
                  memOp.ProcessTime(null);
                  memOp.Disconnect();
                  data.result = 1;
                  break;
               case Operation.OPERATION_CUSTOM_COMMAND:
                  memOp.Connect();
                  memOp.ProcessCustomCommand(null, data.CustomCommandProperties);
                  memOp.Disconnect();
                  data.result = 1;
                  break;
               case Operation.OPERATION_LOG:
                  memOp.Connect();
                  data.xml = memOp.ProcessLog();
                  memOp.Disconnect();
                  data.result = 1;
                  break;

            }
         }
         catch (Exception exc)
         {
            // Closes the link even when the failure happened between Connect and Disconnect.
            if (memOp != null)
            {
               memOp.Disconnect();
            }
            logger.Error(String.Format("Error executing operation '{0}' with device: {1}", data.Operation.ToString(), exc.ToString()));
            if (exc.InnerException != null)
            {
               logger.Error(String.Format("\tInner exception: {0}", exc.InnerException.ToString()));
            }
            // If Operation matches none of the cases, no device call is made and result keeps its
            // previous value.
            data.result = 2;
            data.exception = exc;
         }

         // Warnings are shown only if data.exception was null on entry and nothing failed. Each
         // warning value goes on its own line, ending with CRLF.
         if (data.exception == null)
         {
            if (memOp.DeviceWarnings.Count > 0)
            {
               string warnings = string.Empty;
               foreach (KeyValuePair<string, string> kvp in memOp.DeviceWarnings)
               {
                  warnings += kvp.Value.ToString() + "\r\n";
               }

               MessageBox.Show(warnings, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
         }

         memOp = null;
      }

      /// <summary>
      /// Button2 (No) is the default. Answering No sets Cancel, and Yes leaves it false.
      /// </summary>
      private void memOp_VersionMissmatch(object sender, VersionEventArgs e)
      {
          DialogResult result = MessageBox.Show(e.Message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
          e.Cancel = result == DialogResult.No;
      }
   }
}
