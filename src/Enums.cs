/*
 * Shared enums for game state, play and arena modes, teams, entity kinds, freeze mode, sponsor and
 * sign-in status.
 */
namespace Zalritor {
	public enum GameState { Countdown, Battle, FlagCaptured, GoalWon, Results, Racing, FinishRace }
	public enum PlayMode { None, Race, Arena, Defend }
	public enum ArenaMode { TeamDeathMatch, CaptureTheFlag }
	public enum TeamName { Blue, Red }
	public enum PentityType { Car, Jet, Boat }
	public enum FreezeMode { None }
	public enum Sponsor { None, CrazyGames }
	public enum NetStatus { noSignIn, ok }
}
