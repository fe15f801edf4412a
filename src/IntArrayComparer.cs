/*
 * Compares int arrays by their contents so they can serve as keys in hash-based collections.
 */
using System.Collections.Generic;

public class IntArrayComparer : IEqualityComparer<int[]> {

		public bool Equals(int[] x, int[] y)
		{
			if (x.Length != y.Length)
			{
				return false;
			}
			for (int i = 0; i < x.Length; i++)
			{
				if (x[i] != y[i])
				{
					return false;
				}
			}
			return true;
		}
 
		public int GetHashCode(int[] obj)
		{
			int result = 17;
			for (int i = 0; i < obj.Length; i++)
			{
				// For {1,2}: 17*23+1=392, then 392*23+2=9018; overflow wraps unchecked.
				result = result * 23 + obj[i];
			}
			return result;
		}

}
