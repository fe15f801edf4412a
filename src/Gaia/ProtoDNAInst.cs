/*
 * Plain value record pairing a ResourceProtoDNA with two location vectors and an integer age.
 */
using UnityEngine;

namespace Gaia {
	public struct ProtoDNAInst {
		public ResourceProtoDNA dna;
		public Vector3 locationWU;
		public Vector3 locationTU;
		public int age;
	}
}
