/*
 * Holds choices for a game; chosenRoomMaxLevel starts at -1.
 */
namespace Zalritor {
	public class GameChoices {
		public int chosenRoomMaxLevel = -1;
	}
}
