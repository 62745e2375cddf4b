/*
 * Declares two plain data holders: a one-string line struct and an id/name pair.
 */
using System;

namespace MelleVan {
	public struct reportLinesFields { public string Line { get; set; } };

	public class IdNamePairModel {
		public Int32 Id { get; set; }
		public String Name { get; set; }
	}
}
