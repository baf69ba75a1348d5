/*
 * Holds snapshots of values named after serial port, modem and TCP controls, kept per string key
 * in the static Instances dictionary. Decimal fields hold numeric values, and the int fields hold
 * selected indices.
 */
namespace WelteRex.Communication
{
    class InterfaceData
    {
        //Global Settings
        public int SelectedTabIndex;

        //Serial Port
        public string ddlRSComPort_Text;
        public int ddlRSParity_SelectedIndex;
        public int ddlRSBaudRate_SelectedIndex;
        public int ddlRSStopBits_SelectedIndex;
        public decimal nuRSDatabits_Value;

        //Modem
        public string ddlMComPort_Text;
        public int ddlMParity_SelectedIndex;
        public int ddlMBaudRate_SelectedIndex;
        public int ddlMStopBits_SelectedIndex;
        public decimal nuMDatabits_Value;
        public string tbMNumber_Text;
        public decimal nuMRetry_Value;
        public string tbInitString_Text;

        //TCP
        public string ipTHost_Text;
        public decimal nuTPort_Value;

        public InterfaceData()
        {
        }

        /// <summary>
        /// Shared by all callers with no locking. Each key maps to at most one instance.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, InterfaceData> Instances = new System.Collections.Generic.Dictionary<string, InterfaceData>();
    }
}
