/*
 * Holds message text with one severity flag, which is set by the factory used. The setters are
 * private, so instances stay fixed after creation. ToString returns the text.
 */
namespace NeatView.Controls;

public class UiMessage
{
	public bool IsWarning { get; private set; }
	public bool IsInfo { get; private set; }
	public bool IsError { get; private set; }
	public string Msg { get; private set; }

	public static UiMessage AsError(string msg)
	{
		return new UiMessage { Msg = msg, IsError = true };
	}

	public static UiMessage AsWarning(string msg)
	{
		return new UiMessage { Msg = msg, IsWarning = true };
	}

	public static UiMessage AsInfo(string msg)
	{
		return new UiMessage { Msg = msg, IsInfo = true };
	}

	public override string ToString()
	{
		return Msg;
	}
}
