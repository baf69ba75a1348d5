/*
 * Lists the possible outcomes of a communication operation, and declares the delegate types used
 * to report received data chunks and failed operations along with their status.
 */
namespace WelteRex.Media
{
    public enum CommunicationStatus
    { 
        OK,                          //[0]
        COMMONERROR,                 //[1]
        TIMEOUT,                     //[2]
        PORT_CLOSED,                 //[3]
        SOCKET_CLOSED,               //[4]
        CONNECT_ERROR,               //[5]
        READ_ERROR,                  //[6]
        WRITE_ERROR                  //[7]
    };

    public delegate void DataChunkEvent(object sender, DataChunkEventArgs dea);
    public delegate void ErrorOccuredEvent(object sender, string operation, CommunicationStatus status, string message);
}
