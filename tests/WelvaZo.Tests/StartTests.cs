/*
 * Starts an app session, checks the dumped start screen for its default-data button and main view,
 * then taps MainMenu and checks the popup it opens.
 */
using Xunit;

namespace WelvaZo.Tests
{
	public class StartTests
	{
		[Fact]
		public void AppStartsOnItsStartScreenAndOpensTheMainMenu()
		{
			using (AppSession lApp = new AppSession())
			{
				string lScreen = lApp.Run("dump");
				Assert.Contains("#LoadDefaultDataButton", lScreen);
				Assert.Contains("#mainView", lScreen);

				string lMenu = lApp.Run("tap MainMenu", "dump");
				Assert.Contains("window opened: MainMenuPopup", lMenu);
				Assert.Contains("\"Open map file\"", lMenu);
			}
		}
	}
}
