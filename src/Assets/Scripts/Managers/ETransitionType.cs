/// <summary>
/// How NavigationManager brings the destination screen in.
/// </summary>
public enum ETransitionType
{
	None,		// no movement: the destination appears at once and the source is hidden in the same frame
	FromTop,	// the destination slides down from above, the source leaves downwards
	FromBottom,	// the destination slides up from below, the source leaves upwards
	FromLeft,	// the destination slides in from the left, the source leaves to the right
	FromRight,	// the destination slides in from the right, the source leaves to the left
}
