/*
 * Text size steps posted to the HTML control; Default posts none.
 */
namespace CyroTo.Controls
{
	public enum ZoomLevel
	{
		Smallest = 0,
		Small = 1,
		Medium = 2,
		Large = 3,
		Largest = 4,
		Default = -1,
	}
}
