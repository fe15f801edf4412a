/*
 * A window of the game canvas, registered in GameUI as Window.DialogBox. Showing, dismissing and
 * sliding are all UIWindow's.
 */
namespace jalbevik.creatures.client.ui
{
	public class DialogBox : UIWindow
	{
	}
}
