/*
 * Checks that a default TestGame start logs in as the generated user, loads the menus scene with
 * the Play page active, and gives the local player a first ship.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartLogsInAndTheMenusOpenOnThePlayPage()
	{
		using (TestGame test = new TestGame())
		{
			Assert.Contains("Logged in as " + test.User, test.Started);
			Assert.Equal("menus", Application.loadedLevelName);
			Assert.True(MenuUI.Instance.Play.gameObject.activeInHierarchy);
			Assert.Equal(test.User, Player.Local.Username);
			Assert.NotNull(Player.Local.Ships[0]);
		}
	}
}
