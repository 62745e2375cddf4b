/*
 * GetSoftwareProfile has an empty body, so calling it has no effect.
 */
using BeldaTec;

namespace MelleVan {
	public static class Functions {
		public static void
		GetSoftwareProfile() {
		}
	}
}
