using UnityEngine;
using Xunit;

/// <summary>
/// The window stack and the dialog window the game's screens rest on.
/// </summary>

public class WindowTests
{
	static UIPanel Window (string name)
	{
		UIPanel panel = Ui.Panel(null, name);
		Engine.Step();
		return panel;
	}

	[Fact]
	public void ShowThenGoBackReturnsToTheEarlierWindow ()
	{
		Engine.Reset();
		UIWindow.Close();
		UIPanel first = Window("First");
		UIPanel second = Window("Second");

		UIWindow.Show(first);
		UIWindow.Show(second);
		Assert.False(first.gameObject.activeSelf);

		UIWindow.GoBack(false);
		Assert.Same(first, UIWindow.current);
		Assert.True(first.gameObject.activeSelf);
		Assert.False(second.gameObject.activeSelf);

		// Nothing left behind it: the last window stays unless asked to close.
		UIWindow.GoBack(false);
		Assert.Same(first, UIWindow.current);
		UIWindow.GoBack(true);
		Assert.Null(UIWindow.current);
	}

	[Fact]
	public void DialogYesRunsItsCallbackAndTheNextDialogWaitsItsTurn ()
	{
		Engine.Reset();
		UIWindow.Close();
		UIDialogWindow dlg = Ui.Dialog(Ui.Root());
		Engine.Step();

		int yes = 0, no = 0;
		UIDialogWindow.Show("Sell", "Sure?", delegate () { ++yes; }, delegate () { ++no; });
		UIDialogWindow.Show("Info", "Second", null);
		Assert.Equal("Sure?", dlg.text.text);

		UICamera.Notify(dlg.yesButton.gameObject, "OnClick", null);
		Assert.Equal(1, yes);
		Assert.Equal(0, no);

		// The queued information dialog follows, with only its OK button.
		Assert.True(UIDialogWindow.isVisible);
		Assert.Equal("Second", dlg.text.text);
		Assert.False(dlg.yesButton.gameObject.activeSelf);
	}
}
