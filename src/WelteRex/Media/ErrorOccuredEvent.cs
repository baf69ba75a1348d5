namespace WelteRex.Media
{
	/// <summary>
	/// The event dalegate function prototype used for reporting errors occured inside a module
	/// </summary>
	/// <param name="sender">Object that has send this event</param>
	/// <param name="operation">Operation that has been interrupted by the error. Case-sensitive, format: "MODULE_"+Operation</param>
	/// <param name="status">CommunicationStatus indicating type of the error</param>
	/// <param name="message">Error description forwarded to a user</param>
    public delegate void ErrorOccuredEvent(object sender, string operation, CommunicationStatus status, string message);
}
