/*
 * States of a fade loader, with None as the zero default.
 */
namespace Syvovo.ScreenTransition
{
	public enum FadeLoaderState
	{
		None,
		Hidden,
		Animating,
		Shown
	}
}
