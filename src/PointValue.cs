/*
 * Holds a display string paired with either an integer points value or a true/false flag.
 */
using System.ComponentModel.DataAnnotations;

namespace LorraRex {
	public class PointValue {
		public int Points { get; set; }
		public string Value { get; set; }
	}

	public class TrueFalseValue {
		public bool TF { get; set; }
		public string Value { get; set; }
	}
}
