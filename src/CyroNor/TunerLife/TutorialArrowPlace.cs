namespace CyroNor.TunerLife
{
	/// <summary>
	/// Places in the UI where the tutorial points its arrow (see TutorialArrowHolder).
	/// </summary>
	public enum TutorialArrowPlace
	{
		TopPanel,
		BottomPanel,
		Carshop,
		Underhood,
		Gadgets,
		Friendslist,
		RaceButton,
	}
}
