/*
 * Static navigation holder: pageSwitcher must be assigned before Switch or SigOut is called.
 */
namespace Pos_dk.Helper
{
	public static class Switcher
	{
		public static Master pageSwitcher;

		public static void Switch(string pageUri)
		{
			pageSwitcher.Navigate(pageUri);
		}
		public static void SigOut()
		{
			pageSwitcher.SigOut();
			Messenger.Send<string>("LoginFocus");
		}
	}
}
