namespace Syvovo.UIPanel.Animators
{
	/// <summary>
	/// Interface for UI panel controller animators.
	/// </summary>
	public interface IPanelAnimator
	{
		/// <summary>
		/// Neither method returns a task, so callers cannot await the animation.
		/// </summary>
		void ShowAnimated();
		
		void HideAnimated();
	}
}
