namespace Valbezo
{
	// The graphics tiers, from the lightest to the heaviest: the options screen's quality slider indexes them
	// in this order (OptionsMenu_Quality_1 is Ultra_Low), and SimpleFx keeps an effect when the tier in use is
	// between its minimum and maximum.
	public enum ConfigList
	{
		Ultra_Low,
		Low,
		Normal,
		Normal_Plus,
		High,
		Ultra_High
	}
}
