/*
 * Single static slot for the current network status, shared by all code.
 */
namespace Zalritor {
	public class NetworkStatus {
		public static NetStatus curStatus;
	}
}
