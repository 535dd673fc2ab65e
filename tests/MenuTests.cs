using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1 to 4: the main menu, deleting saves, hosting and joining.
/// </summary>

public class MenuTests
{
	[Fact]
	public void BootShowsTheMainMenu ()
	{
		TestGame.Boot();
		string screen = TestGame.Input("screen");
		Assert.Contains("v.2016-02-09.0", screen);
		Assert.Contains("Create", screen);
	}
}
