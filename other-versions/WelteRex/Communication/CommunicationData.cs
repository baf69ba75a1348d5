/*
 * Carries the inputs and outputs of one Communicate run, passed to it as an object.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using WelteRex.Interface;

namespace WelteRex.Communication
{
   /// <summary>
   /// Class Used to pass Parameters to/from Thread
   /// </summary>
   public class CommunicationData
   {
      public string BasePath;
      /// <summary>
      /// Serves as input for writing and as output for reading and log operations.
      /// </summary>
      public string xml;
      public string ReadXml;
      public string WriteXml;
      public string LogXml;
      public string TimeXml;
      public CustomCommandProperties CustomCommandProperties;
      public string DeviceClass;

      public XmlDocument ConnectionProperties;
      /// <summary>
      /// Set to 1 on success and 2 on failure.
      /// </summary>
      public int result;
      public Operation Operation;
      public int CommType;
      public XmlDocument AdditionalParams;
      /// <summary>
      /// Holds the caught error, and is read after the run to decide whether warnings are shown.
      /// </summary>
      public Exception exception;

      public List<ChangeDic> swapDics = null;
   }
}
