using System;
using System.Reflection;

namespace Mono.Math.Prime.Generator
{
	public class SequentialSearchPrimeGeneratorBase : PrimeGeneratorBase
	{
		// BigInteger keeps these two to itself, so the generator holds its own.
		private const uint smallPrimeProduct = 3u * 5 * 7 * 11 * 13 * 17 * 19 * 23 * 29;
		private static readonly uint[] smallPrimes = (uint[])typeof(BigInteger).GetField("smallPrimes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		#region Methods

		protected virtual BigInteger GenerateSearchBase (int bits, object context)
		{
			BigInteger bi = BigInteger.GenerateRandom (bits);
			// Setting bit 0 makes the start odd, and stepping by 2 keeps every candidate odd.
			bi.SetBit (0);
			return bi;
		}

		public override BigInteger GenerateNewPrime (int bits) 
		{
			return GenerateNewPrime (bits, null);
		}

		public virtual BigInteger GenerateNewPrime (int bits, object context)
		{
			BigInteger bi = GenerateSearchBase (bits, context);

			// rem tracks bi modulo smallPrimeProduct, so the checks against 3 to 29 use a uint
			// instead of BigInteger. This holds only while rem and bi advance together.
			uint rem = bi % smallPrimeProduct;
			int trialLimit = TrialDivisionBounds;
			uint[] primes = smallPrimes;

			// Loops until a candidate passes, with no attempt limit.
			while (true) 
			{
				if ((rem % 3 != 0) && 
					(rem % 5 != 0) && 
					(rem % 7 != 0) && 
					(rem % 11 != 0) && 
					(rem % 13 != 0) && 
					(rem % 17 != 0) && 
					(rem % 19 != 0) && 
					(rem % 23 != 0) && 
					(rem % 29 != 0)) 
				{
					// Do a better test than just 'is divisable by small primes'
					for (int i = 10; i < primes.Length && primes[i] <= trialLimit; i++) 
					{
						if (bi % primes[i] == 0)
							goto nextRandom;
					}

					// Hook that rejects candidates before the expensive test.
					if (IsPrimeAcceptable (bi, context)) 
					{					
						if (PrimalityTest (bi, Confidence))
							return bi;
					}
					
				}

				nextRandom:
					// generate the next number in the range
					rem += 2;
					// Wrapping keeps rem equal to bi modulo the product.
					if (rem >= smallPrimeProduct) 
						rem -= smallPrimeProduct;
					bi.Incr2();
			}
        }

		virtual protected bool IsPrimeAcceptable (BigInteger bi, object context) 
		{
			return true;
		}

		#endregion
	}

	/// <summary>
	/// Prime generator using a sequential search for the next prime after
	/// some random start point.
	/// </summary>
	public class NextPrimeFinder : SequentialSearchPrimeGeneratorBase 
	{
		/// <summary>
		/// Context must be a BigInteger start value; bits is ignored. An even start moves up by
		/// one, e.g. 100 becomes 101.
		/// </summary>
		protected override BigInteger GenerateSearchBase (int bits, object Context) 
		{
			if (Context == null)
				throw new ArgumentNullException ("Context");

			BigInteger bi = new BigInteger ((BigInteger)Context);
			bi.SetBit (0);
			return bi;
		}
	}
}
