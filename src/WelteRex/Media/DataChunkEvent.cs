using System;

namespace WelteRex.Media
{
	/// <summary>
	/// The event dalegate function prototype used for reading data in chunks
	/// </summary>
	/// <param name="sender">Object that has send this event</param>
	/// <param name="dea">Event argument, holder for an array of data being readed</param>
    public delegate void DataChunkEvent(object sender, DataChunkEventArgs dea);
}
